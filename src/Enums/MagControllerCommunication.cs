/*
 * Controller communication state; Available is 0, so default(MagControllerCommunication) reads as
 * Available.
 */
namespace PrinoLia.Enums;

public enum MagControllerCommunication : int
{
    Available = 0,
    Unavailable = 1
}
