/*
 * A plank gadget that cycles through Lifted, Falling, Fallen and Lifting from its relay power and
 * switch mode. Each change passes through a midway stage lasting TransitionDelay SetIntention
 * calls, with a sound. A lift cannot finish while a creature touches the plank or a kinematic body
 * blocks its area. The plank clips bodies while Lifted and not while Fallen, and UpdateGraphics
 * picks the sprite and decal for each stage.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
	class TrapDoor : Gadget
	{
		readonly Sprite LiftedSprite;
		readonly Sprite FallenSprite;
		readonly Sprite MidwaySprite;
		readonly Sprite MidwayDecal;
		readonly Sprite LiftedDecal;
		readonly Sprite FallenDecal;

		readonly SwitchModes SwitchMode;
		readonly Directions Direction;

		int _intersectionTimer;

		TrapDoorStages _stage;
		int _transitionTimer;
		readonly int TransitionDelay;

		/// <summary>
		/// A plank that is lifted or fallen depending on power and switch mode; the direction
		/// is the axis it turns on.
		/// </summary>
		public TrapDoor(int groupID, SwitchModes switchMode, Directions direction, GadgetStyles style)
			: base(true, false, ClippingModes.ClipsAllBodyTypes, groupID, style)
		{
			Body.Name = "TrapDoor";
			// Direction is set before the parts are built because CreatePart reads it for each
			// sprite's rotation.
			Direction = direction;
			SwitchMode = switchMode;
			TransitionDelay = 3;
			LiftedSprite = CreatePart(new TileIndex(0, 10), SpriteLayers.EnvironmentMovingThings);
			FallenSprite = CreatePart(new TileIndex(2, 10), SpriteLayers.EnvironmentBackgroundDecals);
			LiftedDecal = CreatePart(new TileIndex(1, 10), SpriteLayers.EnvironmentBackgroundDecals);
			FallenDecal = CreatePart(new TileIndex(3, 10), SpriteLayers.EnvironmentBackgroundDecals);
			MidwaySprite = CreatePart(new TileIndex(2, 11), SpriteLayers.EnvironmentBackgroundDecals);
			MidwayDecal = CreatePart(new TileIndex(3, 11), SpriteLayers.EnvironmentBackgroundDecals);
			// The first stage comes from switch mode alone, not from power.
			_stage = SwitchMode == SwitchModes.On ? TrapDoorStages.Lifted : TrapDoorStages.Fallen;
			Sprite = _stage == TrapDoorStages.Lifted ? LiftedSprite : FallenSprite;
		}

		Sprite CreatePart(TileIndex tile, SpriteLayers layer)
		{
			var sprite = GraphicsProvider.CreateSprite(tile);
			sprite.Layer = layer;
			sprite.Rotation = Direction.Opposite();
			return sprite;
		}

		enum TrapDoorStages
		{
			Lifted,
			Falling,
			Fallen,
			Lifting
		}

		protected override void OnIntersection(Actor collidedActor)
		{
			if (collidedActor is Creature)
			{
				// Each creature contact holds the plank from lifting until SetIntention has run
				// twice without a new contact.
				_intersectionTimer = 2;
			}
			base.OnIntersection(collidedActor);
		}

		/// <summary>
		/// In On mode it wants lifting while the relay has no power; in Off mode it wants lifting
		/// while the relay has power.
		/// </summary>
		bool WantsToBeLifted
		{
			get
			{
				// Need to know if connected actors are powered, and this gadget's SwitchMode to 
				// find out if we're currently powered.
				return Relay.HasPower ^ (SwitchMode == SwitchModes.On);
			}
		}

		bool CanLift
		{
			get
			{
				if (_intersectionTimer > 0)
					return false;
				return !IsKinematicBlockingMyArea();
			}
		}

		public override void SetIntention()
		{
			_intersectionTimer--;
			if (_intersectionTimer < 0)
				_intersectionTimer = 0;

			switch (_stage)
			{
				case TrapDoorStages.Lifted:
					// The clipper is resumed only here and suspended only in Fallen, so Falling
					// still clips and Lifting does not.
					KinematicBody.Clipper.Resume();
					if (!WantsToBeLifted)
					{
						BeginFall();
					}
					break;
				case TrapDoorStages.Falling:
					_transitionTimer--;
					// With TransitionDelay 3, the fourth call after BeginFall reaches Fallen.
					if (_transitionTimer < 0)
					{
						_stage = TrapDoorStages.Fallen;
					}
					break;
				case TrapDoorStages.Fallen:
					KinematicBody.Clipper.Suspend();
					if (WantsToBeLifted)
					{
						_stage = TrapDoorStages.Lifting;
						_transitionTimer = TransitionDelay;

						if (WorldService != null)
							SoundEffects.PlankUp.Play();
					}
					break;
				case TrapDoorStages.Lifting:
					_transitionTimer--;
					// Once the delay has run out, the plank waits here until CanLift. If power has
					// flipped by then, it falls instead of lifting.
					if (_transitionTimer < 0 && CanLift)
					{
						if (!WantsToBeLifted)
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

		void BeginFall()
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
					Sprite = LiftedSprite;
					SetDecal(LiftedDecal);
					break;
				case TrapDoorStages.Falling:
				case TrapDoorStages.Lifting:
					Sprite = MidwaySprite;
					SetDecal(MidwayDecal);
					break;
				case TrapDoorStages.Fallen:
					Sprite = FallenSprite;
					SetDecal(FallenDecal);
					break;
			}
			base.UpdateGraphics();
		}
	}
}
