/*
 * Spins a wheel that pushes bodies resting on it. Its signed velocity is positive when clockwise.
 * Each frame SetIntention accelerates it by 8 toward the rotation chosen by relay power, decays it
 * by 10% when that rotation is None, and clamps it to plus or minus PushVelocity. A PowerOn sound
 * plays when the sign crosses toward the intended direction, and PowerOff when it falls from full
 * speed. UpdateGraphics derives the sprite's spin rate from the same velocity.
 */
using System;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
	class ConveyorBelt : Gadget
	{
		private Sprite _cage;

		private Sprite _activeDecal;
		private Sprite _inactiveDecal;

		private int _wheelVelocity;
		
		public readonly MoveSpeeds Speed;
		public readonly RotationDirections ActiveRotation;
		public readonly RotationDirections InactiveRotation;
		private readonly int Acceleration = 8;
		private readonly int PushVelocity;
		
		static readonly TileIndex wheelTile = new TileIndex(14, 14);

		public ConveyorBelt(int groupID, RotationDirections activeRotation, RotationDirections inactiveRotation,
		                    MoveSpeeds moveSpeed, GadgetStyles style)
			: base(true, false, ClippingModes.ClipsAllBodyTypes, groupID, style)
		{
			Body.Name = "ConveyorBelt";

			Speed = moveSpeed;
			PushVelocity = Speed.ValueInSubpixels();
			
			Sprite = GraphicsProvider.CreateSprite(wheelTile);
			Sprite.Layer = SpriteLayers.EnvironmentMovingThings;

			ActiveRotation = activeRotation;
			InactiveRotation = inactiveRotation;
			
			// The wheel starts already at full speed in the unpowered direction, so it does not
			// spin up from rest.
			if (InactiveRotation == RotationDirections.Clockwise)
				_wheelVelocity = PushVelocity;
			else if (InactiveRotation == RotationDirections.Counterclockwise)
				_wheelVelocity = -PushVelocity;
			else
				_wheelVelocity = 0;

			_activeDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 10));
			_activeDecal.Layer = SpriteLayers.EnvironmentForegroundDecals;
			
			_inactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 10));
			_inactiveDecal.Layer = SpriteLayers.EnvironmentForegroundDecals;
			
			SetDecal(_activeDecal);
		}

		RotationDirections IntendedDirection
		{
			get {return Relay.HasPower ? ActiveRotation : InactiveRotation;}
		}
		
		RotationDirections CurrentDirection
		{
			// A velocity of zero reports Counterclockwise.
			get {return _wheelVelocity > 0 ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;}
		}

		public override void SetIntention()
		{
			// The cage is created on the first SetIntention, at the position the belt has then,
			// rather than in the constructor.
			if (_cage == null)
			{
				_cage = GraphicsProvider.CreateRegionTile(15, 1);
				_cage.Layer = SpriteLayers.EnvironmentForeground;
				_cage.DrawPosition = TopLeftPositionPixel;
			}
			
			// Did we achieve max speed last frame?
			bool atMaxSpeedPositive = _wheelVelocity == PushVelocity;
			bool atMaxSpeedNegative = _wheelVelocity == -PushVelocity;
			
			// Shall we be going clockwise?
			if (IntendedDirection == RotationDirections.Clockwise)
			{
				// Are we going counterclockwise?
				bool wasCounterClockwise = _wheelVelocity <= 0;
				// Accelerate!
				_wheelVelocity += Acceleration;
				// Are we now going clockwise?
				if (wasCounterClockwise && _wheelVelocity > 0)
					SoundEffects.PowerOn.Play();
			}
			// Shall we be going counterclockwise?
			else if (IntendedDirection == RotationDirections.Counterclockwise)
			{
				// Are we going clockwise?
				bool wasClockwise = _wheelVelocity >= 0;
				// Accelerate!
				_wheelVelocity -= Acceleration;
				// Are we now going counterclockwise?
				if (wasClockwise && _wheelVelocity < 0)
					SoundEffects.PowerOn.Play();
			}
			else if (IntendedDirection == RotationDirections.None)
			{
				// Decays by 10% per frame through a float in units of 1/256. For example, 512
				// becomes 2.0, then 1.8, which truncates to 460.
				float x = _wheelVelocity / 256f;
				x *= 0.90f;
				_wheelVelocity = (int)(x * 256);
			}

			// Did we just drop down to less than max speed?
			if ((atMaxSpeedPositive && _wheelVelocity < PushVelocity) ||
			    (atMaxSpeedNegative && _wheelVelocity > -PushVelocity))
				SoundEffects.PowerOff.Play();

			// Clamp the velocity now.
			bool atMaxSpeed = false;
			if (_wheelVelocity > 0)
			{
				if (_wheelVelocity >= PushVelocity)
				{
					atMaxSpeed = true;
					_wheelVelocity = PushVelocity;
				}
			}
			else if (_wheelVelocity < 0)
			{
				if (_wheelVelocity < -PushVelocity)
				{
					atMaxSpeed = true;
					_wheelVelocity = -PushVelocity;
				}
			}

			// Push everything.
			bool keepGoing = !atMaxSpeed;
			
			// If we have velocity, MOVE.
			if (_wheelVelocity >= 64 || _wheelVelocity <= -64)
				KinematicBody.PushBodiesRestingOnMe(CurrentDirection,
				                                    Math.Abs(_wheelVelocity),
				                                    0,
				                                    keepGoing);
		}

		public override void UpdateGraphics()
		{
			if (_wheelVelocity == 0)
				Sprite.AutoRotateDirection = RotationDirections.None;
			else
			{
				// The frame delay is 512 divided by the velocity in integer steps, for example 4
				// at a velocity of 128. A delay of 512, at a velocity of plus or minus 1, is the
				// only case over 500 and stops the spin.
				Sprite.AutoRotateFrameDelay = Math.Abs(512 / _wheelVelocity);
				
				if (Sprite.AutoRotateFrameDelay > 500)
					Sprite.AutoRotateDirection = RotationDirections.None;
				else
					Sprite.AutoRotateDirection = CurrentDirection;
			}
			
			// The decal reflects relay power, not the wheel's current motion.
			SetDecal(Relay.HasPower ? _activeDecal : _inactiveDecal);
			
			base.UpdateGraphics();
		}

		public override void Draw()
		{
			if (_cage != null)
				_cage.Draw();

			base.Draw();
		}
	}
}
