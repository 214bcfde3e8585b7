/*
 * Drives an enemy creature that patrols until it sees the hero, then stands still and fires
 * fireballs. MoveWithAI checks for a visible hero on the same plane only when the seek timer has
 * run out. Between checks it uses the cached Raged flag to choose between patrolling and shooting.
 * SetIntention counts both the seek and attack timers down toward zero. Bumping a wall or standing
 * on one foot turns the guard around, and destruction plays an explosion sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Xml.Serialization;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Dynamics
{
	internal class Guard : Creature
	{
		public Guard(Directions facing)
		{
			WalkVelocityMax = 64;
			WalkAcceleration = 4;

	        AnimationTable[CreaturePoses.Walking] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 8, 2, 30));
            AnimationTable[CreaturePoses.Shooting] = GraphicsProvider.CreateCreatureSprite(TileIndex.Sprite4x8);
			AnimationTable[CreaturePoses.StandingLow] = GraphicsProvider.CreateCreatureSprite(TileIndex.Sprite0x8);
			AnimationTable[CreaturePoses.Ducking] = GraphicsProvider.CreateCreatureSprite(TileIndex.Sprite0x8);

			Sprite = AnimationTable[CreaturePoses.StandingLow];
			Facing = facing;

			// The sprite is flipped once here, from the starting facing.
			Sprite.SpriteEffect = Facing == Directions.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

			DynamicBody.AfterClip += new BodyEventHandler(DynamicBody_AfterClip);

			Faction = CreatureFactions.Good;
			StarColor = Color.Red;

		    Body.Destroyed += Body_Destroyed;

            UseAIControl = true;
        }

	    private void Body_Destroyed(object sender, EventArgs e)
	    {
	        LocalExtensions.Play(SoundEffects.Explosion);
	    }

        private void DynamicBody_AfterClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
		{
			if (bumpDirection == Facing)
			{
				Facing = bumpDirection.Opposite();
			}
		}

		private bool Raged;
		
		private int _foeSeekTimer;
		private int _foeSeekDelay = 10;

	    protected override void MoveWithAI()
		{
			// The timer starts at zero, so the first call searches at once; after that a search
			// runs about once every ten SetIntention ticks.
			if (_foeSeekTimer <= 0)
			{
				_foeSeekTimer = _foeSeekDelay;

				Creature visibleSamePlaneFoe = WorldService.GetHeroOnSamePlaneVisible(this);

				if (visibleSamePlaneFoe != null)
				{
					Raged = true;
				}
				else
				{
					Raged = false;
				}
			}

			// While raged, the guard halts on the X axis and fires whenever the attack timer
			// allows; otherwise it walks and keeps to its ledge.
			if (Raged)
			{
				NeutralMovement(MovementAxis.X);

				TryShoot();
			}
			else
			{
				MoveForward();

				EnsureFooting();
			}
		}

		public override void SetIntention()
		{
			base.SetIntention();

			// Both timers are clamped at zero, so they never go negative between resets.
			if (--_attackTimer < 0)
			{
				_attackTimer = 0;
			}

			if (--_foeSeekTimer < 0)
			{
				_foeSeekTimer = 0;
			}
		}

		private void EnsureFooting()
		{
			FeetSupportedStatuses feetSupportedStatuses = DynamicBody.CollisionProvider.GetFeetSupportedStatus(DynamicBody);

			// With only one foot supported, the guard brakes and turns: LeftSupported makes it
			// face Right, and RightSupported makes it face Left.
			if (feetSupportedStatuses == FeetSupportedStatuses.LeftSupported ||
				feetSupportedStatuses == FeetSupportedStatuses.RightSupported)
			{
				Body.ApplyFriction(MovementAxis.X, FrictionConstant);

				Facing = feetSupportedStatuses == FeetSupportedStatuses.LeftSupported ? Directions.Right : Directions.Left;
			}
		}

		private void TryShoot()
		{
			if (_attackTimer > 0) // Chillin.
			{
				return;
			}

			// Re-arming the timer before firing limits the guard to one fireball per AttackDelay
			// ticks.
			_attackTimer = AttackDelay;

			ShootFireball();
		}

		private void ShootFireball()
		{
            LocalExtensions.Play(SoundEffects.FireShot);

			Pose = CreaturePoses.Shooting;

			// The fireball spawns at the body's screen pixel position and travels the way the
			// guard faces.
			Point fireballPosition = new Point(Body.XScreenPixels, Body.YScreenPixels);

			Fireball fireball = new Fireball(this, Facing);
			fireball.WarpToScreenPosition(fireballPosition.X, fireballPosition.Y);
			WorldService.AddActor(fireball);
		}
    }
}
