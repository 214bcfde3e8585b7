/*
 * Drives the player's wall- and ceiling-walking minion. It hooks two body events: AfterClip either
 * destroys a scarab shoved too far, or makes the wall it hit its new floor. LostSupportingFloor
 * pushes it off the old surface and snaps it to the wall's edge. Each frame SetIntention counts
 * its timers down to zero and turns gravity on only while the body is unsupported. It also spends
 * a few frames of cling purchase in the air before LoseGrip drops it back to feet-down falling.
 */
using System;
using TelraNix.Bastille.Input;
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;

namespace TelraNix.Bastille.Actors.Dynamics
{
	/// <summary>
	/// The base class for the player's little scarab minion actor.
	/// Adds a procedure to get unstuck from a tough spot.
	/// </summary>
	abstract class Scarab : Creature
	{
		/// <summary>
		/// Assigned by ScarabLink.TrySummonMouse right after construction, so it is null until the
		/// scarab is summoned through a link.
		/// </summary>
		public ScarabLink MindLink;

		protected Scarab()
		{
			SquishTolerancePixels = Constants.SquishToleranceDistance;

			DynamicBody.ZoomerType = ZoomerTypes.CanWalkOnCeilings;

			Facing = Directions.Right;

			// These two handlers are what let the scarab change surfaces; without them it would
			// only walk and fall like a plain creature.
			DynamicBody.AfterClip += DynamicBody_AfterClip;
			DynamicBody.LostSupportingFloor += DynamicBody_LostSupportingFloor;

			DynamicBody.AffectedByGravity = true;

			StarColor = Color.Blue;
		}

		public void DynamicBody_LostSupportingFloor(Body body, KinematicBody wall, Directions bumpDirection)
		{
			// Counted down by SetIntention and clamped at zero, so it stays nonzero for two frames
			// after the floor is lost.
			_lostSupportingFloorTimer = 2;
			
			// One push to get off of the wall.
			DynamicBody.Nudge(body.FeetDirection, 256);
			
			// Clip to the wall's edge to ensure aligned positioning.
			Directions directionMinusOne;
			// Picks the direction along the wall toward its edge by comparing positions on the
			// axis parallel to the wall. For example, with feet Down and body X 10 against wall X
			// 20, the edge direction is Right. Any other FeetDirection falls back to Up.
			switch (body.FeetDirection)
			{
				case Directions.Up :
					if (body.XScreenPixels < wall.XScreenPixels)
						directionMinusOne = Directions.Right;
					else
						directionMinusOne = Directions.Left;
					break;
					
				case Directions.Left :
					if (body.YScreenPixels > wall.YScreenPixels)
						directionMinusOne = Directions.Up;
					else
						directionMinusOne = Directions.Down;
					break;
					
				case Directions.Down :
					if (body.XScreenPixels < wall.XScreenPixels)
						directionMinusOne = Directions.Right;
					else
						directionMinusOne = Directions.Left;
					break;
					
				case Directions.Right :
					if (body.YScreenPixels > wall.YScreenPixels)
						directionMinusOne = Directions.Up;
					else
						directionMinusOne = Directions.Down;
					break;
					
				default :
					directionMinusOne = Directions.Up;
					break;
			}

			DynamicBody.ClipToEdge(wall, directionMinusOne);
		}
		
		/// <summary>
		/// A teleporting or unsupported scarab cannot move; CanClingTo reuses this, so the same
		/// conditions also block switching floors.
		/// </summary>
		protected override bool CanMove
		{
			get
			{
				if (Pose == CreaturePoses.Teleporting)
					return false;
				
				if (!DynamicBody.IsSupported)
					return false;

				return base.CanMove;
			}
		}
		
		protected virtual void ClipToIce(Directions direction)
		{
		}

		/// <summary>
		/// Makes the wall it was clipped against its floor, if it has a grip to change floors.
		/// </summary>
		protected virtual void ClipToFloor(Directions edge)
		{
			// Nothing changes when the wall is already the floor. Gravity is switched off so the
			// body stays on a wall or ceiling that is now its floor.
			if (edge == DynamicBody.FeetDirection || !CanClingTo(DynamicBody.SupportingBody, edge))
				return;

			DynamicBody.FeetDirection = edge;
			DynamicBody.AffectedByGravity = false;
		}
		
		protected int _crawlAroundEdgesTimer;
		protected int _lostSupportingFloorTimer;
		
		private void DynamicBody_AfterClip(Body body, KinematicBody wall, Directions direction)
		{
			// Distance on each axis from the last position without overlap. A clip that moved the
			// body more than 8 pixels on either axis counts as crushing, for example 10 pixels on
			// X. The body is then warped back to that position before being destroyed; 8 or fewer
			// is accepted.
			int moveX = Math.Abs(DynamicBody.PositionPixel.X - _lastNonIntersectingPosition.X);
			int moveY = Math.Abs(DynamicBody.PositionPixel.Y - _lastNonIntersectingPosition.Y);
			if (moveX > 8 || moveY > 8)
			{
				Body.WarpTo(_lastNonIntersectingPosition.X, _lastNonIntersectingPosition.Y);
				Destroy();
				DebugHud.Log("Crushed!");
				return;
			}
			
			// Only a wall friction of exactly 0.97 goes to ClipToIce, which does nothing here;
			// every other wall may become the floor.
			if (wall.SurfaceFriction == 0.97f)
				ClipToIce(direction);
			else
				ClipToFloor(direction);
			
			// Edge crawling stays off for five frames after a clip and is turned back on once
			// SetIntention runs the timer below zero.
			DynamicBody.CrawlAroundEdges = false;
			_crawlAroundEdgesTimer = 5;
		}

		private bool CanClingTo(KinematicBody wall, Directions direction)
		{
			return CanMove;
		}

		protected override bool CanBeControlled
		{
			get
			{
				if (!DynamicBody.IsSupported)
					return false;
					
				return true;
			}
		}

		protected virtual void LoseGrip()
		{
			// Already falling feet-down with no support means there is no grip left to lose.
			if (!DynamicBody.IsSupported && DynamicBody.FeetDirection == Directions.Down)
				return;

			// If we're facing up...
			if (GetDirectionFromFeetOrientation(DynamicBody.FeetDirection, Facing) == Directions.Up)
				TurnAround();

			// Unset current supporting body, whatever it is.
			DynamicBody.SupportingBody = null;

			// Reset the cling purchase timer.
			_clingPurchase = 0;

			// Arrest velocity before changing the feet direction.
			DynamicBody.Halt(MovementAxis.Horizontal);

			// Feet go back to Down with gravity on, so the body falls normally whatever surface it
			// was on.
			if (DynamicBody.FeetDirection == Directions.Up)
				TurnAround();
			DynamicBody.FeetDirection = Directions.Down;
			
			// Constant gravity.
			DynamicBody.AffectedByGravity = true;
		}
		
		protected override void MoveWithAI()
		{
			// If we're sleeping, we won't walk anywhere...
			if (Pose == CreaturePoses.Sleeping)
				return;
			
			// ...else keep on walking.
			WalkLaterally(Facing);
		}

		/// <summary>
		/// Frames of grace while unsupported. It is refilled to ClingPurchaseFrames on each
		/// supported frame over a surface whose friction is below 0.97, and spent one per
		/// unsupported frame.
		/// </summary>
		private int _clingPurchase = 0;
		private readonly int ClingPurchaseFrames = 5;
		protected int _neutralMovementTimer = 0;
		private int _clingIntervalTimer = 0;
		private readonly int ClingIntervalFrames = 2;

		private Directions _feetDirectionAtStartOfControllerMovement;
		protected int _turningAroundTimer = 0;

		public override void SetIntention()
		{
			// Quick subtracts to clear variables.
			if (--_lostSupportingFloorTimer < 0)
				_lostSupportingFloorTimer = 0;

			// Each timer is decremented and clamped so it never goes below zero.
			if (--_turningAroundTimer < 0)
				_turningAroundTimer = 0;
			
			// Once expired, this re-enables edge crawling on every frame, not just the first.
			if (--_crawlAroundEdgesTimer < 0)
			{
				_crawlAroundEdgesTimer = 0;
				DynamicBody.CrawlAroundEdges = true;
			}

			if (Pose == CreaturePoses.Walking)
				_neutralMovementTimer = 2;
			else if (Pose == CreaturePoses.Jumping)
				DynamicBody.FeetDirection = Directions.Down;

			// Gravity applies only while unsupported, so a scarab standing on a wall or ceiling
			// does not slide off it.
			if (DynamicBody.IsSupported)
				DynamicBody.AffectedByGravity = false;
			else
				DynamicBody.AffectedByGravity = true;
			
			// Walking keeps _neutralMovementTimer at 2. The feet direction is therefore recorded
			// only while player-controlled and on the second frame after walking stops, and on
			// each frame after that.
			if (!UseAIControl && _neutralMovementTimer == 0)
				_feetDirectionAtStartOfControllerMovement = DynamicBody.FeetDirection;

			if (--_neutralMovementTimer < 0)
				_neutralMovementTimer = 0;
			
			if (Pose == CreaturePoses.Jumping)
				_clingPurchase = 0;
			
			if (--_clingIntervalTimer < 0)
				_clingIntervalTimer = 0;

			if (DynamicBody.IsSupported)
			{
				if (Pose != CreaturePoses.Jumping)
				{
					DynamicBody.AffectedByGravity = false;

					if (DynamicBody.SupportingBody.SurfaceFriction < 0.97f)
						_clingPurchase = ClingPurchaseFrames;
				}
			}
			else
			{
				// Starting from 5, the count reaches 0 on the fifth unsupported frame, and
				// LoseGrip runs then. A jump zeroes the purchase first, so it drops at once.
				_clingPurchase--;
				if (_clingPurchase <= 0)
					LoseGrip();
				
				// Horizontal drag of 0.98 applies only while moving downward, so it does not apply
				// while rising.
				if (DynamicBody.VelocityY > 0)
					AirDrag();
			}
			
			base.SetIntention();
		}

		private void AirDrag()
		{
			DynamicBody.ApplyFriction(MovementAxis.Horizontal, 0.98f);
		}

		public override void MoveForward()
		{
			// Resets the recorded feet direction to Down before walking in the facing direction.
			_feetDirectionAtStartOfControllerMovement = Directions.Down;
			WalkLaterally(Facing);
		}
	}
}
