/*
 * Immutable record of six integer totals for operating time, ultrasonic use, welds, faults and
 * mains-on events.
 */
using Newtonsoft.Json.Linq;

namespace PrinoLia.Models
{
	public record MagOperatingData(int TotalTime, int TotalUltrasonicTime, int UltrasonicONCounter, int TotalWeldOperations, int TotalFaults, int TotalMainsOn);


}
