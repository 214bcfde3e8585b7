/*
 * Short-lived visual actor with a sprite and no gravity that counts its Life down by one each
 * SetIntention and destroys itself when it reaches zero.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors
{
    public class Particle : DynamicActor
    {
        public bool DoubleSize;

        public Particle(TileIndex index)
            : base(true, true)
        {
            Sprite = GraphicsProvider.CreateParticle(index);
            // By default the particle lives for one full run of its animation; SetLife can
            // override this, as the star particles do with 60.
            Life = index.AnimationTimeInFrames;
            Body.AffectedByGravity = false;
            Body.Name = "Particle";
        }

        public void SetLife(int life)
        {
            Life = life;
        }

        public override void SetIntention()
        {
            // Scale is reapplied every frame, so setting DoubleSize after spawning still takes
            // effect.
            Sprite.Scale = !DoubleSize ? 1 : 2;
            if ((Life = Life - 1) <= 0)
            {
                Destroy();
            }
        }
    }
}
