/*
 * Immutable record pairing the current fault and sub-fault with the previous ones.
 */
using PrinoLia.Enums;

namespace PrinoLia.Models
{
	public record MagError(MagErrorType FaultNumber, MagErrorType FaultSubNumber, MagErrorType LastFaultNumber, MagErrorType LastFaultSubNumber);


}
