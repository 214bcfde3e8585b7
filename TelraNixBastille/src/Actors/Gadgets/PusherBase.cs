/*
 * Moves a gadget block one step at a time, in a direction its subclass picks and at a speed taken
 * from a table. ValidateIntention tracks whether the body is moving so it can raise OnMove and
 * OnStopMoving. It also waits out a delay after relay power changes and a retry delay after a
 * blocked move. A new move is requested only once the body has reached its last target.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
    internal abstract partial class PusherBase : Gadget
    {
        /// <summary>
        /// Indexed by the MoveSpeed enum value; for example, a value of 2 gives 64.
        /// </summary>
        static readonly int[] MoveSpeedVelocityTable = { 0, 32, 64, 128, 256, 512 };
        public readonly Directions MoveDirection;
        public readonly MoveSpeeds MoveSpeed;
        protected int PushForceForward = Constants.PusherForceForward;
        protected int PushForceRear = Constants.PusherForceRear;

        private bool _wasActivatedLastFrame;
        private int _activationDelayTimer;
        protected Directions _desiredDirection;
        private int _currentlyMovingFlagTimer;
        private int _blockedRetryTimer;

        protected PusherBase(int groupID, Directions moveDirection, MoveSpeeds moveSpeed, GadgetStyles style)
            : base(false, false, ClippingModes.ClipsAllBodyTypes, groupID, style)
        {
            this.Body.SuspendCollisionDetection = false;
            this.DestroyedOnLeavingRoom = false;
            this.MoveSpeed = moveSpeed;
            this.MoveDirection = moveDirection;
        }

        protected bool Activated
        {
            get { return Relay.HasPower; }
        }

        public override void SetIntention()
        {
            if (KinematicBody.ReachedTarget)
            {
                _desiredDirection = GetDesiredDirection();
                SetPushForces();
            }
        }

        /// <summary>
        /// The default of None means the block never tries to move.
        /// </summary>
        protected virtual Directions GetDesiredDirection()
        {
            return Directions.None;
        }

        public override void ValidateIntention()
        {
            if (Body.VelocityX != 0 || Body.VelocityY != 0)
            {
                // OnMove fires only when starting from rest. OnStopMoving fires on the second
                // still call in a row, as the timer goes 2, 1, 0.
                if (_currentlyMovingFlagTimer == 0) OnMove();
                _currentlyMovingFlagTimer = 2;
            }
            else
            {
                _currentlyMovingFlagTimer--;
                if (_currentlyMovingFlagTimer == 0)
                    OnStopMoving();
                else if (_currentlyMovingFlagTimer < 0)
                    _currentlyMovingFlagTimer = 0;
            }

            if ((_blockedRetryTimer -= 1) < 0)
                _blockedRetryTimer = 0;

            // A power change restarts the delay. With a delay of 3, the timer goes 2, 1, 0 and the
            // move is tried on the third call; a delay of 0 or 1 lets the move through at once.
            if (_wasActivatedLastFrame != Activated)
                _activationDelayTimer = ActivationDelay;
            _wasActivatedLastFrame = Activated;
            if ((_activationDelayTimer -= 1) > 0)
                return;
            _activationDelayTimer = 0;
            if (KinematicBody.ReachedTarget && _blockedRetryTimer == 0)
                MakeNextMove();
        }

        protected virtual void MakeNextMove()
        {
            if (_desiredDirection != Directions.None)
            {
                bool moved = KinematicBody.TryMove(_desiredDirection, MoveSpeedVelocityTable[(int)MoveSpeed]);
                // A blocked move waits: the timer set to 4 reaches 0 on the fourth call after.
                if (!moved)
                    _blockedRetryTimer = 4;
            }
        }

        protected virtual void OnMove()
        {

        }

        protected virtual void OnStopMoving()
        {

        }

        private int ActivationDelay
        {
            get
            {
                int delay = 0;

                // Moving left or right adds one call. The rest is 2 divided by the speed's
                // Value(), truncated; for example, a Value() of 0.5 adds 4.
                if (this.MoveDirection == Directions.Left || this.MoveDirection == Directions.Right)
                    delay = 1;

                delay += (int)(2f / MoveSpeed.Value());

                return delay;
            }
        }
    }
}
