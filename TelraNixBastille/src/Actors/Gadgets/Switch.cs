/*
 * A base for gadgets pressed by contact. An intersection sets a collision timer to 2, SetIntention
 * lowers it by one and clamps it to 0..100, and ValidateIntention runs a Released, Pressing,
 * Pressed, Releasing machine. That machine waits PowerOnDelay or PowerOffDelay calls before
 * calling OnPressed or OnReleased. Subclasses draw through SetSprite, which UpdateGraphics calls
 * unless the style is hidden.
 */
using System;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
	internal abstract class Switch : Gadget
	{
		protected bool OnlyDetectKinematics = false;
		protected bool OnlyDetectPlayer = false;

		protected Sprite UnpressedSprite;
		protected Sprite PressedSprite;
		protected Sprite PressedDecal;
		protected Sprite UnpressedDecal;

		protected bool _singleUse;

		/// <summary>
		/// While this is true, CurrentlyColliding stays true with no contact.
		/// </summary>
		protected bool _permanentlyPressed;
		protected bool _staysPressedWithoutCollision;

		private ButtonStates _state;

		private int _pressingTimer;
		private int _releasingTimer;
		
		protected int PowerOnDelay = 1;
		protected int PowerOffDelay = 1;

		/// <summary>
		/// Contact sets this to 2. One SetIntention leaves it at 1, which still counts as
		/// colliding, and a second SetIntention without fresh contact drops it to 0.
		/// </summary>
		private int _collisionDetectionTimer;

        protected Directions _impulseBumpDirection;

		protected Switch(int groupID, SwitchModes switchMode, GadgetStyles style)
			: base(true, false, ClippingModes.IntangibleToAll, groupID, style)
		{
			SwitchMode = switchMode;
			// The state starts in Releasing with the timer at 0, so the first ValidateIntention
			// moves to Released and calls OnReleased.
			_state = ButtonStates.Releasing;
		}

		public event EventHandler Activated;

		public SwitchModes SwitchMode{get; private set;}

		protected override void OnIntersection(Actor collidedActor)
		{
			if (!(collidedActor is Goat) && OnlyDetectPlayer)
				return;

			// Zero-mass bodies never press a switch.
			if(collidedActor.Body.HasZeroMass)
				return;
			if (collidedActor is DynamicActor && OnlyDetectKinematics)
				return;
			_collisionDetectionTimer = 2;
		}

        private void KinematicBody_Bumped(Body movingBody, Body collidedBody, Directions direction)
        {
        	if (OnlyDetectPlayer)
        		return;

            if (collidedBody.HasZeroMass)
                return;
            if (!(collidedBody is KinematicBody) && OnlyDetectKinematics)
                return;
            _collisionDetectionTimer = 2;
            _impulseBumpDirection = direction;
        }

		protected bool CurrentlyColliding
		{
			get{return _collisionDetectionTimer > 0 || _permanentlyPressed;}
		}

		protected bool AlreadyActivated
		{
			get
			{
				// In On mode this is true while the relay has power; in Off mode it is true while
				// the relay has none.
				return Relay.HasPower ^ (SwitchMode == SwitchModes.Off);
			}
		}

		public void Activate()
		{
			// A value of 100 keeps the switch colliding for 100 SetIntention calls, the most the
			// clamp allows.
			_collisionDetectionTimer = 100;
		}

		protected virtual void OnPressed()
		{
			if(Activated != null)
				Activated(this, null);
		}

		protected virtual void OnReleased()
		{}

		protected virtual void SetSprite()
		{
		}

		public override void SetIntention()
		{
			_collisionDetectionTimer--;
			if(_collisionDetectionTimer < 0)
				_collisionDetectionTimer = 0;
			else if (_collisionDetectionTimer > 100)
				_collisionDetectionTimer = 100;
		}

		public override void ValidateIntention()
		{
			if(_singleUse)
			{
				// An activated single-use switch stays pressed and returns before both the state
				// machine and base.ValidateIntention.
				if(AlreadyActivated)
				{
					_permanentlyPressed = true;
					return;
				}
			}
			switch(_state)
			{
				case ButtonStates.Released:
					if(CurrentlyColliding)
					{
						_state = ButtonStates.Pressing;
						_pressingTimer = PowerOnDelay;
					}
					break;
				case ButtonStates.Pressing:
					_pressingTimer--;
					// With PowerOnDelay 1, contact seen in Released moves the state to Pressing,
					// and the next call drops the timer to 0 and fires OnPressed.
					if(_pressingTimer <= 0)
					{
						_state = ButtonStates.Pressed;
						OnPressed();
					}
					break;
				case ButtonStates.Pressed:
					if(!CurrentlyColliding)
					{
						_state = ButtonStates.Releasing;
						_releasingTimer = PowerOffDelay;
					}
					break;
				case ButtonStates.Releasing:
					_releasingTimer--;
					if(_releasingTimer <= 0)
					{
						_state = ButtonStates.Released;
						OnReleased();
					}
					break;
			}
			base.ValidateIntention();
		}

		public override void UpdateGraphics()
		{
			if (Style == GadgetStyles.Hidden)
			{
				Sprite.Invisible = true;
			}
			else
			{
				SetSprite();
			}
			base.UpdateGraphics();
		}

		public override string ToString()
		{
			return base.ToString() + ", state: " + _state;
		}
	}
}
