/*
 * Drives the player character: HandleInput turns controller state into walking, jumping, dashing,
 * teleporting and mouse summoning, and ValidateIntention then settles the pose from what the
 * physics body reports. When the goat is supported, ValidateIntention refills jumps and dashes,
 * and it counts down the dash and fall-forgiveness timers. Clip events from the body feed back
 * into this state: they record head-bump speed while jumping and bash kinematic actors while
 * dashing. Teleports go through the shared ScarabLink: BeginTeleport suspends physics,
 * ValidateIntention spawns warp bursts until the link reports the teleport is over, and
 * EndTeleport restores physics and warps to the link's target. UpdateGraphics picks between two
 * idle sprites using a timer that SetIdleSprite and physics nudges refresh.
 */
namespace TelraNix.Bastille.Actors.Dynamics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using TelraNix.Bastille.Input;
    using TelraNix.Bastille.Physics;
    public partial class Goat : Creature, IControllable
    {
        /// <summary>
        /// Number of UpdateGraphics calls the edge idle sprite stays up after the last refresh.
        /// When the timer is set to 4, it goes 3, 2, 1, 0 while showing the edge sprite, and the
        /// fifth call restores the supported one.
        /// </summary>
        private readonly int IdleEdgeSpriteTime = 4;

        public Goat()
        {
            // Starts released so that a JumpRelease before any jump press applies no jump-cut
            // friction.
            _jumpButtonReleased = true;
            DestroyedOnLeavingRoom = false;
            SquishTolerancePixels = Bastille.Constants.SquishToleranceDistance;
            Body.Name = "Player";

            Faction = CreatureFactions.Heroes;

            // Both idle sprites are kept in fields because UpdateGraphics swaps them into the Idle
            // slot; Idle starts on the supported one.
            _supportedIdleSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 0));
            _edgeIdleSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 0));
            AnimationTable[CreaturePoses.Walking] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 1, 2, 10));
            AnimationTable[CreaturePoses.Idle] = _supportedIdleSprite;
            AnimationTable[CreaturePoses.Falling] = GraphicsProvider.CreateCreatureSprite(new TileIndex(3, 2));
            AnimationTable[CreaturePoses.Jumping] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 2));
            AnimationTable[CreaturePoses.Dashing] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));
            AnimationTable[CreaturePoses.Teleporting] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));
            // TakingDamage shares the Falling sprite instance instead of getting its own.
            AnimationTable[CreaturePoses.TakingDamage] = AnimationTable[CreaturePoses.Falling];
            AnimationTable[CreaturePoses.Dying] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));

            // AfterClip spends the head-bump speed that BeforeClip records; BeforeClip also
            // handles dash bashes.
            DynamicBody.AfterClip += DynamicBody_AfterClip;
            DynamicBody.BeforeClip += DynamicBody_BeforeClip;

            Sprite = AnimationTable[CreaturePoses.Walking];
            Life = 1;

            Body.SetDimensions(5, 6);

            // The link is built with the goat as its owner; input, teleporting and item pickup all
            // go through it.
            ScarabLink = new ScarabLink(this);

            this.StarColor = Color.Purple;
        }

        public event EventHandler MagicHatObtained;

        private void DynamicBody_BeforeClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            // The landing sound plays only for downward bumps faster than 512, so slower landings
            // stay silent.
            if (bumpDirection == Directions.Down && DynamicBody.VelocityY > 512)
            {
                SoundEffects.Land.Play();
            }

			if (this.Pose == CreaturePoses.Jumping)
			{
                // Poor man's nudging fix
				if (bumpDirection == Directions.Up)
				{
					// Hitting a ceiling while jumping stores the current vertical velocity, which
					// is negative when moving up, so AfterClip can keep pushing upward after the
					// clip.
					_headBumpVelocity = this.DynamicBody.VelocityY;
				}
				else if (bumpDirection == Directions.Down)
				{
					// Landing during a jump drops any stored head-bump speed.
					_headBumpVelocity = 0;
				}
			}
			else if (this.Pose == CreaturePoses.Dashing && bumpDirection == this.Facing)
			{
				// Only walls whose Tag is a KinematicActor react to a dash; other walls get no
				// bash, friction or rumble.
				KinematicActor dashHittingKinematicActor = wall.Tag as KinematicActor;
                if (dashHittingKinematicActor != null)
				{
					dashHittingKinematicActor.OnBash(this, this.Facing);
					// After the bash, friction of 0.5 on the horizontal axis slows the dash, and
					// the controller rumbles.
					this.DynamicBody.ApplyFriction(MovementAxis.Horizontal, 0.5f);
					this.MyController.Rumble(Bastille.Constants.HeadBashRumbleTime, Bastille.Constants.HeadBashRumbleStrength);
				}
			}
        }

        /// <summary>
        /// Runs on every frame the jump action is not set. Releasing while the goat is still in the
        /// Jumping pose applies vertical friction of 0.5 once, which shortens the jump. Because the
        /// flag then stays true, later frames add nothing more.
        /// </summary>
        private void JumpRelease()
        {
            if (!_jumpButtonReleased && Pose == CreaturePoses.Jumping)
            {
                Body.ApplyFriction(MovementAxis.Vertical, 0.5f);
            }
            _jumpButtonReleased = true;
        }

        /// <summary>
        /// Starts a dash when movement is allowed and a dash charge remains: gravity goes off, the
        /// goat gets a minimum speed of 1536 in its facing direction, and a 15-frame pose timer
        /// starts for ValidateIntention to count down. A press that fails late in a dash (timer 9
        /// or less, so at least 6 frames in) is buffered. HandleInput then retries it every frame
        /// until it succeeds.
        /// </summary>
        private bool Dash()
        {
            bool success = CanMove && _dashesLeftCounter > 0;
            if (success)
            {
                SoundEffects.Dash.Play();
                _dashesLeftCounter--;
                Pose = CreaturePoses.Dashing;
                DynamicBody.AffectedByGravity = false;
                Body.SetMinimumVelocity(Facing, 1536);
                _dashPoseTimer = 15;
                _dashBuffered = false;
                return true;
            }
            else if (Pose == CreaturePoses.Dashing && _dashPoseTimer <= 9)
            {
                // We failed to dash, but we're in the window where we can buffer it.
                _dashBuffered = true;
            }
            return false;
        }

        /// <summary>
        /// HandleInput overwrites this on every call where the goat is not expired, so it is true
        /// only on frames where the EnterDoor action is set.
        /// </summary>
        public bool TryingToEnterDoor { get; private set; }
        public void HandleInput()
        {
            // An expired goat ignores all input, including ScarabLink input, and keeps its last
            // TryingToEnterDoor value.
            if (IsExpired)
            {
                return;
            }

            // Walking
            if (MyController.WalkPad.InputHeldX != Directions.None)
            {
                if (MyController.WalkPad.InputHeldX == Directions.Left)
                {
                    WalkLaterally(Directions.Left);
                }
                else if (MyController.WalkPad.InputHeldX == Directions.Right)
                {
                    WalkLaterally(Directions.Right);
                }
            }
            else
            {
                NeutralMovement(MovementAxis.Horizontal);
            }

            // Jumping
            if (MyController.IsActionSet(PlayerActions.Jump))
            {
                JumpBegin();
            }
            else
            {
                JumpRelease();
            }

            // Dashing
            if (MyController.IsActionSet(PlayerActions.Dash) || _dashBuffered)
            {
                var dashSucceeded = Dash();
                if (dashSucceeded)
                {
                    _dashBuffered = false;
                }
            }

            // Teleporting
            if (MyController.IsActionSet(PlayerActions.UseHat))
            {
                // Teleporting needs CanMove; whether a teleport actually happens is left to the
                // link.
                if (CanMove)
                {
                    ScarabLink.TryTeleportToPet();
                }
            }

            // Summoning the mouse
            if (MyController.IsActionSet(PlayerActions.SummonMouse))
            {
                // WalkForward is the default. Holding down picks Sleeping and holding up picks
                // RocketUpward, but the choice only matters when no mouse is out.
                var spawnType = ScarabSpawnTypes.WalkForward;
                if (ScarabLink.HasMouse)
                {
                    // If the mouse(s) are out and we press the button, recall the mouse(s).
                    ScarabLink.RecallScarab();
                }
                else
                {
                    // If the mouse(s) aren't out, the vertical dpad direction picks how the mouse comes out.
                    if (MyController.WalkPad.InputHeldY == Directions.Down)
                    {
                        spawnType = ScarabSpawnTypes.Sleeping;
                    }
                    else if (MyController.WalkPad.InputHeldY == Directions.Up)
                    {
                        spawnType = ScarabSpawnTypes.RocketUpward;
                    }

                    ScarabLink.TrySummonMouse(this, 1, ZoomerTypes.CanWalkOnCeilings, spawnType);
                }
            }

            TryingToEnterDoor = MyController.IsActionSet(PlayerActions.EnterDoor);


            ScarabLink.HandleInput();
        }

        /// <summary>
        /// Item IDs are cast to ThingTypes. Only the teleportation item has an effect here: it
        /// raises MagicHatObtained and enables teleport on the link. Any other ID is ignored.
        /// </summary>
        public void ObtainItem(int itemID)
        {
            var type = (ThingTypes)itemID;

            if (type == ThingTypes.TeleportationItem)
            {
                FireMagicHatObtained();
                ScarabLink.CanTeleport = true;
            }
        }

        /// <summary>
        /// Raises the event with null event args, then calls OnMagicHatObtained, which has an empty
        /// body.
        /// </summary>
        protected void FireMagicHatObtained()
        {
            if (MagicHatObtained != null)
            {
                MagicHatObtained(this, null);
            }
            OnMagicHatObtained();
        }

        public void OnMagicHatObtained()
        {
        }

        /// <summary>
        /// On each upward clip while a negative head-bump speed is stored, the stored value moves
        /// 32 toward zero and the goat keeps at least that much upward speed. Example: a stored
        /// -200 becomes -168 (upward 168), then -136, and so on. After seven clips it reaches 24
        /// and the push stops.
        /// </summary>
        private void DynamicBody_AfterClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            if (_headBumpVelocity < 0 && bumpDirection == Directions.Up)
            {
                _headBumpVelocity += 32;
                DynamicBody.SetMinimumVelocity(Directions.Up, -_headBumpVelocity);
            }
        }

        /// <summary>
        /// Detaches the goat from any support and turns off gravity, mass, collision detection and
        /// clipping, so physics does not act on it during the teleport. ValidateIntention's
        /// Teleporting case then runs each frame until the link ends the teleport.
        /// </summary>
        public void BeginTeleport()
        {
            DynamicBody.SupportingBody = null;
            Body.AffectedByGravity = false;
            DynamicBody.HasZeroMass = true;
            DynamicBody.SuspendCollisionDetection = true;
            DynamicBody.SuspendClipping = true;

            Pose = CreaturePoses.Teleporting;
            SoundEffects.Warp.Play();
        }

        /// <summary>
        /// Stuns the goat and turns gravity, clipping, collision detection and mass back on. It
        /// then damps both velocity axes with friction 0.02 and warps the goat, now Falling, to the
        /// link's target point.
        /// </summary>
        private void EndTeleport()
        {
            Stun(Bastille.Constants.PostTeleportStunTime);

            Pose = CreaturePoses.Falling;
            Body.AffectedByGravity = true;
            DynamicBody.SuspendClipping = false;
            DynamicBody.SuspendCollisionDetection = false;
            DynamicBody.HasZeroMass = false;

            Body.ApplyFriction(MovementAxis.Horizontal, 0.02f);
            Body.ApplyFriction(MovementAxis.Vertical, 0.02f);

            DynamicBody.IsUsingOrientationCollisionMode = true;
            Body.WarpTo(ScarabLink.TeleportTargetPoint.X, ScarabLink.TeleportTargetPoint.Y);
        }
        public override void ValidateIntention()
        {
            if (DynamicBody.IsSupported)
            {
                //reset the jump timers
                _fallJumpForgivenessTimer = Bastille.Constants.FallJumpForgivenessTime;
                // Any stored head-bump speed is dropped once the goat is supported.
                _headBumpVelocity = 0;

                // Jump charges refill to 2 only outside the Jumping pose, so a frame where the
                // goat is Jumping but still touching ground gets no refill.
                if (Pose != CreaturePoses.Jumping)
                {
                    _jumpsLeftCounter = 2;
                }

                // A dash charge refills only once it is used up and the goat is not mid-dash.
                // Touching ground during a dash therefore gives no second dash until the dash
                // ends.
                if (_dashesLeftCounter == 0 && Pose != CreaturePoses.Dashing)
                {
                    _dashesLeftCounter = 1;
                }
            }

            switch (Pose)
            {
                case CreaturePoses.Dashing:
                    // The dash lasts until the 15-frame timer reaches 0. The goat then falls with
                    // gravity restored and a 1-frame stun.
                    if (--_dashPoseTimer <= 0)
                    {
                        _dashPoseTimer = 0;
                        if (Pose == CreaturePoses.Dashing)
                        {
                            Pose = CreaturePoses.Falling;
                            DynamicBody.AffectedByGravity = true;
                            Stun(1);
                        }
                        break;
                    }
                    //override physics while dashing
                    Body.AffectedByGravity = false;
                    // Each dash frame cancels support and vertical speed and applies 0.85
                    // horizontal friction, so the dash stays level.
                    DynamicBody.SupportingBody = null;
                    Body.Halt(MovementAxis.Vertical);
                    Body.ApplyFriction(MovementAxis.Horizontal, 0.85f);
                    break;
                case CreaturePoses.Teleporting:
                    //override physics while teleporting
                    DynamicBody.AffectedByGravity = false;
                    // Collision detection comes back on during the link's final teleport frame,
                    // before EndTeleport restores the rest.
                    if (ScarabLink.TeleportFinalFrame)
                        Body.SuspendCollisionDetection = false;

                    //add burst per frame to simulate a warp effect
                    WarpBurst burst = new WarpBurst(this);
                    burst.WarpToScreenPosition(Body.PositionPixel);
                    WorldService.AddActor(burst);

                    // EndTeleport runs on the first frame the link reports the teleport as
                    // inactive.
                    if (!ScarabLink.TeleportActive)
                    {
                        EndTeleport();
                    }
                    return; //we don't want to change our pose to sleeping, stun

                case CreaturePoses.Jumping:
                    // A jump turns into a fall at its apex, once vertical velocity is no longer
                    // negative.
                    if (Body.VelocityY >= 0)
                    {
                        Pose = CreaturePoses.Falling;
                    }
                    break;
                case CreaturePoses.Walking:
                    if (!DynamicBody.IsSupported)
                    {
                        // Walking off a ledge keeps the Walking pose until the forgiveness timer
                        // runs out. Only then does the goat fall and lose a jump charge, so a
                        // grounded goat with 2 charges keeps 1 for the air.
                        if (--_fallJumpForgivenessTimer <= 0)
                        {
                            Pose = CreaturePoses.Falling;
                            _jumpsLeftCounter--;
                        }
                    }
                    break;
                default:
                    // In the other poses, a nudge by the physics shows the edge idle sprite for a
                    // while.
                    if (DynamicBody.WasNudgedThisFrame)
                    {
                        _idleEdgeSpriteTimer = IdleEdgeSpriteTime;
                    }
                    break;
            }
            base.ValidateIntention();

            SetIdleSprite();
        }

        /// <summary>
        /// Refreshes the edge idle timer whenever only one side of the feet is supported.
        /// UpdateGraphics then shows the edge sprite until the timer runs out.
        /// </summary>
        private void SetIdleSprite()
        {
            var feetSupportedStatus = DynamicBody.CollisionProvider.GetFeetSupportedStatus(DynamicBody);

            if (feetSupportedStatus == FeetSupportedStatuses.RightSupported || 
                feetSupportedStatus == FeetSupportedStatuses.LeftSupported)
            {
                _idleEdgeSpriteTimer = IdleEdgeSpriteTime;
            }
        }

        /// <summary>
        /// Counts the edge timer down and swaps the Idle slot of the animation table. Clamping at 0
        /// stops the timer from drifting further negative on later calls.
        /// </summary>
        public override void UpdateGraphics()
        {
            if (--_idleEdgeSpriteTimer < 0)
            {
                _idleEdgeSpriteTimer = 0;
                AnimationTable[CreaturePoses.Idle] = _supportedIdleSprite;
            }
            else
            {
                AnimationTable[CreaturePoses.Idle] = _edgeIdleSprite;
            }

            // The layer is set on whichever sprite the current pose uses, on every call, because a
            // pose change can switch sprites.
            Sprite.Layer = SpriteLayers.Player;
            base.UpdateGraphics();
        }

        /// <summary>
        /// Summary of pose, support and remaining jump and dash charges.
        /// </summary>
        public override string ToString()
        {
            return "Goat: " + Pose + ", Supported:" + DynamicBody.IsSupported + ", Jumps:" + _jumpsLeftCounter + ", Dashes:" + _dashesLeftCounter;
        }

        #region Member Variables
        public readonly ScarabLink ScarabLink;

        private Sprite _supportedIdleSprite;
        private Sprite _edgeIdleSprite;

        /// <summary>
        /// Speed stored at a ceiling bump while jumping; it is negative when moving up, and
        /// AfterClip raises it by 32 on each upward clip.
        /// </summary>
        private int _headBumpVelocity;
        /// <summary>
        /// Jump charges: refilled to 2 when supported outside Jumping, and reduced by 1 when the
        /// goat walks off a ledge.
        /// </summary>
        protected int _jumpsLeftCounter;

        /// <summary>
        /// Frames the Walking pose may last while unsupported before the goat falls.
        /// </summary>
        private int _fallJumpForgivenessTimer;

        private bool _jumpButtonReleased;

        /// <summary>
        /// Dash charges: Dash needs more than 0 and uses one; refilled to 1 when supported.
        /// </summary>
        protected int _dashesLeftCounter;
        /// <summary>
        /// Frames left in the current dash, counted down from 15.
        /// </summary>
        private int _dashPoseTimer;
        /// <summary>
        /// Set when a dash press fails late in a dash; HandleInput keeps retrying while it is set.
        /// </summary>
        private bool _dashBuffered;

        /// <summary>
        /// Frames left showing the edge idle sprite; it never goes below 0.
        /// </summary>
        private int _idleEdgeSpriteTimer;
        #endregion Member Variables


        #region IControllable Members

        /// <summary>
        /// Explicit IControllable property that reads and writes the inherited MyController.
        /// </summary>
        EntityController IControllable.MyController 
        {
            get { return this.MyController; }
            set { this.MyController = value; } 
        }
        #endregion
    }
}
