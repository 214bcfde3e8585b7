using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    partial class Reaper
    {
        /// <summary>
        /// Turns round on walking into a wall.
        /// </summary>
        private void DynamicBody_AfterClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            // Only a bump in the facing direction turns it round. Floor and ceiling clips do not.
            if (bumpDirection == Facing)
                Facing = bumpDirection.Opposite();
        }
    }
}
