/*
 * Exception for an operation on a MAG device that is not enabled.
 */
namespace PrinoLia.Models
{
    public class MagDisabledException: InvalidOperationException
    {
        public MagDisabledException(int index) : base($"MAG Device index: {index} is not enabled")
        {
        }
    }
}
