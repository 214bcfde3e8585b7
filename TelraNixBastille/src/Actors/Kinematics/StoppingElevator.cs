/*
 * An elevator that follows its rail one way while powered and the opposite way while unpowered,
 * halting when the rail would send it back. GetDesiredDirection asks the rail for the next step,
 * and MakeNextMove keeps _facingDirection pointing along the powered path as the elevator turns.
 * UpdateGraphics rotates the decal and flashes it while a move is wanted. Start and stop sounds
 * come from the Pusher motion hooks, and a looping machinery sound is offered while the body has
 * velocity.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
    using Microsoft.Xna.Framework;
    using Engine;
    using Engine.Audio;

    internal class StoppingElevator : Elevator, ILoopingSoundEmitter
    {
        /// <summary>
        /// Cycled from white to dark grey while moving; the last and darkest entry is shown when
        /// idle.
        /// </summary>
        private static Color[] DecalColorFlashTable = new[]
        {
            new Color(255, 255, 255, 255),
            new Color(128, 128, 128, 255),
            new Color(64, 64, 64, 255),
            new Color(32, 32, 32, 255)
        };

        private readonly bool Weak;

        private Sprite _activeDecal;

        private Sprite _inactiveDecal;

        private int _decalColorIndex;

        private int _decalColorTimer;

        private readonly int DecalColorTimeDelay = 10;

        public StoppingElevator(
            int groupID,
            Directions moveDirection,
            MoveSpeeds speed,
            SwitchModes switchMode,
            bool weak,
            PoweredActorStyles style) :
                base(groupID, moveDirection, speed, style)
        {
            Weak = weak;

            // Weak elevators use a different tile and much lower push forces than the Pusher
            // defaults of 800 and 700.
            if (Weak)
            {
                Sprite = GraphicsProvider.CreateRegionTile(13, 2);
                PushForceForward = 150;
                PushForceRear = 140;
            }
            else
            {
                Sprite = GraphicsProvider.CreateRegionTile(13, 1);
            }

            Sprite.Layer = SpriteLayers.ActorKinematic;

            _activeDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 1));

            _inactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 1));
            SetDecal(_inactiveDecal);
        }

        protected override void OnMove()
        {
            SoundEffects.ElevatorStart.Play();
        }

        protected override void OnStopMoving()
        {
            SoundEffects.ElevatorStop.Play();
        }

        protected override Directions GetDesiredDirection()
        {
            Directions queryDirection = _facingDirection;

            if (!Relay.HasPower)
            {
                queryDirection = _facingDirection.Opposite();
            }

            Directions desiredDirectionInternal = RailProvider.GetNextDirection(this, queryDirection);

            // If the rail's answer is the reverse of the queried direction, the elevator halts
            // instead of turning back on itself.
            if (desiredDirectionInternal == queryDirection.Opposite())
            {
                return Directions.None;
            }

            return desiredDirectionInternal;
        }

        public override void UpdateGraphics()
        {
            // Parking on the last entry with the timer at 0 makes the first moving call wrap
            // straight to white.
            if (_desiredDirection == Directions.None)
            {
                _decalColorTimer = 0;
                _decalColorIndex = DecalColorFlashTable.Length - 1;
            }
            else
            {
                // Each colour is held for 11 calls, because the timer runs from 10 down past 0
                // before the index advances.
                if (--_decalColorTimer < 0)
                {
                    _decalColorTimer = DecalColorTimeDelay;

                    if (++_decalColorIndex >= DecalColorFlashTable.Length)
                    {
                        _decalColorIndex = 0;
                    }
                }
            }

            if (Relay.HasPower)
            {
                SetDecal(_activeDecal);
            }
            else
            {
                SetDecal(_inactiveDecal);
            }

            if (Decal != null)
            {
                if (Relay.HasPower)
                {
                    Decal.Rotation = _facingDirection.Opposite();
                }
                else
                {
                    Decal.Rotation = _facingDirection;
                }

                Decal.DrawColor = DecalColorFlashTable[_decalColorIndex];
            }

            base.UpdateGraphics();
        }

        /// <summary>
        /// Replaces the Pusher version, without the blocked-retry timer. It first updates facing so
        /// that it always names the powered travel direction: moving Down while unpowered sets
        /// facing to Up, so restoring power retraces the same rail.
        /// </summary>
        protected override void MakeNextMove()
        {
            if (_desiredDirection != Directions.None)
            {
                if (Relay.HasPower)
                {
                    _facingDirection = _desiredDirection;
                }
                else
                {
                    _facingDirection = _desiredDirection.Opposite();
                }

                KinematicBody.TryMove(_desiredDirection, MoveSpeed.ValueInSubpixels());
            }
        }

        /// <summary>
        /// Reports sound while the body has any velocity, the same test that drives the start and
        /// stop hooks.
        /// </summary>
        public bool IsMakingSound
        {
            get { return KinematicBody.VelocityX != 0 || KinematicBody.VelocityY != 0; }
        }

        public Sfx EmitterSound
        {
            get { return Sounds.Instance[SoundEffects.Machinery_LP]; }
        }
    }
}
