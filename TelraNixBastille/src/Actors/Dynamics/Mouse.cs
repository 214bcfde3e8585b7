/*
 * Implements the summoned mouse, which the controller steers on both axes and which lets go of its
 * support on the jump action. A teleport places the mouse and sends it to sleep. SetIntention runs
 * the per-frame timers: walking keeps a squeak going that plays every 20 frames, not moving in the
 * Walking pose starts a sweat-drop countdown, and the teleport pose falls back to Falling after 10
 * frames. UpdateGraphics reads those timers and the link's CanTeleport flag. It uses them to show
 * the Zzz and sweat-drop particles, pick hat or plain sprites, and orient and spin the sprite from
 * feet direction and facing.
 */
namespace TelraNix.Bastille.Actors.Dynamics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using TelraNix.Bastille.Input;
    using TelraNix.Bastille.Physics;

    internal class Mouse : Scarab, IControllable
    {
        #region Constructor

        public Mouse(ScarabLink scarabLink)
        {
            this.StarColor = Color.Blue;
            ScarabLink = scarabLink;
            Faction = CreatureFactions.Heroes;

            _idleSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 4));
            AnimationTable[CreaturePoses.Idle] = _idleSprite;
            // The teleport pose uses the same tile as idle.
            AnimationTable[CreaturePoses.Teleporting] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 4));
            _fallingSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 5));
            AnimationTable[CreaturePoses.Falling] = _fallingSprite;
            AnimationTable[CreaturePoses.Jumping] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 5));
            _walkingSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 4, 2, 6));
            AnimationTable[CreaturePoses.Walking] = _walkingSprite;

            _sleepingSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 5));
            // Hat variants are built here so UpdateGraphics can swap them into the animation table
            // by reference on each call.
            _sleepingWithHatSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(9, 5));
            AnimationTable[CreaturePoses.Sleeping] = _sleepingSprite;

            WalkVelocityMax = Bastille.Constants.ScarabWalkSpeed;
            WalkAcceleration = 16;
            // A 3 by 3 body, smaller than the goat's 5 by 6.
            Body.SetDimensions(3, 3);
            Body.Name = "Scarab";
            Sprite = AnimationTable[CreaturePoses.Falling];

            _walkingWithHatSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(8, 4, 2, 6));
            _fallingWithHatSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(8, 5));
            _idleWithHatSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(8, 4));
            // The first sweat-drop countdown starts at 100 frames instead of the usual 40.
            _sweatDropAppearTimer = 100;
        }

        #endregion Constructor


        #region Movement

        /// <summary>
        /// Does nothing unless a controller is attached. Up and down input walk along the vertical
        /// axis just as left and right walk along the horizontal one. An axis with no input goes to
        /// NeutralMovement.
        /// </summary>
        public void HandleInput()
        {
            if (MyController != null)
            {
                // Horizontal
                if (MyController.WalkPad.InputHeldX == Directions.Left)
                {
                    WalkLaterally(Directions.Left);
                }
                else if (MyController.WalkPad.InputHeldX == Directions.Right)
                {
                    WalkLaterally(Directions.Right);
                }
                else
                {
                    NeutralMovement(MovementAxis.Horizontal);
                }

                // Vertical
                if (MyController.WalkPad.InputHeldY == Directions.Up)
                {
                    WalkLaterally(Directions.Up);
                }
                else if (MyController.WalkPad.InputHeldY == Directions.Down)
                {
                    WalkLaterally(Directions.Down);
                }
                else
                {
                    NeutralMovement(MovementAxis.Vertical);
                }

                //Starfish (aka loss of grip)... Requested by the designers.
                // When the user hits jump the mouse will let go of it's current support and fall under gravity.
                if (MyController.IsActionSet(PlayerActions.Jump))
                {
                    LoseGrip();
                }
            }
        }

        #endregion Movement


        #region Teleporting
        /// <summary>
        /// Places the mouse at the point in the Teleporting pose and starts the 10-frame pose timer
        /// that SetIntention counts down. It also stuns the mouse for 10, drops its support and
        /// both velocity components, and then puts it to sleep.
        /// </summary>
        public void TeleportToScreenPosition(Point position)
        {
            Pose = CreaturePoses.Teleporting;
            WarpToScreenPosition(position);
            _teleportPoseTimer = TeleportPoseTime;
			Stun(10);
            DynamicBody.SupportingBody = null;
            DynamicBody.Halt(MovementAxis.Horizontal);
            DynamicBody.Halt(MovementAxis.Vertical);
            FallAsleep();
        }

		/// <summary>
		/// A point 3 pixels from the mouse's own position, away from the surface its feet are on.
		/// Feet Down gives (x, y - 3) and feet Right gives (x - 3, y). Any other feet direction
		/// throws InvalidOperationException.
		/// </summary>
		public Point SafeWarpPoint
		{
			get
			{
				int teleX = Body.XScreenPixels;
				int teleY = Body.YScreenPixels;
				switch (Body.FeetDirection)
				{
					case Directions.Down:
						return new Point(teleX, teleY - 3);
					case Directions.Right:
						return new Point(teleX - 3, teleY);
					case Directions.Left:
						return new Point(teleX + 3, teleY);
					case Directions.Up:
						return new Point(teleX, teleY + 3);
                    default:
                        throw new InvalidOperationException();
				}
			}
		}
        #endregion Teleporting

        /// <summary>
        /// Drops show only after the sweat timer has reached 0, and then only while the squeak
        /// timer is in the upper half of its 20-frame interval (10 to 20). They therefore blink in
        /// step with the squeak cycle.
        /// </summary>
        private bool ShowSweatDrops
		{
			get
			{
				return _sweatDropAppearTimer <= 0 && _squeakTimer >= SqueakInterval/2;
			}
		}

        #region Update/Thinking
        public override void SetIntention()
        {
            if (Pose == CreaturePoses.Walking)
            {
                // The state timer is set to 4 and decremented below to 3. Squeaking therefore
                // continues for 2 frames after walking stops and ends on the third.
                _squeakStateTimer = 4;

				//Mouse squeak & sweat drops thingy
				
				if (!Body.MovedThisFrame)
				{
					// While the Walking pose shows no movement, the sweat timer counts down and
					// clamps at 0; any movement resets it to 40.
					if(--_sweatDropAppearTimer < 0)
					{
						_sweatDropAppearTimer = 0;
					}
				}
				else
				{
					_sweatDropAppearTimer = SweatDropAppearInterval;
				}
            }
            if (--_squeakStateTimer < 0)
            {
                _squeakStateTimer = 0;
            }

            if (_squeakStateTimer > 0)
            {
                // The sound plays each time the timer reaches 0, and the timer then restarts at
                // 20. Outside squeaking it is held at 20, so the first squeak comes 20 frames
                // after walking starts.
                if (--_squeakTimer <= 0)
                {
                    _squeakTimer = SqueakInterval;
                    SoundEffects.Mousey.Play();
                }
            }
            else
            {
                //we don't want to play it on the first frame
                _squeakTimer = SqueakInterval;
            }

            //Reset pose after teleport pose ends
            if (--_teleportPoseTimer < 0)
            {
                // Only a pose still set to Teleporting is changed, so a pose switched elsewhere is
                // kept. Starting from 10, this check runs on the 11th call.
                if (Pose == CreaturePoses.Teleporting)
                {
                    Pose = CreaturePoses.Falling;
                }
                _teleportPoseTimer = 0;
            }
            base.SetIntention();
        }

        /// <summary>
        /// Ice below is handled like a floor. On other sides, if the lost-support timer is 0 and
        /// the turn timer is 0, the mouse turns around, sets the turn timer to 5 and pushes off at
        /// 128. If the lost-support timer is not 0, the mouse loses its grip.
        /// </summary>
        protected override void ClipToIce(Directions direction)
        {
            if (direction == Directions.Down)
            {
                ClipToFloor(direction);
            }
            else
            {
                if (_lostSupportingFloorTimer == 0)
                {
                    if (_turningAroundTimer == 0)
                    {
                        _turningAroundTimer = 5;
                        TurnAround();
                        DynamicBody.SetMinimumVelocity(Creature.GetDirectionFromFeetOrientation(DynamicBody.FeetDirection, Facing), 128); //move away from the wall
                    }
                }
                else
                {
                    LoseGrip();
                }
            }
        }
        /// <summary>
        /// Plays the recall sound before the base destruction.
        /// </summary>
        protected override void OnDestroyed()
        {
            SoundEffects.Recall.Play();
            base.OnDestroyed();
        }

		public override void UpdateGraphics()
		{
			// Both particles are created on the first call and reused afterwards.
			if (_zzz == null)
			{
                _zzz = GraphicsProvider.CreateParticle(new TileIndex(0, 11, 5, 20));
                _zzz.Layer = SpriteLayers.EnvironmentForeground;
			}

			//Position the Zzz's in front of the sleeping mouse
			_zzz.DrawPosition = new Point(TopLeftPositionPixel.X - 5, TopLeftPositionPixel.Y - 7);
			_zzz.Update();
			// The Zzz particle is visible only in the Sleeping pose.
			_zzz.Invisible = !(Pose == CreaturePoses.Sleeping);

			// Sweat Drops
			if (_sweatDrops == null)
			{
				_sweatDrops = GraphicsProvider.CreateParticle(new TileIndex(13, 5));
                _sweatDrops.Layer = SpriteLayers.EnvironmentForeground;
			}
			// Sweat drops copy the sprite's position and flip and take the feet direction as
			// rotation.
			_sweatDrops.DrawPosition = Sprite.DrawPosition;
			_sweatDrops.Rotation = Body.FeetDirection;
			_sweatDrops.SpriteEffect = Sprite.SpriteEffect;

			_sweatDrops.Invisible = !ShowSweatDrops;



		    // The hat sprites follow the link's CanTeleport flag on every call, so the mouse wears
		    // a hat once teleport is enabled on the link.
		    HasHat = ScarabLink.CanTeleport;
		    if (HasHat)
		    {
                AnimationTable[CreaturePoses.Walking] = _walkingWithHatSprite;
                AnimationTable[CreaturePoses.Falling] = _fallingWithHatSprite;
                AnimationTable[CreaturePoses.Idle] = _idleWithHatSprite;
                AnimationTable[CreaturePoses.Sleeping] = _sleepingWithHatSprite;
		    }
            else
            {
                AnimationTable[CreaturePoses.Walking] = _walkingSprite;
                AnimationTable[CreaturePoses.Falling] = _fallingSprite;
                AnimationTable[CreaturePoses.Idle] = _idleSprite;
                AnimationTable[CreaturePoses.Sleeping] = _sleepingSprite;
            }

			// The tile offset depends on the feet direction: 12 on the feet side, 4 on the
			// opposite side and 7 on the other axis. Any other direction keeps the last offset.
			switch (Body.FeetDirection)
			{
				case Directions.Up:
					TileOffset = new Point(7, 4);
					break;
				case Directions.Down:
					TileOffset = new Point(7, 12);
					break;
				case Directions.Left:
					TileOffset = new Point(4, 7);
					break;
				case Directions.Right:
					TileOffset = new Point(12, 7);
					break;
			}
			base.UpdateGraphics();

			Sprite.SpriteEffect = Facing == Directions.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            // Falling spins the sprite, clockwise when facing left, with a 1-frame delay at
            // vertical speed 512 or more and 2 frames below that. Other poses stop spinning and
            // rotate the sprite to the feet direction.
            if (Pose == CreaturePoses.Falling)
			{
				Sprite.AutoRotateDirection = Facing == Directions.Left ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;
				Sprite.AutoRotateFrameDelay = DynamicBody.VelocityY >= 512 ? 1 : 2;
			}
			else
			{
				Sprite.AutoRotateDirection = RotationDirections.None;
                Sprite.Rotation = Body.FeetDirection;
			}
		}

		/// <summary>
		/// Both particles are drawn before the mouse itself.
		/// </summary>
		public override void Draw()
		{
			if (_sweatDrops != null)
			{
				_sweatDrops.Draw();
			}
			_zzz.Draw();
			base.Draw();
		}

		#endregion

        #region Member Variables
        /// <summary>
        /// Copy of ScarabLink.CanTeleport, refreshed in UpdateGraphics.
        /// </summary>
        public bool HasHat;

        /// <summary>
        /// Frames left in the post-teleport pose; SetIntention ends the pose once this goes below
        /// 0.
        /// </summary>
        private int _teleportPoseTimer;

		private Sprite _walkingWithHatSprite;
	    private Sprite _fallingWithHatSprite;

        private Sprite _walkingSprite;
		private Sprite _fallingSprite;
        private Sprite _idleSprite;
		private Sprite _idleWithHatSprite;
        private Sprite _sleepingSprite;
        private Sprite _sleepingWithHatSprite;

		private Sprite _zzz;
        private Sprite _sweatDrops;
        private readonly int TeleportPoseTime = 10;
        /// <summary>
        /// Frames until the next squeak while squeaking.
        /// </summary>
        private int _squeakTimer;
        private readonly int SqueakInterval = 20;
        /// <summary>
        /// Frames of squeaking left after walking; 0 means silent.
        /// </summary>
        private int _squeakStateTimer;

        /// <summary>
        /// The link passed in at construction, read for its CanTeleport flag.
        /// </summary>
        private readonly ScarabLink ScarabLink;


        /// <summary>
        /// Frames of no movement in the Walking pose before sweat drops can show.
        /// </summary>
        private int _sweatDropAppearTimer;
        private readonly int SweatDropAppearInterval = 40;
        private Point _lastScreenPosition;
        #endregion Member Variables


        #region IControllable Members

        EntityController IControllable.MyController
        {
            get { return MyController; }
            set { MyController = value;}
        }
        #endregion
    }
}
