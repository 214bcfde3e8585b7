using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    public abstract partial class Creature
    {
        /// <summary>
        /// What the creature does each frame when no controller drives it.
        /// </summary>
        protected virtual void MoveWithAI()
        {
        }

        /// <summary>
        /// No input along an axis: slows down along it, with the floor's friction or the air's drag.
        /// </summary>
        protected void NeutralMovement(MovementAxis axis)
        {
            // Friction applies only along the axis the creature steers in; with feet up or down
            // that is the horizontal axis.
            if (!HasControlInAxis(DynamicBody.FeetDirection, axis))
                return;

            // A supported creature slows by its floor's friction, and an airborne one by the
            // default air drag.
            float friction = DynamicBody.IsSupported && DynamicBody.SupportingBody != null
                                 ? DynamicBody.SupportingBody.SurfaceFriction
                                 : Constants.DefaultCreatureAirDragFriction;
            DynamicBody.ApplyFriction(axis, friction);
        }

        /// <summary>
        /// The world direction of walking left or right for a creature whose feet point one way.
        /// </summary>
        public static Directions GetDirectionFromFeetOrientation(Directions feetDirection, Directions lateralDirection)
        {
            // Right maps to clockwise and left to counterclockwise, then is turned by the feet
            // orientation into a world direction.
            var rotation = lateralDirection == Directions.Right ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;
            return rotation.GetDirectionFromFeetOrientation(feetDirection);
        }

        protected void TurnAround()
        {
            Facing = Facing.Opposite();
        }
    }
}
