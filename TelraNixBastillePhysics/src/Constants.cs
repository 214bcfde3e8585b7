/*
 * Shared physics tuning values: surface friction factors, gravity acceleration and accumulator
 * start, push forces for walls and ordinary bodies, grid cell size and velocity limits.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Physics
{
    public static class Constants
    {
        public const float SurfaceFrictionGeneric = 0.75f;
        public const float SurfaceFrictionIce = 0.97f;
        public const int GravitySubPixelsPerFrameSquared = 0x20;
        public const int GravityAccumulatorStart = 0;
        public const int WallPushForce = 9999;
        public const int DefaultPushForce = 10;
        /// <summary>
        /// KinematicBody multiplies grid coordinates by this to get pixel targets, and divides
        /// pixels by it in WarpTo.
        /// </summary>
        public const int KinematicObstructionGridSize = 8;
        public const int TerminalVelocity = 0x700;
        public const int GlobalMaxVelocity = 0x1F00;
        public const int ShockwavePushForce = 500;
        public const int ShockwaveVelocity = 384; // sub-pixels per frame
    }
}
