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
				_intersectionTimer = 2;
			}
			base.OnIntersection(collidedActor);
		}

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
					KinematicBody.Clipper.Resume();
					if (!WantsToBeLifted)
					{
						BeginFall();
					}
					break;
				case TrapDoorStages.Falling:
					_transitionTimer--;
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
							Extensions.Play(SoundEffects.PlankUp);
					}
					break;
				case TrapDoorStages.Lifting:
					_transitionTimer--;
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
				Extensions.Play(SoundEffects.PlankDown);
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
