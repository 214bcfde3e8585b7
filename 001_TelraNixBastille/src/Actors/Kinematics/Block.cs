using System.Linq;
using TelraNix.Engine;
using TelraNix.Bastille.Actors.Dynamics;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class Block : KinematicActor
    {
        public Block(Materials material) : base(BodyTypes.Solid)
        {
            this.Material = material;

            this.Body.AffectedByGravity = true;
            this.Body.Name = Material.ToString() + "Block";

            switch (Material)
            {
                case Materials.Brick:
                    this.Sprite = GraphicsProvider.CreateSprite(BrickTile);
                    this.KinematicBody.SetPushForce(200);
                    this.KinematicBody.IgnoreIntersections = false;
                    break;

                case Materials.Wood:
                    this.Sprite = GraphicsProvider.CreateSprite(CrateTile);
                    this.KinematicBody.SetPushForce(100);
                    this.KinematicBody.Bumped += WoodenCrateKinematicBody_Bumped;
                    this.KinematicBody.IgnoreIntersections = false;
                    break;

                case Materials.Ice:
                    this.KinematicBody.SurfaceFriction = 0.97f;
                    this.Sprite = GraphicsProvider.CreateSprite(IceTile);
                    this.KinematicBody.SetPushForce(200);
                    this.KinematicBody.IgnoreIntersections = false;
                    break;

                case Materials.Tnt:
                    this.Sprite = GraphicsProvider.CreateSprite(TntTile);
                    this.KinematicBody.SetPushForce(200);
                    this.KinematicBody.IgnoreIntersections = false;
                    break;

                case Materials.Plasma:
                    this.Sprite = GraphicsProvider.CreateSprite(PlasmaTile);
                    this.KinematicBody.SetPushForce(100);
                    this.Body.IgnoreIntersections = true;
                    this.Body.DoNotClipDynamics = true;
                    this.KinematicBody.KinematicClippingMode = ClippingModes.AirBlock;
                    break;
            }
        }

        // Actually damages blocks, which is sort of cheating since currently situations are thought of
        // from the perspective of the mover (who is damaged), so you might not expect that by bumping 
        // into THIS block, bad things are going to happen to the mover -> and in this case it's fatal.
        public static void WoodenCrateKinematicBody_Bumped(Body movingBody, Body collidedBody, Directions direction)
        {
            if (direction == Directions.Up)
            {
                Block collidedBlock = collidedBody.Tag as Block;
                if (collidedBlock != null && collidedBlock.Material == Materials.Brick && collidedBody.VelocityLastFrameY > 500)
                {
                    (movingBody.Tag as Actor).Destroy();
                }
            }
        }


        private int _slidingVelocity = 0;
        public override void Bash(Actor basher, Directions bashDirection)
        {
            if (Material == Materials.Wood)
            {
                this.Damage(DamageTypes.CrushBlock);
            }
            else if (Material == Materials.Ice)
            {
                this.KinematicBody.TryMove(bashDirection, 256);
            }
        }

        private bool _inFreeFall;

        public override void SetIntention()
        {
            if (KinematicBody.IsSupported && this.KinematicBody.AffectedByGravity)
            {
                // We establish a sort of virtual transaction to prevent mid air transactions.
                if (_inFreeFall && this.KinematicBody.SupportingBody.MovementSinceLastFrame.Y < this.KinematicBody.MovementSinceLastFrame.Y)
                {
                    LocalExtensions.Play(SoundEffects.RockThud);
                }
                _inFreeFall = false;
            }
            else if (this.KinematicBody.VelocityY > 0)
            {
                _inFreeFall = true;
            }
            

            if (Material != Materials.Ice)
            {

                if (KinematicBody.SupportingBody != null)
                {
                    Actor support = KinematicBody.SupportingBody.Tag as Actor;
                    if (support.Material == Materials.Ice)
                    {
                        if (KinematicBody.VelocityX != 0)
                        {
                            _slidingVelocity = KinematicBody.VelocityX;
                        }
                    }
                    else
                    {
                        _slidingVelocity = 0;
                    }
                }
                else
                {
                    _slidingVelocity = 0;
                }
                
            }
            else /*if ice*/
            {
                if (KinematicBody.IsSupported && KinematicBody.VelocityX != 0)
                {
                    _slidingVelocity = KinematicBody.VelocityX;
                }
                
            }
            

            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            if (_slidingVelocity > 0)
            {
                if (KinematicBody.ReachedTargetX)
                {
                    if (KinematicBody.GetSupportingBody() == null)
                    {
                        _slidingVelocity = 0;  //Falls off
                    }
                    else
                    {
                        KinematicBody.TryMove(Directions.East, _slidingVelocity);
                    }
                }
                if (this.KinematicBody.VelocityHaltedX)
                {
                    _slidingVelocity = 0;
                }
            }
            else if (_slidingVelocity < 0)
            {
                if (KinematicBody.ReachedTargetX)
                {
                    if (KinematicBody.GetSupportingBody() == null)
                    {
                        _slidingVelocity = 0;
                    }
                    else
                    {
                        KinematicBody.TryMove(Directions.West, -_slidingVelocity);
                    }
                }
                if (this.KinematicBody.VelocityHaltedX)
                {
                    _slidingVelocity = 0;
                }


            }
            base.ValidateIntention();
        }

        private static readonly TileIndex BrickTile = new TileIndex(0, 7);
        private static readonly TileIndex CrateTile = new TileIndex(4, 7);
        private static readonly TileIndex IceTile = new TileIndex(1, 7);
        private static readonly TileIndex TntTile = new TileIndex(1, 3);
        private static readonly TileIndex PlasmaTile = new TileIndex(5, 6, 3, 6);

        protected override void OnDestroyed()
        {
            if (Material == Materials.Wood)
            {
                LocalExtensions.Play(SoundEffects.Woodbreak);
                this.SpawnDebris(Material);
            }
            else if (Material == Materials.Tnt)
            {
                for (Directions direction = Directions.North; direction <= Directions.East; direction++)
                {
                    var t = new FireExplosion(this, direction);
                    t.WarpToMyPosition(this);
                    WorldService.AddActor(t);
                }

                var e = new Particle(TntWheel.ExplosionIndex);
                e.WarpToScreenPosition(this.Body.XScreenPixels, this.Body.YScreenPixels);
                e.DoubleSize = true;
                WorldService.AddActor(e);

                this.Body.CollisionProvider.Blast(this.Body);

                this.SpawnDebris(-256, -384);
                this.SpawnDebris(-256, +128);
                this.SpawnDebris(+256, -384);
                this.SpawnDebris(+256, +128);

                LocalExtensions.Play(SoundEffects.Explosion);
            }
            base.OnDestroyed();
        }

        public override void Damage(DamageZone dmg)
        {
            if (DamageZone.IsDamagedBy(dmg.DamageType, this))
            {
                if (--this.Life < 0)
                {
                    this.Destroy();
                }
            }
        }

    }
}
