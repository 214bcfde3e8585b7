/*
 * Gives a pushable block a sprite chosen by its material, breaks a wooden block when a stone actor
 * lands on it fast enough, and adds TNT effects (directional fire, a large explosion particle, a
 * blast, debris and a sound) before the shared destruction logic runs.
 */
using TelraNix.Bastille.Physics;
using System.Linq;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Actors.Dynamics;

namespace TelraNix.Bastille.Actors.Kinematics
{
    /// <summary>
    /// A pushable block of stone, wood (a crate, broken by a headbutt or by a stone block
    /// falling on it) or TNT (explodes when destroyed).
    /// </summary>
    class Block : BlockBase
    {
        public Block(Material material) : base(ClippingModes.ClipsAllBodyTypes)
        {
            this.Material = material;
            // The name uses the runtime type name of the Material object, not which material it
            // is.
            this.Body.Name = Material.GetType().Name + "Block";

            if (Material == Material.Wood)
            {
                this.Sprite = GraphicsProvider.CreateSprite(CrateTile);
            }
            else if (Material == Material.TNT)
            {
                this.Sprite = GraphicsProvider.CreateSprite(TntTile);
            }
            else
            {
                // Stone, and any material other than wood or TNT, falls through to the brick tile.
                this.Sprite = GraphicsProvider.CreateSprite(BrickTile);
            }
        }

        // Actually damages blocks: a stone block falling hard onto a crate breaks it.
        protected override void OnBumped(Actor bumpActor, Directions bumpDirection)
        {
            // The null check comes before bumpActor is read; a stone actor moving at 500 or less
            // leaves the crate intact, while 501 breaks it.
            if (Material == Material.Wood && bumpDirection == Directions.Down && bumpActor != null &&
                bumpActor.Material == Material.Stone && bumpActor.Body.VelocityLastFrameY > 500)
            {
                Destroy();
            }
        }

        private static readonly TileIndex BrickTile = new TileIndex(0, 7);
        private static readonly TileIndex CrateTile = new TileIndex(4, 7);
        private static readonly TileIndex TntTile = new TileIndex(1, 3);

        protected override void OnDestroyed()
        {
            if (Material == Material.TNT)
            {
                // Depends on North through East being consecutive enum values, so one explosion is
                // made per value in that range.
                for (Directions direction = Directions.North; direction <= Directions.East; direction++)
                {
                    var fireExplosion = new FireExplosion(this, direction);
                    fireExplosion.WarpToMyPosition(this);
                    WorldService.AddActor(fireExplosion);
                }

                var explosion = new Particle(TntWheel.ExplosionIndex);
                explosion.WarpToScreenPosition(this.Body.XScreenPixels, this.Body.YScreenPixels);
                explosion.DoubleSize = true;
                WorldService.AddActor(explosion);

                this.Body.CollisionProvider.Blast(this.KinematicBody);

                // Debris goes out symmetrically: two pieces left and two right, one of each pair
                // with a larger negative vertical value.
                this.SpawnDebris(-256, -384);
                this.SpawnDebris(-256, +128);
                this.SpawnDebris(+256, -384);
                this.SpawnDebris(+256, +128);

                SoundEffects.Explosion.Play();
            }
            // Runs for every material, after any TNT effects.
            base.OnDestroyed();
        }
    }
}
