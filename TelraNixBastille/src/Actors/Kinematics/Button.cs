using TelraNix.Engine;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Kinematics {
    /// <summary>
    /// Kinematic element that can be pressed by player, bumped by objects, or other cause for action.
    /// Pressing a button and not holding it down may transmit a toggle impulse
    /// to a relay, which can be wired to a destructable wall or temporary state
    /// change in the level :)
    /// </summary>
    abstract class Button : PoweredActor, IActivateable {
        // Optional booleans to further specify source(s) of this button's actions.
        protected bool OnlyDetectKinematics;
        protected bool OnlyDetectPlayer;

        /// <summary>
        /// detectBump picks the trigger: bump events, or overlap events with clipping turned off so
        /// bodies pass through the button.
        /// </summary>
        public Button(int groupID, SwitchModes switchMode, bool detectBump, PoweredActorStyles style)
            : base(BodyTypes.StaticBody, groupID, style) {
            Body.IgnoreIntersections = false;
            SwitchMode = switchMode;
            
            if(detectBump) {
                Body.Name = "BumpButton";
                KinematicBody.Bumped += new CollisionEventHandler(KinematicBody_Bumped);
            } else {
                Body.Name = "IntersectButton";
                KinematicBody.KinematicClippingMode = ClippingModes.None;
                Body.DoNotClipDynamics = true;
                Body.IntersectionDetected += new CollisionEventHandler(Body_CollisionDetected);
            }
            // Starting in Releasing means the first PowerOffDelay ticks run a release countdown
            // and call OnReleased before any press can register.
            _state = ButtonStates.Releasing;
        }

        /// <summary>
        /// Registers a bump against the button.
        /// </summary>
        void KinematicBody_Bumped(Body movingBody, Body collidedBody, Directions direction) {
            // In bump mode this flag ignores every bump, including the player's.
            if(OnlyDetectPlayer) {
                return;
            }
            // Zero-mass bodies never press a button.
            if(collidedBody.HasZeroMass) {
                return;
            }
            if(!(collidedBody is KinematicBody) && OnlyDetectKinematics) {
                return;
            }
            // Contact must recur at least every second SetIntention tick, or the timer drains to 0
            // and the press is lost.
            _collisionDetectionTimer = 2;
            _impulseBumpDirection = direction;
        }

        /// <summary>
        /// Registers a body overlapping the button.
        /// </summary>
        void Body_CollisionDetected(Body movingBody, Body collidedBody, Directions direction) {
            // In overlap mode the player is recognised by the body's Tag, not its body type.
            if(!(collidedBody.Tag is Dynamics.Player) && OnlyDetectPlayer) {
                return;
            }
            if(collidedBody.HasZeroMass) {
                return;
            }
            if(!(collidedBody is KinematicBody) && OnlyDetectKinematics) {
                return;
            }
            _collisionDetectionTimer = 2;
        }

        /// <summary>
        /// Indicates whether the button is currently being touched.
        /// </summary>
        protected bool CurrentlyColliding {
            // A latched single-use button counts as touched whatever the timer says.
            get { return _collisionDetectionTimer > 0 || _permanentlyPressed; }
        }

        /// <summary>
        /// True if the relay has a powered state aligned with the switch mode of the button.
        /// </summary>
        protected bool AlreadyActivated {
            // XOR gives: SwitchMode On is activated while the relay is powered, Off while it is
            // unpowered.
            get { return Relay.HasPower ^ (SwitchMode == SwitchModes.Off); }
        }

        /// <summary>
        /// Simulates bumping the button for a short time span.
        /// </summary>
        public void Activate() {
            // 100 is the cap SetIntention enforces, so a simulated press lasts about 100 ticks
            // with no contact.
            _collisionDetectionTimer = 100;
        }

        /// <summary>
        /// Fires once the button has been held down long enough to count as pressed.
        /// </summary>
        public event System.EventHandler Activated;

        /// <summary>
        /// Called after a button is pressed long enough to count as pressed.
        /// </summary>
        protected virtual void OnPressed() {
            if(Activated != null) {
                Activated(this, null);
            }
        }

        /// <summary>
        /// Called after the button has been released.
        /// </summary>
        protected virtual void OnReleased() {
        }

        /// <summary>
        /// Sets the sprite for the current state.
        /// </summary>
        protected virtual void SetSprite() {
        }

        /// <summary>
        /// Increase or decrease TTL for body collision with the button.
        /// </summary>
        public override void SetIntention() {
            // Decrement, then clamp to 0..100; a contact raises the timer again after this runs.
            _collisionDetectionTimer--;
            if(_collisionDetectionTimer < 0) {
                _collisionDetectionTimer = 0;
            }
            else if(_collisionDetectionTimer > 100) {
                _collisionDetectionTimer = 100;
            }
        }

        /// <summary>
        /// Change state if necessary.
        /// </summary>
        public override void ValidateIntention() {
            // Once a single-use button's relay matches its mode, it latches pressed;
            // base.ValidateIntention is skipped on this path.
            if(_singleUse && AlreadyActivated) {
                _permanentlyPressed = true;
                return;
            }
            else {
                switch(_state) {
                    case ButtonStates.Released:
                        if(CurrentlyColliding) {
                            // Count down so that a hair-trigger touch does not press the button.
                            _state = ButtonStates.Pressing;
                            // Delays count ValidateIntention calls: with PowerOnDelay 1 the button
                            // is Pressed on the next call, with 3 on the third.
                            _pressingTimer = PowerOnDelay;
                        }
                        break;
                    case ButtonStates.Pressing:
                        // Contact is not rechecked here, so a press that has started always
                        // completes.
                        if(--_pressingTimer <= 0) {
                            // We've been pushed down long enough; press to the ground.
                            _state = ButtonStates.Pressed;
                            OnPressed();
                        }
                        break;
                    case ButtonStates.Pressed:
                        if(!CurrentlyColliding) {
                            // We've been let go; lift off the ground.
                            _state = ButtonStates.Releasing;
                            // A new contact during Releasing is not seen until the countdown
                            // reaches Released.
                            _releasingTimer = PowerOffDelay;
                        }
                        break;
                    case ButtonStates.Releasing:
                        if(--_releasingTimer <= 0) {
                            // We've been let go long enough; fully released.
                            _state = ButtonStates.Released;
                            OnReleased();
                        }
                        break;
                }
            }

            base.ValidateIntention();
        }

        /// <summary>
        /// Apply state changes to sprite state.
        /// </summary>
        public override void UpdateGraphics() {
            // Only overlap buttons set DoNotClipDynamics, so an invisible bump button keeps its
            // last sprite but never calls SetSprite.
            if(this.Style == PoweredActorStyles.Invisible) {

                if(this.Body.DoNotClipDynamics) {
                    this.Sprite.Invisible = true;
                }

            }
            else {
                SetSprite();
            }
            base.UpdateGraphics();
        }

        public override string ToString() {
            return base.ToString() + ", state: " + _state;
        }

        protected int PowerOnDelay = 1;
        protected int PowerOffDelay = 1;

        public SwitchModes SwitchMode { get; private set; }
        protected Sprite UnpressedSprite, PressedSprite, PressedDecal, UnpressedDecal;
        protected bool _singleUse, _permanentlyPressed, _staysPressedWithoutCollision;
        private ButtonStates _state;
        private int _pressingTimer, _releasingTimer, _collisionDetectionTimer;
        protected Directions _impulseBumpDirection;
    }


    /// <summary>
    /// PressurePlates are buttons actuated by dynamic actors.
    /// </summary>
    abstract class PressurePlate : Button {
        /// <summary>
        /// Plates always pass detectBump false, so they react to overlap only.
        /// </summary>
        protected PressurePlate(int groupID, SwitchModes switchMode, Directions moveDirection, PoweredActorStyles style)
            : base(groupID, switchMode, false, style) {
                this.MoveDirection = moveDirection;
        }

        /// <summary>
        /// Reads MoveDirection, so call it after construction has set it.
        /// </summary>
        protected void InitializeCollisionArea() {
            // Configure the kinematic collision body.
            if(MoveDirection.GetAxis() == MovementAxis.Horizontal) {
                // Horizontal gives a wide, flat box (half 1280 by 512 subpixels); the other axis
                // gets the same box stood upright.
                this.Body.HalfHeightSubpixel = 512;
                this.Body.HalfWidthSubpixel = 1280;
            }
            else {
                this.Body.HalfHeightSubpixel = 1280;
                this.Body.HalfWidthSubpixel = 512;
            }

            // Map placement and kinematic offsets are mirror images (6 px) for each direction; any
            // other direction leaves them unchanged.
            switch(MoveDirection) {
                case Directions.North:
                    this.TileOffset = new Point(8, 2);
                    this.OffsetWithinCellForMapPlacement = new Point(0, -6);
                    this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, 6);
                    break;
                case Directions.South:
                    this.TileOffset = new Point(8, 14);
                    this.OffsetWithinCellForMapPlacement = new Point(0, 6);
                    this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, -6);
                    break;
                case Directions.West:
                    this.TileOffset = new Point(2, 8);
                    this.OffsetWithinCellForMapPlacement = new Point(-6, 0);
                    this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(6, 0);
                    break;
                case Directions.East:
                    this.TileOffset = new Point(14, 8);
                    this.OffsetWithinCellForMapPlacement = new Point(6, 0);
                    this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(-6, 0);
                    break;
            }
        }

        /// <summary>
        /// Press the plate.
        /// </summary>
        protected override void OnPressed() {
            // Any mode other than On unpowers the relay; either way AlreadyActivated becomes true.
            if(SwitchMode == SwitchModes.On) {
                Relay.SetStateLocally(ConnectionStates.Powered);
            }
            else {
                Relay.SetStateLocally(ConnectionStates.Unpowered);
            }
            base.OnPressed();
        }

        /// <summary>
        /// Set the icon on the plate to represent pressed down.
        /// </summary>
        protected override void SetSprite() {
            // The sprite follows AlreadyActivated (relay matches mode), while the decal follows
            // raw relay power; the two can disagree.
            if(AlreadyActivated) {
                this.Sprite = (CurrentlyColliding) ? PressedSprite : UnpressedSprite;
            }
            else {
                this.Sprite = (CurrentlyColliding) ? PressedInactiveSprite : UnpressedInactiveSprite;
            }

            if(Relay.HasPower) {
                this.SetDecal((CurrentlyColliding) ? PressedDecal : UnpressedDecal);
            }
            else {
                this.SetDecal((CurrentlyColliding) ? PressedUnpoweredDecal : UnpressedUnpoweredDecal);
            }
        }

        protected Sprite UnpressedInactiveSprite, PressedInactiveSprite;
        protected Sprite UnpressedUnpoweredDecal, PressedUnpoweredDecal;
        /// <summary>
        /// The South default is replaced by the constructor argument.
        /// </summary>
        protected readonly Directions MoveDirection = Directions.South;
    }
}
