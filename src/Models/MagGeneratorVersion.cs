/*
 * Immutable records for a generator's identity: hardware ID, serial number, object version and
 * three software version triples.
 */
namespace PrinoLia.Models
{
	public record MagVersionX(uint HardwareVersion, int SoftwareType, int SoftwareVersion);

	public record MagGeneratorVersion(ulong HardwareID, MagVersionX SoftwareVersionP, MagVersionX SoftwareVersionR, MagVersionX SoftwareVersionB, int ObjectVersion, string SerialNumber);



}
