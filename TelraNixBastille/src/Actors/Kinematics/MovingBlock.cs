/*
 * Animates a powered block that slides 16 pixels along its move direction when activated and
 * slides back when deactivated. WarpToScreenPosition records the resting point. Each tick,
 * GetDesiredDirection compares the body position with that point to tell the base class which way
 * to push. A gear sprite turns by the distance travelled and a belt sprite shows the direction.
 * Simple-style blocks also swap between an active and an inactive decal.
 */
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
	internal class MovingBlock : Pusher
	{
		private Sprite _gear;
		private Sprite _belt;

		private readonly Sprite ActiveDecal;
		private readonly Sprite InactiveDecal;

		private Microsoft.Xna.Framework.Point NeutralPosition { get; set; }

		private Microsoft.Xna.Framework.Point TargetPosition
		{
			get
			{
				return NeutralPosition.Offset(MoveDirection, 16);
			}
		}

		public MovingBlock(
			int groupID,
			Directions moveDirection,
			MoveSpeeds moveSpeed,
            PoweredActorStyles style)
			: base(groupID, moveDirection, moveSpeed, style)
		{
			Body.Name = "MovingBlock:" + moveDirection.ToString();
            // Intelligent blocks use a different region tile from every other style.
            if (Style == PoweredActorStyles.Intelligent)
            {
                Sprite = GraphicsProvider.CreateRegionTile(8, 0);
            }
            else
            {
                Sprite = GraphicsProvider.CreateRegionTile(14, 1);
            }

		    Sprite.Layer = SpriteLayers.Foreground1;

            // Only simple blocks get decals; both decals are rotated to point against the move
            // direction.
            if (Style == PoweredActorStyles.Simple)
            {
                ActiveDecal = GraphicsProvider.CreateSprite(TileIndex.Sprite5x1);
                ActiveDecal.Rotation = Extensions.Opposite(moveDirection);

                InactiveDecal = GraphicsProvider.CreateSprite(TileIndex.Sprite6x1);
                InactiveDecal.Rotation = Extensions.Opposite(moveDirection);

                SetDecal(InactiveDecal);
            }
		}

        public override void SetIntention()
        {
            // Gear and belt are built on the first SetIntention and pinned to TopLeftPositionPixel
            // at that moment, so they stay where the block was then.
            if (_gear == null)
            {
                _gear = GraphicsProvider.CreateSprite(TileIndex.Sprite6x11);
                _gear.DrawPosition = TopLeftPositionPixel;
                _gear.Layer = SpriteLayers.Foreground5;
                _gear.RotationFine = true;

                _belt = GraphicsProvider.CreateSprite(TileIndex.Sprite7x11);
                _belt.DrawPosition = TopLeftPositionPixel;
                _belt.Layer = SpriteLayers.Foreground6;
                _belt.Rotation = MoveDirection;
            }

            base.SetIntention();
        }

		public override void WarpToScreenPosition(int x, int y)
		{
			base.WarpToScreenPosition(x, y);

			NeutralPosition = new Microsoft.Xna.Framework.Point(x, y);
		}

		protected override void OnMove()
		{
			LocalExtensions.Play(SoundEffects.StoneMoveStart);
		}

		protected override void OnStopMoving()
		{
		    Sounds.Play(SoundEffects.StoneMoveEnd);
		}

		private int DistanceFromOrigin
		{
			get
			{
				// This is the truncated Euclidean distance: a block 8 pixels from rest yields 8,
				// which becomes the gear rotation.
				Microsoft.Xna.Framework.Vector2 start = NeutralPosition.ToVector2();
				Microsoft.Xna.Framework.Vector2 end = ScreenPosition.ToVector2();

				float distance = Microsoft.Xna.Framework.Vector2.Distance(start, end);

				return (int)distance;
			}
		}

		protected override Directions GetDesiredDirection()
		{
			if (Activated)
			{
				// While activated, the block is pushed only from the rest point or from the
				// 8-pixel midpoint; at any other position None is returned.
				if (Body.PositionPixel == NeutralPosition)
				{
					return MoveDirection;
				}

				Microsoft.Xna.Framework.Point targetMidpoint = NeutralPosition.Offset(MoveDirection, 8);

				if (Body.PositionPixel == targetMidpoint)
				{
					return MoveDirection;
				}
			}
			else
			{
				// When deactivated, it is pushed back until its pixel position equals the rest
				// point exactly.
				if (Body.PositionPixel != NeutralPosition)
				{
					return MoveDirection.Opposite();
				}
			}

			return Directions.None;
		}

		public override void UpdateGraphics()
		{
			_gear.SetRotation(DistanceFromOrigin);
			_gear.Update();

		    if (Style == PoweredActorStyles.Simple)
		    {
                SetDecal(Activated ? ActiveDecal : InactiveDecal);
		    }

			base.UpdateGraphics();
        }

        public override void Draw()
        {
            if (_gear != null)
            {
                _gear.Draw();
                _belt.Draw();
            }

            base.Draw();
        }
	}
}
