/*
 * Clipping modes choose which body types a clipper blocks; support states describe what holds a
 * body up.
 */
namespace TelraNix.Bastille.Physics
{
    public enum ClippingModes
    {
        IntangibleToAll,
        ClipsWeightedBodiesOnly,
        ClipsKinematicsOnly,
        ClipsAllBodyTypes
    }

    public enum BodySupportStates
    {
        Unsupported,
        FullySupported,
        SupportedByFallingObject,
    }
}
