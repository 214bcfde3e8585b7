/*
 * A falling key the player collects by touch. Contact gives the player an item, plays a sound and
 * destroys the key. On destruction it sends a FlyingKeySprite toward the room exit when one
 * exists. A bubble sprite follows the key one layer above it.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
	partial class PickupKey : KinematicActor
	{
		Sprite _bubble;
	
		public PickupKey()
            : base(false, false, ClippingModes.ClipsKinematicsOnly)
		{
			Material = Material.Plasma;
			KinematicBody.Name = "Key";
			KinematicBody.AffectedByGravity = true;
			Sprite = GraphicsProvider.CreateSprite(TileIndex_DoorPlugin);
		}

		protected override void OnIntersection(Actor collidedActor)
		{
			// Once the key has expired, further contacts are ignored.
			if(IsExpired)
				return;
			if(collidedActor is Goat)
			{
				(collidedActor as Goat).ObtainItem(112);
				SoundEffects.KeyPickup.Play();
				Destroy();
			}
		}

		protected override void OnDestroyed()
		{
			Actor roomExit = WorldService.GetRoomExit();
			if(roomExit != null)
			{
				FlyingKeySprite fk = new FlyingKeySprite(roomExit);
				fk.WarpToScreenPosition(ScreenPosition);
				fk.BounceAwayFromTarget(3);
				// The flying key launches upward at no less than 256.
				fk.Body.SetMinimumVelocity(Directions.Up, 256);
				WorldService.AddActor(fk);
			}
			base.OnDestroyed();
		}

		public override void UpdateGraphics()
		{
			// The bubble is made on the first UpdateGraphics, so Draw skips it until then.
			if(_bubble == null)
			{
				_bubble = GraphicsProvider.CreateSprite(TileIndex_DoorPluginBubble);
				_bubble.Layer = Sprite.Layer + 1;
			}

			_bubble.DrawPosition = TopLeftPositionPixel;
			_bubble.Update();
			base.UpdateGraphics();
		}

		public override void Draw()
		{
			if (_bubble != null)
				_bubble.Draw();
			
			base.Draw();
		}
	}
}
