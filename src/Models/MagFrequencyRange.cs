/*
 * Immutable integer range; omitted bounds default to zero, so new MagFrequencyRange() is 0 to 0.
 */
namespace PrinoLia.Models
{
	public record MagFrequencyRange(int Min = 0, int Max = 0);


}
