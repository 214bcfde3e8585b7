using Microsoft.Xna.Framework;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
    /// <summary>
    /// A wall cell of the region's tileset: immovable and solid. Wooden walls break when dashed
    /// into; ice walls are slippery.
    /// </summary>
    class Wall : KinematicActor
    {
        public Wall(Material material, int tileX, int tileY)
            : base(true, false, ClippingModes.ClipsAllBodyTypes)
        {
            Body.Name = "Wall";
            Material = material;
            // Only ice walls get reduced friction; all other materials keep the body default.
            if (material == Material.Ice)
                KinematicBody.SurfaceFriction = Physics.Constants.SurfaceFrictionIce;
            Sprite = GraphicsProvider.CreateRegionTile(tileX, tileY);
            Sprite.Layer = SpriteLayers.EnvironmentWalls;
        }
    }

    /// <summary>
    /// A wall filling the half of its cell on one side.
    /// </summary>
    class HalfWall : Wall
    {
        public HalfWall(Directions side)
            : base(Material.Stone, 7, 0)
        {
            Body.Name = "HalfWall";
            // The sprite faces away from the filled side, as in TrapDoor.
            Sprite.Rotation = side.Opposite();
            bool horizontal = side == Directions.Left || side == Directions.Right;
            // Left or Right halves are 4 wide and 8 tall; Up or Down halves are 8 wide and 4 tall.
            // The obstruction rect is likewise 1 by 2 or 2 by 1 cells.
            Body.SetDimensions(horizontal ? 4 : 8, horizontal ? 8 : 4);
            KinematicBody.SetKinematicObstructionRect(0, 0, horizontal ? 1 : 2, horizontal ? 2 : 1);
            // Both offsets shift 4 toward the filled side, the map placement from (0,0) and the
            // tile from (8,8).
            OffsetWithinCellForMapPlacement = new Point(0, 0).Offset(side, 4);
            TileOffset = new Point(8, 8).Offset(side, 4);
        }
    }

    /// <summary>
    /// A picture of the tileset in front of or behind everything; nothing collides with it.
    /// </summary>
    class Decoration : KinematicActor
    {
        public Decoration(int style, bool foreground)
            : base(true, true, ClippingModes.IntangibleToAll)
        {
            Body.Name = "Decoration";
            // Foreground styles use columns from 0 and background from 4 on row 2. Example:
            // background style 1 is column 5, and foreground style 4 shares column 4 with
            // background style 0.
            Sprite = GraphicsProvider.CreateRegionTile((foreground ? 0 : 4) + style, 2);
            Sprite.Layer = foreground ? SpriteLayers.EnvironmentForegroundDecals : SpriteLayers.EnvironmentBackgroundDecals;
        }
    }

    /// <summary>
    /// A round TNT block: once dashed into or pushed it rolls on until blocked, and its fuse
    /// burns out after a while.
    /// </summary>
    class TntWheel : Block
    {
        public static readonly TileIndex ExplosionIndex = new TileIndex(0, 5, 7, 3);

        private int _fuseTimer;

        public TntWheel()
            : base(Material.TNT)
        {
            Body.Name = "TntWheel";
            // Replaces the crate-style TNT sprite the base constructor set.
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(2, 3));
        }

        public override void OnBash(Actor basher, Directions bashDirection)
        {
            // A bash lights the fuse only if it actually moved the wheel.
            if (KinematicBody.TryMove(bashDirection, 256))
                Light();
        }

        private void Light()
        {
            // Lighting never restarts a fuse already burning.
            if (_fuseTimer == 0)
                _fuseTimer = Constants.WheelStartingLife;
        }

        public override void SetIntention()
        {
            // Sideways forces are replaced every tick before the base applies its airborne values.
            KinematicBody.ForceCompass[Directions.Left] = Constants.RollingWheelPushForceForward;
            KinematicBody.ForceCompass[Directions.Right] = Constants.RollingWheelPushForceForward;
            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            // While moving it stays lit and keeps rolling on its inertia until a move is blocked.
            if (Inertia.IsMoving)
            {
                Light();
                if (KinematicBody.ReachedTargetX && !KinematicBody.TryMove(Inertia.Direction, Inertia.AbsoluteSpeed))
                    Inertia.Stop();
            }
            // When the fuse reaches zero the wheel is destroyed, which makes the TNT explode.
            if (_fuseTimer > 0 && --_fuseTimer == 0)
                Destroy();
            base.ValidateIntention();
        }
    }
}
