/*
 * Exception for a MAG device index that is not connected, with the index in its message.
 */
using System;

namespace PrinoLia.Models
{
    public class MagNotConnectedException : Exception
    {
        public MagNotConnectedException(int index) : base("MAG Device index: " + index + " is not connected")
        {
        }
    }
}
