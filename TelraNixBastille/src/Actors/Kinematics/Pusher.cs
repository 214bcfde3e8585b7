/*
 * Base for kinematic actors that step across the grid under relay power. SetIntention picks a
 * direction through the overridable GetDesiredDirection and sets push forces. ValidateIntention
 * tracks when motion starts and stops, waits out a delay after the power state changes and a
 * back-off after a blocked move, and then calls MakeNextMove once the body has reached its
 * previous target. Subclasses hook OnMove and OnStopMoving for effects such as sounds.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
    using Engine;

    internal abstract class Pusher : PoweredActor
    {
        protected int PushForceForward = 800;

        protected int PushForceRear = 700;

        public readonly Directions MoveDirection;

        public readonly MoveSpeeds MoveSpeed;

        /// <summary>
        /// Indexed by the integer value of MoveSpeeds; each step doubles the velocity, so value 3
        /// gives 128 and value 0 gives 0.
        /// </summary>
        private static readonly int[] MoveSpeedVelocityTable = { 0, 32, 64, 128, 256, 512 };

        private bool _wasActivatedLastFrame;

        private int _activationDelayTimer;

        protected Directions _desiredDirection;

        /// <summary>
        /// Reset to 2 on every call with velocity and counted down on still calls, so OnStopMoving
        /// fires on the second still call and a single still call does not end the movement.
        /// </summary>
        private int _movingTimer;

        /// <summary>
        /// Set to 10 after a failed TryMove; MakeNextMove is held off until ValidateIntention
        /// counts it back to 0.
        /// </summary>
        private int _blockedRetryTimer;

        protected Pusher(
            int groupID,
            Directions moveDirection,
            MoveSpeeds moveSpeed,
            PoweredActorStyles style) :
                base(BodyTypes.Kinematic, groupID, style)
        {
            Body.IgnoreIntersections = false;
            DestroyedOnLeavingRoom = false;
            MoveSpeed = moveSpeed;
            MoveDirection = moveDirection;
        }

        protected bool Activated
        {
            get
            {
                return Relay.HasPower;
            }
        }

        public override void SetIntention()
        {
            // The direction must be stored before SetPushForces runs, because that method reads
            // _desiredDirection.
            _desiredDirection = GetDesiredDirection();
            SetPushForces();
        }

        protected virtual Directions GetDesiredDirection()
        {
            return Directions.None;
        }

        public override void ValidateIntention()
        {
            if (Body.VelocityX != 0 || Body.VelocityY != 0)
            {
                if (_movingTimer == 0)
                {
                    OnMove();
                }

                _movingTimer = 2;
            }
            else
            {
                if (--_movingTimer == 0)
                {
                    OnStopMoving();
                }
                else if (_movingTimer < 0)
                {
                    _movingTimer = 0;
                }
            }

            if (--_blockedRetryTimer < 0)
            {
                _blockedRetryTimer = 0;
            }

            // Any change in power state restarts the delay. With a delay of 3, the change call
            // decrements it to 2 and returns, the next call returns at 1, and the third reaches 0
            // and may move. A delay of 0 or 1 holds back nothing.
            if (_wasActivatedLastFrame != Activated)
            {
                _activationDelayTimer = ActivationDelay;
            }

            _wasActivatedLastFrame = Activated;

            if ((--_activationDelayTimer) > 0)
            {
                return;
            }

            _activationDelayTimer = 0;

            // A new step is issued only once KinematicBody reports that its current target has
            // been reached.
            if (KinematicBody.ReachedTarget && _blockedRetryTimer == 0)
            {
                MakeNextMove();
            }
        }

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);
        }

        protected virtual void MakeNextMove()
        {
            if (_desiredDirection != Directions.None)
            {
                bool movedResult = KinematicBody.TryMove(_desiredDirection, MoveSpeedVelocityTable[(int)MoveSpeed]);

                if (movedResult)
                {
                    return;
                }

                // A blocked move backs off for ten calls instead of retrying on every call.
                _blockedRetryTimer = 10;
            }
        }

        protected virtual void OnMove()
        {
        }

        protected virtual void OnStopMoving()
        {
        }

        protected virtual void SetPushForces()
        {
            KinematicBody.SetPushForce(1000);
            KinematicBody.SetPushForce(_desiredDirection, PushForceForward);
            KinematicBody.SetPushForce(_desiredDirection.Opposite(), PushForceRear);
        }

        private int ActivationDelay
        {
            get
            {
                int result = 0;

                if (MoveDirection == Directions.Left || MoveDirection == Directions.Right)
                {
                    result = 1;
                }

                // Horizontal pushers wait one extra call, and the rest scales inversely with
                // speed: a speed value of 0.5 adds (int)(2 / 0.5) = 4, and any value above 2 adds
                // 0.
                result += (int)(2.0f / MoveSpeed.Value());
                return result;
            }
        }
    }
}
