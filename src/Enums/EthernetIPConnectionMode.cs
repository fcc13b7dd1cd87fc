/*
 * Two connection modes, Implicit 0 and Explicit 1; casting any other int gives an unnamed value.
 */
namespace PrinoLia.Enums;

public enum EthernetIPConnectionMode : int
{
    Implicit = 0,
    Explicit = 1,
}
