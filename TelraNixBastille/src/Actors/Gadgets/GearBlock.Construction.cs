/*
 * Builds a block that moves 16 pixels along its direction while activated and returns when not.
 * WarpToScreenPosition records both endpoints from the warp target, so the block must be warped
 * into place before GetDesiredDirection means anything. Each frame, GetDesiredDirection asks for
 * MoveDirection until the block reaches the target. When the block is not activated, it asks for
 * the opposite direction until it is back at the neutral position, and for None once it rests at
 * the endpoint that matches its state.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class GearBlock
    {
        /// <summary>
        /// A block on a gear that moves one cell its way while powered and back when not.
        /// </summary>
        public GearBlock(int groupID, Directions moveDirection, MoveSpeeds moveSpeed, GadgetStyles style)
            : base(groupID, moveDirection, moveSpeed, style)
        {
            Body.Name = "GearBlock:" + moveDirection;
            // The Hidden style uses region tile (8, 0); every other style uses (14, 1).
            Sprite = GraphicsProvider.CreateRegionTile(Style == GadgetStyles.Hidden ? 8 : 14, Style == GadgetStyles.Hidden ? 0 : 1);
            Sprite.Layer = SpriteLayers.EnvironmentMovingThings;

            ActiveDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 1));
            // Both decals point against the move direction.
            ActiveDecal.Rotation = moveDirection.Opposite();
            InactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(6, 1));
            InactiveDecal.Rotation = moveDirection.Opposite();
            SetDecal(InactiveDecal);
        }

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);
            _neutralPosition = new Point(x, y);
            _targetPosition = _neutralPosition.Offset(MoveDirection, 16);
        }

        protected override Directions GetDesiredDirection()
        {
            if (Activated)
            {
                // Positions are compared for exact pixel equality, so the block only stops when it
                // lands exactly on the target.
                if (Body.PositionPixel != _targetPosition)
                    return MoveDirection;
            }
            else if (Body.PositionPixel != _neutralPosition)
            {
                return MoveDirection.Opposite();
            }
            return Directions.None;
        }
    }
}
