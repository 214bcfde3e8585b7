/*
 * A sleeping creature the player picks up by touch. The first Goat contact wakes it and starts a
 * DestroyTime countdown in SetIntention. When the countdown runs out, the creature becomes a lying
 * tablet, sends a SoulSprite toward that player and plays a pickup sound. A Hidden one ignores
 * contact and draws nothing.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
	partial class MousePickup : StoryTablet
	{
		Sprite _zzz;
        readonly bool Hidden;

		Sprite _awakeSprite;
		Sprite _tabletSprite;

		int _destroyTimer;
		
		readonly int DestroyTime = 240;

		Goat _player;
		bool _gone;

        public MousePickup(int instanceID, bool hidden)
            : base(instanceID)
        {
            Hidden = hidden;
            TileOffset = new Point(7, 7);
            Body.Name = "MousePickup";
            Sprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 5));
            _awakeSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 4));
            _tabletSprite = GraphicsProvider.CreateSprite(TileIndex_TabletLying);
            _tabletSprite.Layer = SpriteLayers.EnvironmentBackgroundAboveRails;
        }

		public bool AlreadyPickedUp
		{
			get { return _gone; }
		}

		protected override void OnIntersection(Actor collidedActor)
		{
			if (Hidden)
				return;

			base.OnIntersection(collidedActor);
			
			// Only the first player contact counts; later contacts leave the timer alone.
			if(collidedActor is Goat && _player == null)
			{
				_destroyTimer = DestroyTime;
				Sprite = _awakeSprite;
				_player = collidedActor as Goat;
			}
		}

		public override void SetIntention()
		{
			// The zzz particle is made on the first SetIntention and drawn only until a player
			// touches the creature.
			if (_zzz == null)
			{
				_zzz = GraphicsProvider.CreateParticle(new TileIndex(0, 11, 5, 20));
				_zzz.DrawPosition = new Point(TopLeftPositionPixel.X - 5, TopLeftPositionPixel.Y - 7);
				_zzz.Layer = SpriteLayers.EnvironmentForeground;
			}
			if(_player != null && !_gone)
			{
				_destroyTimer--;
				// Starting from 240, the timer goes below zero on the 241st call.
				if(_destroyTimer < 0)
				{
					// Setting _gone stops the countdown and makes AlreadyPickedUp true.
					_gone = true;
					Sprite = _tabletSprite;
					SoulSprite s = new SoulSprite(_player);
					s.WarpToScreenPosition(ScreenPosition);
					s.BounceAwayFromTarget(3);
					WorldService.AddActor(s);
					SoundEffects.ItemGet.Play();
				}
			}
			base.SetIntention();
		}

		public override void UpdateGraphics()
		{
			if(_zzz != null)
				_zzz.Update();
			base.UpdateGraphics();
		}

		public override void Draw()
		{
			if (Hidden)
				return;
			if(_player == null && _zzz != null)
				_zzz.Draw();
			base.Draw();
		}
	}
}
