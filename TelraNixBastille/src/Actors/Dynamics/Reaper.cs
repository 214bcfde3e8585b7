/*
 * Implements an enemy that patrols and turns back at ledges until it sees a hero, then stops and
 * fires fireballs in its facing direction. MoveWithAI refreshes the sighting only when the seek
 * timer has run out, so the Raged state holds between checks. SetIntention counts the seek and
 * attack timers down to 0 after the base update.
 */
namespace TelraNix.Bastille.Actors.Dynamics
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using TelraNix.Bastille.Physics;

    internal partial class Reaper : Creature
    {
        #region Constructor

        public Reaper(Directions facing)
        {
            WalkVelocityMax = 64;
            WalkAcceleration = 4;
            AnimationTable[CreaturePoses.Walking] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 8,2,30));
            AnimationTable[CreaturePoses.Attacking] = GraphicsProvider.CreateCreatureSprite(new TileIndex(4, 8));
            AnimationTable[CreaturePoses.Idle] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 8));
            AnimationTable[CreaturePoses.Falling] = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 8));
            Sprite = AnimationTable[CreaturePoses.Idle];
            Facing = facing;
            // The initial flip is set here from the constructor's facing.
            Sprite.SpriteEffect = Facing == Directions.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            DynamicBody.AfterClip += DynamicBody_AfterClip;
            Faction = CreatureFactions.Foes;

            this.StarColor = Color.Red;
            // The explosion sound plays when the body is destroyed.
            Body.Destroyed += (s, e) => { SoundEffects.Explosion.Play(); };
        }

        #endregion Constructor

        #region AI

        protected override void MoveWithAI()
        {
                // The hero search runs only when the seek timer is 0 and then waits 10 frames;
                // Raged keeps its value in between.
                if (_foeSeekTimer <= 0)
                {
                    _foeSeekTimer = _foeSeekDelay;
                    var _foe = WorldService.GetHeroOnSamePlaneVisible(this);
                    if (_foe != null)
                    {
                        Raged = true;
                    }
                    else
                    {
                        Raged = false;
                    }

            }

            if (Raged)
            {
                // While raged, the Reaper stops horizontally and fires as often as the attack
                // timer allows.
                NeutralMovement(MovementAxis.Horizontal);
                TryShoot();
            }
            else
            {
                // While patrolling, it walks forward and turns at ledges through EnsureFooting.
                MoveForward();
                EnsureFooting();
            }
        }


        #endregion AI

        #region Updating

        public override void SetIntention()
        {
            base.SetIntention();

            if (--_attackTimer < 0)
            {
                _attackTimer = 0;
            }
            if (--_foeSeekTimer < 0)
            {
                _foeSeekTimer = 0;
            }
        }

        #endregion Updating



        /// <summary>
        /// When only one side of the feet is supported, brakes with horizontal friction 0.98 and
        /// turns to face the supported side, away from the drop.
        /// </summary>
        private void EnsureFooting()
        {
            FeetSupportedStatuses status =  DynamicBody.CollisionProvider.GetFeetSupportedStatus(DynamicBody);
            if (status == FeetSupportedStatuses.RightSupported || status == FeetSupportedStatuses.LeftSupported)
            {
                Body.ApplyFriction(MovementAxis.Horizontal, 0.98f);


                Facing = (status == FeetSupportedStatuses.RightSupported? Directions.Right : Directions.Left);
            }
        }

        #region Shooting



        /// <summary>
        /// Rate-limits fireballs: nothing happens while the attack timer is above 0. Otherwise the
        /// timer restarts at AttackDelay and one fireball fires.
        /// </summary>
        private void TryShoot()
        {
            if (_attackTimer > 0)
            {
                return;
            }

            _attackTimer = AttackDelay;
            ShootFireball();
        }

        /// <summary>
        /// Spawns a Fireball owned by this Reaper at its screen position, heading in its facing
        /// direction, and switches to the Attacking pose.
        /// </summary>
        private void ShootFireball()
        {
                SoundEffects.FireShot.Play();
                Pose = CreaturePoses.Attacking;
                var fireball = new Fireball(this, Facing);
                fireball.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
                WorldService.AddActor(fireball);
        }
        #endregion Shooting

        #region util

        private bool Raged = false;
        /// <summary>
        /// Frames between hero searches.
        /// </summary>
        private int _foeSeekDelay = 10;
        private int _foeSeekTimer;
        #endregion util
    }
}
