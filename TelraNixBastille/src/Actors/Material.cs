using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// This class defines how objects respond to their environment. Things that are metallic will probably
    /// not catch on fire, but might shock or conduct electricity. Organic materials may catch on fire.
    /// </summary>
    public abstract class Material
    {
        /// <summary>
        /// Subclasses may replace this to change which tile their debris uses.
        /// </summary>
        protected TileIndex DebrisIndex = new TileIndex(6, 7);

        protected Material()
        {

        }

        public bool Slippery { get; protected set; }
        public bool Indestructible { get; protected set; }
        public bool DestroyedWithHeadbutt { get; protected set; }

        /// <summary>
        /// By default a material takes no damage of any kind. Subclasses opt in per damage type.
        /// </summary>
        public virtual bool CanDamage(DamageTypes dmg)
        {
            return false;
        }

        public virtual void OnDestroyed(Actor hostActor)
        {

        }

        /// <summary>
        /// These instances are shared by every actor of that material. Any state they hold is
        /// therefore shared across actors too.
        /// </summary>
        public static readonly Material Plasma = new Plasma();
        public static readonly Material Metal = new Metal();
        public static readonly Material Ice = new Ice();
        public static readonly Material Flesh = new Flesh();
        public static readonly Material TNT = new TNT();
        public static readonly Material Wood = new Wood();
        public static readonly Material Stone = new Stone();

        /// <summary>
        /// The debris spins against its horizontal motion: counterclockwise when moving right,
        /// clockwise when moving left. A velocityX of zero spins clockwise.
        /// </summary>
        protected Debris SpawnDebris(Point pos, int velocityX, int velocityY)
        {
            Debris debris = new Debris(DebrisIndex);
            debris.WarpToScreenPosition(pos.X, pos.Y);
            debris.Body.SetVelocityVector(velocityX, velocityY);
            if (velocityX > 0)
                debris.Sprite.AutoRotateDirection = RotationDirections.Counterclockwise;
            else
                debris.Sprite.AutoRotateDirection = RotationDirections.Clockwise;

            debris.Sprite.AutoRotateFrameDelay = 1;
            return debris;
        }
    }
}
