/*
 * A pusher that runs on a rail system: it gives the rail provider its grid cell and only pushes
 * along directions the rail allows. RailProvider must be assigned before SetPushForces runs,
 * because that method calls it directly.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
    using Microsoft.Xna.Framework;
    using Engine;
    using Engine.Audio;

    internal abstract class Elevator : Pusher, IRailConsumer
    {
        /// <summary>
        /// Starts as the construction move direction; subclasses update it as the elevator turns
        /// along the rail.
        /// </summary>
        protected Directions _facingDirection;

        public Elevator(
            int groupID,
            Directions moveDirection,
            MoveSpeeds speed,
            PoweredActorStyles style) :
                base(groupID, moveDirection, speed, style)
        {
            base.Body.Name = "Elevator";
            _facingDirection = moveDirection;
        }

        public IRailSystem RailProvider { get; set; }

        public Point GridPosition
        {
            get
            {
                return KinematicBody.GridPosition;
            }
        }

        /// <summary>
        /// Unlike the Pusher version, forward and rear forces are set only for directions the rail
        /// permits, and other directions keep the value from the one-argument call.
        /// </summary>
        protected override void SetPushForces()
        {
            KinematicBody.SetPushForce(1000);

            if (RailProvider.CanMove(this, _desiredDirection))
            {
                KinematicBody.SetPushForce(_desiredDirection, PushForceForward);
            }

            if (RailProvider.CanMove(this, _desiredDirection.Opposite()))
            {
                KinematicBody.SetPushForce(_desiredDirection.Opposite(), PushForceRear);
            }
        }
    }
}
