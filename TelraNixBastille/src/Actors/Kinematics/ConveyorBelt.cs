/*
 * Drives a powered wheel that pushes bodies resting on it, turning in ActiveRotation while its
 * relay has power and in InactiveRotation otherwise. Each SetIntention call moves _wheelVelocity
 * toward the intended direction by a fixed step, or shrinks it by a tenth when the intended
 * direction is Stopped. It then clamps the value to plus or minus PushVelocity, plays power sounds
 * when the wheel starts or leaves full speed, and pushes resting bodies once the magnitude reaches
 * 64. UpdateGraphics turns the same velocity into the wheel sprite's spin rate and picks the decal
 * by power state, and Draw paints the cage before the wheel.
 */
using TelraNix.Bastille;
using Microsoft.Xna.Framework;
using TelraNix.Engine;
using System;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class ConveyorBelt : PoweredActor
    {
        static readonly TileIndex wheelTile = new TileIndex(6, 10);

        public readonly MoveSpeeds Speed;
        public readonly RotationDirections ActiveRotation;
        public readonly RotationDirections InactiveRotation;

        /// <summary>
        /// Full speed in subpixels; _wheelVelocity is kept within plus or minus this value, with
        /// positive meaning clockwise.
        /// </summary>
        readonly int PushVelocity;
        /// <summary>
        /// Velocity change per SetIntention call while speeding up; from a standstill the wheel
        /// needs PushVelocity / 8 calls, rounded up, to reach full speed.
        /// </summary>
        readonly int Acceleration = 8;

        Sprite _cage;
        Sprite _activeDecal;
        Sprite _inactiveDecal;
        /// <summary>
        /// Signed wheel speed in subpixels: positive turns clockwise, negative counterclockwise,
        /// zero is still.
        /// </summary>
        int _wheelVelocity;

        public ConveyorBelt( int groupID, RotationDirections activeRotation, RotationDirections inactiveRotation,
            MoveSpeeds moveSpeed, PoweredActorStyles style )
            : base(BodyTypes.Actor, groupID, style)
        {
            Speed = moveSpeed;
            PushVelocity = Extensions.ValueInSubpixels(Speed);

            this.Sprite = GraphicsProvider.CreateSprite(wheelTile);
            this.Sprite.Layer = SpriteLayers.ActiveProps;

            ActiveRotation = activeRotation;
            InactiveRotation = inactiveRotation;
            // The belt starts already at full speed in its unpowered direction, so there is no
            // spin-up ramp on the first calls.
            if (InactiveRotation == RotationDirections.Clockwise)
            {
                _wheelVelocity = PushVelocity;
            }
            else if (InactiveRotation == RotationDirections.CounterClockwise)
            {
                _wheelVelocity = -PushVelocity;
            }
            else
            {
                _wheelVelocity = 0;
            }

            _activeDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 10));
            _activeDecal.Layer = SpriteLayers.Decals;
            _inactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 10));
            _inactiveDecal.Layer = SpriteLayers.Decals;
            // Starts with the powered decal; UpdateGraphics replaces it from the relay state on
            // every call.
            SetDecal(_activeDecal);
        }

        RotationDirections IntendedDirection
        {
            get
            {
                if (!this.Relay.HasPower)
                {
                    return InactiveRotation;
                }
                else
                {
                    return ActiveRotation;
                }
            }
        }

        /// <summary>
        /// Zero counts as counterclockwise; the code below only reads this when the velocity is
        /// nonzero.
        /// </summary>
        RotationDirections CurrentDirection
        {
            get
            {
                if (_wheelVelocity > 0)
                {
                    return RotationDirections.Clockwise;
                }
                else
                {
                    return RotationDirections.CounterClockwise;
                }
            }
        }

        public override void SetIntention()
        {
            // Created once, on the first call, and placed at TopLeftPositionPixel as it is at that
            // moment; this class never moves it afterwards.
            if (_cage == null)
            {
                _cage = GraphicsProvider.CreateRegionTile( 15, 1 );
                _cage.Layer = SpriteLayers.PoweredActorBase;
                _cage.DrawPosition = TopLeftPositionPixel;
            }

            // Remember whether the wheel was at full speed either way, so the power-off sound
            // plays only on the call that first drops below it.
            bool wasAt100 = (_wheelVelocity == PushVelocity);
            bool wasAtNeg100 = (_wheelVelocity == -PushVelocity);
            if (IntendedDirection == RotationDirections.Clockwise)
            {
                bool wasStopped = (_wheelVelocity <= 0);

                // speed up
                _wheelVelocity += Acceleration;

                // The power-on sound plays only on the call where the velocity crosses from zero
                // or reverse into forward.
                if (wasStopped && _wheelVelocity > 0)
                {
                    SoundEffects.PowerOn.Play();
                }
            }
            else if (IntendedDirection == RotationDirections.CounterClockwise)
            {
                bool wasStopped = (_wheelVelocity >= 0);

                // speed up
                _wheelVelocity -= Acceleration;

                if (wasStopped && _wheelVelocity < 0)
                {
                    SoundEffects.PowerOn.Play();
                }
            }
            else if (IntendedDirection == RotationDirections.Stopped)
            {
                // Decays by 10% per call, truncating toward zero: 256 becomes 230, 230 becomes
                // 207, and 9 falls to 8, so the wheel reaches exactly 0 after a finite number of
                // calls.
                float percent = (float)_wheelVelocity / 256.0f;

                // slow down percentage-based
                percent *= 0.9f;
                _wheelVelocity = (int)(percent * 256);
            }

            if ((wasAt100) && _wheelVelocity < PushVelocity)
            {
                SoundEffects.PowerOff.Play();
            }
            else if ((wasAtNeg100) && _wheelVelocity > -PushVelocity)
            {
                SoundEffects.PowerOff.Play();
            }

            // clamp range between -pushVelocity and +pushVelocity
            bool UsesActiveIntensityFalloff = false;
            if (_wheelVelocity > 0)
            {
                if (_wheelVelocity >= PushVelocity)
                {
                    UsesActiveIntensityFalloff = true;
                    _wheelVelocity = PushVelocity;
                }
            }
            else
            {
                if (_wheelVelocity < 0 && _wheelVelocity < -PushVelocity)
                {
                    UsesActiveIntensityFalloff = true;
                    _wheelVelocity = -PushVelocity;
                }
            }
            bool ignoresFalloff = (UsesActiveIntensityFalloff == false);

            // Below 64 subpixels either way the wheel still turns but moves nothing;
            // CurrentDirection gives the right sign here because the value is nonzero.
            if (_wheelVelocity >= 64 || _wheelVelocity <= -64)
            {
                KinematicBody.PushBodiesRestingOnMe(this.CurrentDirection, Math.Abs(_wheelVelocity), 0, ignoresFalloff);
            }
        }

        public override void UpdateGraphics()
        {
            if (_wheelVelocity == 0)
            {
                Sprite.AutoRotateDirection = RotationDirections.None;
            }
            else
            {
                // Faster wheels get a shorter frame delay of 512 / velocity with integer division,
                // so 256 gives 2 and 64 gives 8; only a magnitude of 1 yields more than 500, which
                // halts the spin. The zero case above keeps this line from dividing by zero.
                Sprite.AutoRotateFrameDelay = Math.Abs(256 * 2 / _wheelVelocity);
                if (Sprite.AutoRotateFrameDelay > 500)
                {
                    Sprite.AutoRotateDirection = RotationDirections.None;
                }
                else
                {
                    Sprite.AutoRotateDirection = this.CurrentDirection;
                }
            }

            SetDecal(Relay.HasPower ? _activeDecal : _inactiveDecal);

            base.UpdateGraphics();
        }

        public override void Draw()
        {
            // The cage stays null until the first SetIntention, so a Draw before that shows only
            // the wheel.
            if (_cage != null)
            {
                _cage.Draw();
            }
            base.Draw();
        }
    }
}
