/*
 * Links the player to one summoned Mouse and to the SoulSprite left behind when it dies. No new
 * mouse can be summoned while either exists. Input summons a mouse in one of three spawn styles or
 * recalls the current one. When the mouse is destroyed, the handler swaps it for a SoulSprite,
 * which SetIntention drops once it expires. TryTeleportToPet gives the player a velocity toward
 * the mouse and moves the mouse to where the player stood. The link's own sprite is hidden, and
 * its body follows the mouse every frame.
 */
using TelraNix.Bastille.Action;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Input;
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Dynamics
{
	public class ScarabLink : DynamicActor, IControllable
	{
		private Mouse _mouse;
		private SoulSprite _soulSprite;
		private readonly Goat Player;
		private Point _scarabTargetPoint;

		public EntityController MyController { get; set; }

		public ScarabLink(Goat player) : base(true, true)
		{
			Player = player;
			Sprite = GraphicsProvider.CreateParticle(new TileIndex(0, 4, 3, 5));
			Sprite.AutoRotateDirection = RotationDirections.Clockwise;
			Sprite.AutoRotateFrameDelay = 10;
			Body.AffectedByGravity = false;
			DestroyedOnLeavingRoom = false;
		}

		#region IControllable Members

		/// <summary>
		/// With a mouse out, the summon action recalls it and input is passed to the mouse. Without
		/// one, the vertical direction held on the pad picks the spawn type: Down sleeps, Up
		/// rockets, otherwise it walks forward.
		/// </summary>
		public void HandleInput()
		{
			if (MyController == null)
				return;

			// Scarab or no scarab, recall.
			if (HasMouse)
			{
				if (MyController.IsActionSet(PlayerActions.SummonMouse))
					RecallScarab();

				_mouse.HandleInput();
			}
			else
			{
				// If summon button has been pressed...
				if (MyController.IsActionSet(PlayerActions.SummonMouse))
				{
					ScarabSpawnTypes spawnType = ScarabSpawnTypes.WalkForward;
					if (MyController.WalkPad.InputHeldY == Directions.Down)
						spawnType = ScarabSpawnTypes.Sleeping;
					else if (MyController.WalkPad.InputHeldY == Directions.Up)
						spawnType = ScarabSpawnTypes.RocketUpward;
					
					// ...well, then given the chance, summon the mouse.
					TrySummonMouse(Player, 1, ZoomerTypes.CanWalkOnCeilings, spawnType);
				}
			}
		}

		#endregion

		#region Scarab Access & Manipulation
		
		internal Mouse Mouse
		{
			get { return _mouse; }
		}

		public RoomInstance HostRoom { get; set; }

		public bool CanTeleport { get; set; }

		public bool TeleportFinalFrame
		{
			get {return _teleportTimer == 0;}
		}
		
		public bool TeleportActive
		{
			get {return _teleportTimer > 0;}
		}
		
		public Point TeleportTargetPoint { get; private set; }

		public bool HasMouse
		{
			get {return _mouse != null;}
		}

		public void RecallScarab()
		{
			// Appear ONLY if we have a scarab
			if (_mouse != null)
			{
				// _mouse is not cleared here; scarab_Destroyed, subscribed at summon time, does
				// that.
				_mouse.Destroy();
				Sounds.Play(SoundEffects.Recall);
			}
		}

		public void ClearScarabs()
		{
			// Drops both references without destroying either actor or unsubscribing the destroyed
			// handler.
			_soulSprite = null;
			_mouse = null;
		}
		
		public bool TrySummonMouse(Creature summoner, int maxScarabsAllowed, ZoomerTypes zoomerType,
		                           ScarabSpawnTypes spawnType)
		{
			// Can't do anything without a reference to the host room.
			if (HostRoom == null)
				return false;
			// Summoning fails while a mouse or its SoulSprite still exists. It also fails in a
			// room with a mouse pickup unless CanTeleport is set.
			if (_soulSprite != null || _mouse != null)
				return false;
			if (!CanTeleport && HostRoom.HasMousePickup)
				return false;

			// Add the scarab to the game world.
			Point summonerPoint = new Point(summoner.Body.XScreenPixels, summoner.Body.YScreenPixels);
			Mouse scarab = new Mouse(this);
			scarab.MindLink = this;
			scarab.MyController = MyController;
			
			switch (spawnType)
			{
				case ScarabSpawnTypes.WalkForward:
					scarab.Facing = summoner.Facing;
					scarab.Body.SetMinimumVelocity(summoner.Facing, 512);
					// WalkForward offsets the spawn by 2 on Y and launches the mouse toward the
					// summoner's facing at a minimum velocity of 512. RocketUpward instead takes
					// the player's facing and X velocity and shoots upward.
					scarab.WarpToScreenPosition(summonerPoint.X, summonerPoint.Y + 2);
					SoundEffects.Tap.Play();
					break;
					
				case ScarabSpawnTypes.Sleeping:
					scarab.Facing = summoner.Facing;
					scarab.WarpToScreenPosition(summonerPoint.X, summonerPoint.Y);
					scarab.FallAsleep();
					SoundEffects.Tap.Play();
					break;
					
				case ScarabSpawnTypes.RocketUpward:
					scarab.Facing = Player.Facing;
					scarab.WarpToScreenPosition(summonerPoint.X, summonerPoint.Y + 1);
					scarab.Body.SetVelocityVector(Player.Body.VelocityX, -Constants.RocketScarabVelocity);
					
					SoundEffects.Boing.Play();
					break;
			}
			
			// Subscribed before the actor enters the world, so a destruction at any point
			// afterward turns the mouse into a SoulSprite.
			scarab.Destroyed += scarab_Destroyed;

			WorldService.AddActor(scarab);
			
			_mouse = scarab;

			return true;
		}
		
		public bool TryTeleportToPet()
		{
			if (!CanTeleport)
				return false;

			Goat playerGoat = Player;
			
			if (_mouse == null)
				return false;

			Mouse petScarab = _mouse;
			
			Point myPoint = playerGoat.Body.PositionPixel;
			Point petPoint = petScarab.SafeWarpPoint;
			
			_scarabTargetPoint = petPoint;
			TeleportTargetPoint = _scarabTargetPoint;
			
			float differenceX = petPoint.X - myPoint.X;
			float differenceY = petPoint.Y - myPoint.Y;
			
			// A zero X difference faces the player Left.
			if (differenceX > 0)
				playerGoat.Facing = Directions.Right;
			else
				playerGoat.Facing = Directions.Left;

			Vector2 myVector = myPoint.ToVector2();
			Vector2 petVector = _scarabTargetPoint.ToVector2();
			float distance = Vector2.Distance(myVector, petVector);

			// Travel time is distance divided by WarpSpeed, with at least one frame. Each frame's
			// step is scaled by 256 into velocity units. For example, 20 frames over a 100-pixel
			// horizontal gap gives deltaX 5 and velocity 1280. _teleportTimer holds the frame
			// count, and TeleportActive is true until it runs out.
			int travelFrames = (int)(distance / Constants.WarpSpeed);
			if (travelFrames == 0)
				travelFrames = 1;
			
			float deltaX =  (petVector.X - myVector.X) / travelFrames;
			float deltaY = (petVector.Y - myVector.Y) / travelFrames;
			
			int velocityX = (int)(deltaX * 256);
			int velocityY = (int)(deltaY * 256);
			
			playerGoat.Body.SetVelocityVector(velocityX, velocityY);
			_teleportTimer = travelFrames;

			// The mouse is sent to the player's starting point, so the two effectively trade
			// places.
			petScarab.TeleportToScreenPosition(myPoint);
			
			Player.BeginTeleport();

			return true;
		}

		private void scarab_Destroyed(object sender, ActorEventArgs e)
		{
			_soulSprite = new SoulSprite(Player);
			// ScreenPosition is the link's own position, which UpdateGraphics keeps on the mouse,
			// so the soul appears where the mouse was last tracked.
			_soulSprite.WarpToScreenPosition(ScreenPosition);
			_soulSprite.BounceAwayFromTarget(1f);
			WorldService.AddActor(_soulSprite);
			
			_mouse = null;
		}

		#endregion

		int _teleportTimer = 0;

		public override void SetIntention()
		{
			if (_soulSprite != null)
			{
				if (_soulSprite.IsExpired)
					_soulSprite = null;
			}
			
			if (--_teleportTimer < 0)
				_teleportTimer = 0;
		}

		public override void UpdateGraphics()
		{
			// The link is never drawn; its body only tracks the mouse.
			this.Sprite.Invisible = true;
			
			if (_mouse != null)
			{
				Body.WarpTo(_mouse.ScreenPosition.X, _mouse.ScreenPosition.Y);
			}
			
			base.UpdateGraphics();
		}
	}
}
