/*
 * Runs the player creature: the constructor sets up sprites, body and a ScarabLink, and the
 * DynamicBody BeforeClip and AfterClip handlers react to wall contacts with a landing sound,
 * head-bump velocity decay and dash bashing. UseSkill sends the X button to teleporting, which
 * only works after ObtainItem has enabled CanTeleport, and sends the B button to summoning or
 * recalling a scarab through ScarabLink. While the pose is Teleport, ValidateIntention spawns a
 * WarpBurst each frame and calls EndTeleport once ScarabLink reports the teleport inactive;
 * EndTeleport restores the physics flags that BeginTeleport turned off and warps to the link's
 * target point. Three per-frame counters (head-bump velocity, invulnerability and the edge-idle
 * sprite timer) are shared across the update methods.
 */
using System;
using Microsoft.Xna.Framework;
using TelraNix.Engine;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille.Actors.Dynamics
{
    /// <summary>
    /// Possesses the ability to command a mouse scarab.
    /// </summary>
    internal class Player : Creature, IItemObtainer
    {
        #region teleport item attributes

        public bool CanTeleport { get; set; }
        public bool SpawnsTeleportBuster { get; private set; }

        public event EventHandler MagicHatObtained;

        /// <summary>
        /// Casts the id to ThingTypes and ignores anything but TeleportationItem. MagicHatObtained
        /// is raised, with null event args, before CanTeleport is set, so handlers still see the
        /// previous CanTeleport value.
        /// </summary>
        public void ObtainItem(int itemID)
        {
            var itemType = (ThingTypes)itemID;
            if (itemType != ThingTypes.TeleportationItem)
            {
                return;
            }
            LocalExtensions.Play(SoundEffects.MagicHat);
            if (MagicHatObtained != null)
            {
                MagicHatObtained(this, null);
            }
            CanTeleport = true;
        }

        #endregion

        /// <summary>
        /// Built in the constructor with this player as owner; summoning, recall and teleport
        /// targeting all go through it.
        /// </summary>
        public readonly ScarabLink ScarabLink;

        public Player()
            : base()
        {
            // The player is kept when it leaves a room instead of being destroyed.
            this.DestroyedOnLeavingRoom = false;
            this.SquishTolerancePixels = 8;
            StarColor = Color.Purple;

            Name = "Player";

            Body.Name = "Player";
            Faction = CreatureFactions.Ally;
            _supportedIdleSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 0));
            _edgeIdleSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 0));
            AnimationTable[CreaturePoses.Walk] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 1, 2, 10));
            // Idle starts on the supported sprite; UpdateGraphics later swaps this entry between
            // the supported and edge idle sprites.
            AnimationTable[CreaturePoses.Idle] = _supportedIdleSprite;
            AnimationTable[CreaturePoses.Stop] = GraphicsProvider.CreateCreatureSprite(new TileIndex(3, 2));
            AnimationTable[CreaturePoses.Jump] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 2));
            AnimationTable[CreaturePoses.Dash] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));
            AnimationTable[CreaturePoses.Teleport] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));
            // Fall gets the same sprite instance as Stop, not a copy, so both poses share one
            // animation state.
            AnimationTable[CreaturePoses.Fall] = AnimationTable[CreaturePoses.Stop];
            AnimationTable[CreaturePoses.Appear] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 2));
            DynamicBody.AfterClip += DynamicBody_AfterClip;
            DynamicBody.BeforeClip += DynamicBody_BeforeClip;
            this.Sprite = AnimationTable[CreaturePoses.Walk];
            Life = 1;
            Body.SetDimensions(5, 6);

            this.ScarabLink = new ScarabLink(this);
        }

        /// <summary>
        /// A downward bump plays the landing sound only above 512, so 600 plays it and 512 does
        /// not. In the Jump pose an upward bump records the current VelocityY for AfterClip, and a
        /// downward bump clears it.
        /// </summary>
        private void DynamicBody_BeforeClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
        {
            if (bumpDirection == Directions.Down && DynamicBody.VelocityY > 512)
            {
                LocalExtensions.Play(SoundEffects.Land);
            }
            if (this.Pose == CreaturePoses.Jump)
            {
                if (bumpDirection == Directions.Up)
                {
                    _headBumpVelocity = DynamicBody.VelocityY;
                }
                else if (bumpDirection == Directions.Down)
                {
                    _headBumpVelocity = 0;
                }
            }
            // Only a dash into a wall in the facing direction, whose Tag is a KinematicActor,
            // bashes that actor, applies horizontal friction of 0.5 and raises Rumble.
            if (this.Pose == CreaturePoses.Dash && bumpDirection == this.Facing)
            {
                var wallActor = wall.Tag as KinematicActor;
                if (wallActor != null)
                {
                    wallActor.Bash(this, this.Facing);
                    DynamicBody.ApplyFriction(MovementAxis.Horizontal, (float)0.5);
                    if (Rumble != null)
                    {
                        Rumble(this, null);
                    }
                }
            }
        }

        public event EventHandler Rumble;

        /// <summary>
        /// Does nothing when ScarabLink is null.
        /// </summary>
        public void ClearScarabsQueue()
        {
            if (this.ScarabLink != null)
            {
                this.ScarabLink.ClearScarabs();
            }
        }

        /// <summary>
        /// Each upward clip with a negative recorded velocity adds 32 to it and sets the minimum
        /// upward velocity to its negation. For example, -200 becomes -168 and the minimum is 168,
        /// so repeated head bumps weaken until the value is no longer negative.
        /// </summary>
        private void DynamicBody_AfterClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
        {
            if (_headBumpVelocity < 0 && bumpDirection == Directions.Up)
            {
                _headBumpVelocity += 32;
                DynamicBody.SetMinimumVelocity(Directions.Up, -_headBumpVelocity);
            }
        }

        /// <summary>
        /// X takes priority and returns even when teleporting is not allowed. With B, an existing
        /// scarab is recalled and the D-pad is ignored. Otherwise DPadDown wins over DPadUp when
        /// choosing the spawn type, and a single scarab of ScarabZoomerType is summoned.
        /// </summary>
        public override void UseSkill(Buttons buttons)
        {
            if (Extensions.ContainsButton(buttons, Buttons.X))
            {
                TryTeleport();
                return;
            }
            if (Extensions.ContainsButton(buttons, Buttons.B))
            {
                var spawnType = ScarabSpawnTypes.Default;
                if (this.ScarabLink.HasScarab)
                {
                    this.ScarabLink.RecallScarab();
                    return;
                }
                if (Extensions.ContainsButton(buttons, Buttons.DPadDown))
                {
                    spawnType = ScarabSpawnTypes.Down;
                }
                else if (Extensions.ContainsButton(buttons, Buttons.DPadUp))
                {
                    spawnType = ScarabSpawnTypes.Up;
                }
                this.ScarabLink.TrySummonMouse(this, 1, ScarabZoomerType, spawnType);
            }
        }

        public ZoomerTypes ScarabZoomerType
        {
            // Always Blue.
            get { return ZoomerTypes.Blue; }
        }

        private void TryTeleport()
        {
            // Without the teleportation item the request is dropped silently.
            if (!CanTeleport)
            {
                return;
            }
            this.ScarabLink.TryTeleportToPet();
        }

        /// <summary>
        /// Starts the teleporting pose.
        /// </summary>
        public void BeginTeleport()
        {
            // Detaches from any support and turns off gravity, mass, dynamic clipping and
            // intersections, so nothing pushes or blocks the player during the warp. EndTeleport
            // turns each of these back on.
            this.DynamicBody.SupportingBody = null;
            this.Body.AffectedByGravity = false;
            this.DynamicBody.HasZeroMass = true;
            this.DynamicBody.DoNotClipDynamics = true;
            this.DynamicBody.IgnoreIntersections = true;
            this.Pose = CreaturePoses.Teleport;
            LocalExtensions.Play(SoundEffects.Warp);
        }

        /// <summary>
        /// Ends the teleporting pose.
        /// </summary>
        private void EndTeleport()
        {
            // The player is stunned for 5 and left in the Stop pose. The physics flags are
            // restored before WarpTo moves the body to ScarabLink.TeleportTargetPoint.
            // OrientationCollisionMode is switched on here but is not touched by BeginTeleport.
            Stun(5);
            this.Pose = CreaturePoses.Stop;
            this.Body.AffectedByGravity = true;
            this.DynamicBody.DoNotClipDynamics = false;
            this.DynamicBody.IgnoreIntersections = false;
            this.DynamicBody.HasZeroMass = false;
            this.Body.ApplyFriction(MovementAxis.Horizontal, 0.02f);
            this.Body.ApplyFriction(MovementAxis.Vertical, 0.02f);
            this.DynamicBody.OrientationCollisionMode = true;
            this.Body.WarpTo(this.ScarabLink.TeleportTargetPoint.X, this.ScarabLink.TeleportTargetPoint.Y);
        }

        private void SpawnTeleportBuster(Point position)
        {
            // Called once per Teleport frame, so a burst is left at each position the player
            // passes through.
            var buster = new WarpBurst(this);
            buster.WarpToScreenPosition(position.X, position.Y);
            WorldService.AddActor(buster);
        }

        protected override void OnJump()
        {
            Sounds.Play(SoundEffects.Jump);
        }

        protected override void OnDash()
        {
            Sounds.Play(SoundEffects.Dash);
        }

        private int _headBumpVelocity;

        /// <summary>
        /// Landing outside a dash refills the dash counter to 1. The invulnerability timer counts
        /// down by one per frame and is clamped at 0.
        /// </summary>
        public override void SetIntention()
        {
            if (DynamicBody.IsSupportedThisFrame && this.Pose != CreaturePoses.Dash)
            {
                _dashesLeftCounter = 1;
            }
            if (--_invulnerabilityTimer < 0)
            {
                _invulnerabilityTimer = 0;
            }
            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            // A Fall pose with less than 30 invulnerability frames left is turned into Idle.
            if (this.Pose == CreaturePoses.Fall && _invulnerabilityTimer < 30)
            {
                this.Pose = CreaturePoses.Idle;
            }
            // The Teleport branch skips base.ValidateIntention, so normal movement logic does not
            // run during a warp.
            if (this.Pose == CreaturePoses.Teleport)
            {
                if (ScarabLink.TeleportFinalFrame)
                {
                    // On the final teleport frame, dynamic clipping is switched back on through
                    // Body, one step ahead of EndTeleport.
                    this.Body.DoNotClipDynamics = false;
                }
                // The burst is spawned before the activity check, so the last teleport frame also
                // leaves one.
                SpawnTeleportBuster(this.Body.PositionPixel);
                if (!ScarabLink.TeleportActive)
                {
                    EndTeleport();
                }
            }
            else
            {
                if (this.DynamicBody.WasNudgedThisFrame)
                {
                    // Being nudged also shows the edge idle sprite for IdleEdgeSpriteTime frames.
                    _idleEdgeSpriteTimer = IdleEdgeSpriteTime;
                }
                base.ValidateIntention();
            }
            // Runs in both branches, so the edge check also happens while teleporting.
            SetIdleSprite();
        }

        private void SetIdleSprite()
        {
            // When the feet rest on a left or right edge, the edge-sprite timer is refreshed to 4.
            var status = Body.CollisionProvider.GetFeetSupportedStatus(DynamicBody);
            if (status == FeetSupportedStatuses.RightEdge || status == FeetSupportedStatuses.LeftEdge)
            {
                _idleEdgeSpriteTimer = IdleEdgeSpriteTime;
            }
        }

        protected override void OnSupported()
        {
            // Touching ground clears the head-bump decay. Jumps refill to 2 unless the pose is
            // still Jump.
            _headBumpVelocity = 0;
            if (this.Pose != CreaturePoses.Jump)
            {
                _jumpsLeftCounter = 2;
            }
            base.OnSupported();
        }

        int _invulnerabilityTimer;
        Sprite _supportedIdleSprite;
        Sprite _edgeIdleSprite;

        private int _idleEdgeSpriteTimer;
        private readonly int IdleEdgeSpriteTime = 4;

        public override void UpdateGraphics()
        {
            // The timer drops by one per frame. After a refresh to 4 it reads 3, 2, 1 and 0 with
            // the edge sprite, then hits -1 and snaps back to the supported sprite at 0.
            if (--_idleEdgeSpriteTimer < 0)
            {
                _idleEdgeSpriteTimer = 0;
                AnimationTable[CreaturePoses.Idle] = _supportedIdleSprite;
            }
            else
            {
                AnimationTable[CreaturePoses.Idle] = _edgeIdleSprite;
            }
            // Flickers while invulnerable: the sprite is hidden when timer mod 8 is 4 to 7, so 12
            // hides it and 10 shows it. At 0 the sprite is always visible.
            Sprite.Invisible = _invulnerabilityTimer % 8 > 3;
            this.Sprite.Layer = SpriteLayers.Player;
            base.UpdateGraphics();
        }
    }
}
