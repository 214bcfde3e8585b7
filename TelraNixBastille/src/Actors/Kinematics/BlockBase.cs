/*
 * A base for gravity blocks that slide on ice. Sideways grid moves store their speed in Inertia.
 * When the block reaches its horizontal target while resting on a slippery surface,
 * ValidateIntention moves it on at that speed. Otherwise, or when that move is blocked, the
 * inertia stops. Landing calls OnLand, which plays a thud.
 */
using System;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
	abstract class BlockBase : KinematicActor
	{
		protected readonly InertiaHelper Inertia;

		int _lastVelocityFromFalling = 0;

		protected BlockBase(ClippingModes clippingMode)
			: base(false, false, clippingMode)
		{
			Inertia = new InertiaHelper();
			Body.AffectedByGravity = true;
			KinematicBody.ForceCompass.SetAllForces(Constants.BlockPushForce);
			KinematicBody.Landed += KinematicBody_Landed;
			KinematicBody.GridPositionChanged += KinematicBody_GridPositionChanged;
		}

		/// <summary>
		/// A block moved sideways keeps that speed, to slide on when it is on ice.
		/// </summary>
		void KinematicBody_GridPositionChanged(KinematicBody movedBody, Directions moveDirection, int velocity, int acceleration, bool wasPushed)
		{
			if (moveDirection == Directions.Left || moveDirection == Directions.Right)
				Inertia.Move(moveDirection, velocity);
		}

		void KinematicBody_Landed(object sender, System.EventArgs e)
		{
			OnLand();
		}

		bool IsSlippery
		{
			get
			{
				// The block is slippery if its own material is, or if the material of the
				// kinematic actor it rests on is.
				if (Material.Slippery)
					return true;
				if (KinematicBody.IsSupported)
				{
					KinematicActor material = KinematicBody.SupportingBody.Tag as KinematicActor;
					if (material != null && material.Material.Slippery)
						return true;
				}
				return false;
			}
		}

		protected virtual void OnLand()
		{
			SoundEffects.RockThud.Play();
		}

		public override void SetIntention()
		{
			if (!KinematicBody.IsSupported)
			{
				if (KinematicBody.VelocityY > 0)
				{
					KinematicBody.ForceCompass.SetAllForces(Constants.BlockPushForce);
				}
				// Whenever the block is unsupported, its left and right forces end at 300; the
				// full reset above runs only while VelocityY is positive.
				KinematicBody.ForceCompass[Directions.Left] = 300;
				KinematicBody.ForceCompass[Directions.Right] = 300;
			}

			base.SetIntention();
		}

		public override void ValidateIntention()
		{
			if (KinematicBody.ReachedTargetX && Inertia.IsMoving)
			{
				bool isSlippery = IsSlippery;
				if (!KinematicBody.IsSupported)
				{
					// An airborne block never keeps sliding.
					isSlippery = false;
				}
				if (isSlippery && Inertia.IsMoving)
				{
					bool obstructed = !KinematicBody.TryMove(Inertia.Direction, Inertia.AbsoluteSpeed);
					if (obstructed)
					{
						Inertia.Stop();
					}
				}
				else
				{
					Inertia.Stop();
				}
			}
			// Once horizontal velocity is 0, all forces return to the push force, which undoes the
			// airborne side values.
			if (Body.VelocityX == 0)
			{
				KinematicBody.ForceCompass.SetAllForces(Constants.BlockPushForce);
			}
			if (!KinematicBody.IsSupported && KinematicBody.VelocityY > 0)
				_lastVelocityFromFalling = KinematicBody.VelocityY;

			base.ValidateIntention();
		}
	}
}
