/*
 * Runs a powered trap door through four stages (Lifted, Falling, Fallen, Lifting), advancing one
 * step per SetIntention call, and UpdateGraphics shows the sprite and decal for the current stage.
 * The stage it aims for comes from the relay's power combined with the switch mode. A creature
 * touching the door, or a kinematic body reported in its place, keeps it from finishing a lift.
 * While Lifted the body clips normally; while Fallen, kinematic clipping is off and dynamics are
 * not clipped.
 */
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
    /// <summary>
    /// Trap door that lifts or falls depending on the Relay's power and its switch mode.
    /// The direction determines the axis of rotation.
    /// </summary>
    class TrapDoor : PoweredActor
    {
        public TrapDoor(
            int groupID,
            SwitchModes switchMode,
            Directions direction,
            PoweredActorStyles style)
            : base(BodyTypes.Static, groupID, style)
        {
            Direction = direction;
            SwitchMode = switchMode;
            _liftedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 10));
            {
                _liftedSprite.Layer = SpriteLayers.SolidActors;
                _liftedSprite.Rotation = Direction.Opposite();
            }
            _fallenSprite = GraphicsProvider.CreateSprite(new TileIndex(2, 10));
            {
                _fallenSprite.Layer = SpriteLayers.AbyssDecals;
                _fallenSprite.Rotation = Direction.Opposite();
            }
            _liftedDecal = GraphicsProvider.CreateSprite(new TileIndex(1, 10));
            {
                _liftedDecal.Layer = SpriteLayers.AbyssDecals;
                _liftedDecal.Rotation = Direction.Opposite();
            }
            _fallenDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 10));
            {
                _fallenDecal.Layer = SpriteLayers.AbyssDecals;
                _fallenDecal.Rotation = Direction.Opposite();
            }
            _midwaySprite = GraphicsProvider.CreateSprite(new TileIndex(2, 11));
            {
                _midwaySprite.Layer = SpriteLayers.AbyssDecals;
                _midwaySprite.Rotation = Direction.Opposite();
            }
            _midwayDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 11));
            {
                _midwayDecal.Layer = SpriteLayers.AbyssDecals;
                _midwayDecal.Rotation = Direction.Opposite();
            }
            // The starting stage matches what WantsToBeLifted gives with no power: mode On starts
            // Lifted, any other mode starts Fallen, so an unpowered door needs no transition.
            if (SwitchMode == SwitchModes.On)
            {
                _stage = TrapDoorStages.Lifted;
                Sprite = _liftedSprite;
                SetDecal(_liftedDecal);
            }
            else
            {
                _stage = TrapDoorStages.Fallen;
                Sprite = _fallenSprite;
                SetDecal(_fallenDecal);
            }
            SetHalfObstruction(Direction, true);
        }

        /// <summary>
        /// Each creature contact resets the clearance timer to 2. SetIntention counts it down, so
        /// CanLift stays false until contact has stopped long enough for it to reach zero.
        /// </summary>
        protected override void OnIntersection(Actor collidedActor)
        {
            if (collidedActor is Creature)
            {
                _intersectionTimer = 2;
            }
            base.OnIntersection(collidedActor);
        }

        /// <summary>
        /// XOR of power and mode. In mode On with no power, false ^ true = true, so the door stays
        /// lifted; powering the relay gives true ^ true = false, so it falls. In any other mode it
        /// is lifted exactly while powered.
        /// </summary>
        private bool WantsToBeLifted
        {
            get { return Relay.HasPower ^ (SwitchMode == SwitchModes.On); }
        }

        /// <summary>
        /// Refuses to lift while the clearance timer runs, or while the collision provider returns
        /// a kinematic body for this door queried with Directions.None.
        /// </summary>
        private bool CanLift
        {
            get
            {
                if (_intersectionTimer > 0)
                    return false;
                KinematicBody blockingBody =
                    Body.CollisionProvider.GetAdjacentKinematic(KinematicBody, Directions.None);
                return blockingBody == null;
            }
        }

        private bool CanFall
        {
            get
            {
                return true;
            }
        }

        // Countdown timer in frames awaiting Creature clearance.
        private int _intersectionTimer;

        private TrapDoorStages _stage;

        // Animation countdown in frames.
        private int _transitionTimer;

        private readonly int TransitionDelay = 3;

        public override void SetIntention()
        {
            // Decrements once per frame and clamps at zero, so a fresh contact always restarts the
            // wait from 2.
            if (--_intersectionTimer < 0)
                _intersectionTimer = 0;

            switch (_stage)
            {
                case TrapDoorStages.Lifted:
                    KinematicBody.DoNotClipDynamics = false;
                    KinematicBody.KinematicClippingMode = ClippingModes.NativeConstraints;
                    if (!WantsToBeLifted && CanFall)
                    {
                        BeginFall();
                    }
                    break;
                // BeginFall sets the timer to 3, and it counts 2, 1, 0, -1, so the fall completes
                // on the fourth call. Lifted's clipping stays in force until then.
                case TrapDoorStages.Falling:
                    if (--_transitionTimer < 0)
                    {
                        _stage = TrapDoorStages.Fallen;
                    }
                    break;
                // A lift starts as soon as it is wanted, with no clearance check here; CanLift is
                // tested only at the end of Lifting.
                case TrapDoorStages.Fallen:
                    KinematicBody.KinematicClippingMode = ClippingModes.Off;
                    KinematicBody.DoNotClipDynamics = true;
                    if (WantsToBeLifted)
                    {
                        BeginLift();
                    }
                    break;
                case TrapDoorStages.Lifting:
                    // The decrement runs before CanLift, so the timer keeps sinking below zero
                    // while the lift is blocked. The door stays Lifting, with Fallen's clipping
                    // still set, until the space is clear.
                    if (--_transitionTimer < 0 && CanLift)
                    {
                        // If the power flipped back during the lift, the door goes straight into a
                        // fall instead of settling as Lifted.
                        if (!WantsToBeLifted && CanFall)
                        {
                            BeginFall();
                        }
                        else
                        {
                            _transitionTimer = 0;
                            _stage = TrapDoorStages.Lifted;
                        }
                    }
                    break;
            }

            base.SetIntention();
        }

        private void BeginLift()
        {
            _stage = TrapDoorStages.Lifting;
            _transitionTimer = TransitionDelay;
            // WorldService is assigned when a room wires the actor in, so a door not yet in a room
            // changes stage silently.
            if (WorldService != null)
                SoundEffects.PlankUp.Play();
        }

        private void BeginFall()
        {
            _stage = TrapDoorStages.Falling;
            _transitionTimer = TransitionDelay;
            if (WorldService != null)
                SoundEffects.PlankDown.Play();
        }

        public override void UpdateGraphics()
        {
            switch (_stage)
            {
                case TrapDoorStages.Lifted:
                    Sprite = _liftedSprite;
                    SetDecal(_liftedDecal);
                    break;
                case TrapDoorStages.Falling:
				case TrapDoorStages.Lifting:
                    Sprite = _midwaySprite;
                    SetDecal(_midwayDecal);
                    break;
                case TrapDoorStages.Fallen:
                    Sprite = _fallenSprite;
                    SetDecal(_fallenDecal);
                    break;
            }
            base.UpdateGraphics();
        }

        private enum TrapDoorStages
        {
            Lifted,
            Falling,
            Fallen,
            Lifting
        }

        private readonly Sprite _liftedSprite;
        private readonly Sprite _fallenSprite;
        private readonly Sprite _liftedDecal;
        private readonly Sprite _fallenDecal;
        private readonly Sprite _midwaySprite;
        private readonly Sprite _midwayDecal;
        private readonly SwitchModes SwitchMode;
        private readonly Directions Direction;
    }
}
