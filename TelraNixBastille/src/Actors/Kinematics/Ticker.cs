/*
 * Counts down a timer for a host actor and shows its progress as a rotating sprite one layer below
 * the host, placed at the host's screen position. Start moves the state from Idle to TickingDown,
 * and the state turns Complete, raising the Complete event, once the count passes zero. StartReset
 * moves it to Resetting, and it returns to Idle when the timer refills; ImmediateReset and
 * SetComplete jump straight to Idle or Complete. SetIntention advances the timer once per call,
 * and UpdateGraphics maps it to a rotation between 0 and 0.5.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class Ticker : KinematicActor
    {
        enum TickerStates
        {
            Idle,
            TickingDown,
            Complete,
            Resetting
        }

        readonly Actor HostActor;
        /// <summary>
        /// The 60 is always overwritten in the constructor by the value from GetTimeFromSpeed.
        /// </summary>
        readonly int TickerTime = 60;
        readonly int ResetTime = 12;

        /// <summary>
        /// Starts at 0, so a Start before any ImmediateReset completes on the first TickingDown
        /// call; ImmediateReset loads the full TickerTime.
        /// </summary>
        int _tickerTimer;
        TickerStates _tickerState;
        readonly int ResetRate;

        public Ticker(Actor hostActor, MoveSpeeds speed, TileIndex tileIndex)
            : base(BodyTypes.Actor)
        {
            HostActor = hostActor;

            this.KinematicBody.DoNotClipDynamics = true;
            this.KinematicBody.IgnoreIntersections = true;
            this.KinematicBody.HasZeroMass = true;
            this.KinematicBody.KinematicClippingMode = ClippingModes.None;

            Sprite = GraphicsProvider.CreateSprite(tileIndex);
            Sprite.Layer = (SpriteLayers)((int)HostActor.Sprite.Layer - 1);
            Sprite.RotationFine = true;

            WarpToScreenPosition(HostActor.ScreenPosition);

            this.TickerTime = GetTimeFromSpeed(speed);
            // Refilling is faster than counting down: with Average (120) the rate is 120 / 12 + 1
            // = 11, so 11 Resetting calls refill from 0. The +1 keeps the rate at least 1 for
            // short times such as PartyOn, where 10 / 12 is 0.
            ResetRate = TickerTime / ResetTime + 1;
        }

        private int GetTimeFromSpeed( MoveSpeeds speed )
        {
            switch (speed)
            {
                case MoveSpeeds.Slowest: return 300;
                case MoveSpeeds.Slow: return 180;
                case MoveSpeeds.Average: return 120;
                case MoveSpeeds.Fast: return 60;
                case MoveSpeeds.PartyOn: return 10;
            }
            // Any speed not listed above throws.
            throw new InvalidOperationException();
        }

        public bool IsIdle
        {
            get
            {
                return _tickerState == TickerStates.Idle;
            }
        }

        public bool IsComplete
        {
            get
            {
                return _tickerState == TickerStates.Complete;
            }
        }

        public event EventHandler Complete;

        /// <summary>
        /// Has no effect unless the ticker is Complete, just as Start acts only from Idle.
        /// </summary>
        public void StartReset()
        {
            if (_tickerState == TickerStates.Complete)
            {
                _tickerState = TickerStates.Resetting;
            }
        }

        public void ImmediateReset()
        {
            _tickerState = TickerStates.Idle;
            _tickerTimer = TickerTime;
        }

        public void Start()
        {
            if (_tickerState == TickerStates.Idle)
            {
                _tickerState = TickerStates.TickingDown;
            }
        }

        /// <summary>
        /// Forces completion without raising the Complete event.
        /// </summary>
        public void SetComplete()
        {
            _tickerState = TickerStates.Complete;
            _tickerTimer = 0;
        }

        public override void SetIntention()
        {
            if (_tickerState == TickerStates.TickingDown)
            {
                // The timer is decremented before the test, so from TickerTime the event fires on
                // call TickerTime + 1, when the timer reaches -1 and is set back to 0.
                if ((_tickerTimer -= 1) < 0)
                {
                    _tickerState = TickerStates.Complete;
                    _tickerTimer = 0;
                    if (Complete != null)
                    {
                        Complete(this, null);
                    }
                }
            }
            else if (_tickerState == TickerStates.Resetting)
            {
                _tickerTimer += ResetRate;
                if (_tickerTimer >= TickerTime)
                {
                    _tickerTimer = TickerTime;
                    _tickerState = TickerStates.Idle;
                }
            }

            base.SetIntention();
        }

        public override void UpdateGraphics()
        {
            Sprite.SetPercentRotation(CurrentTickerRotation);
            base.UpdateGraphics();
        }

        /// <summary>
        /// A full timer gives 0 and an empty timer gives 0.5, so one countdown sweeps half the
        /// range; 60 of 120 gives 0.25.
        /// </summary>
        float CurrentTickerRotation
        {
            get
            {
                float percent = ((float)_tickerTimer / (float)TickerTime);
                return 0.5f - (percent / 2.0f);
            }
        }
    }
}
