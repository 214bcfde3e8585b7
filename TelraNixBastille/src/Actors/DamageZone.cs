using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// Zone that tries to damage every actor it touches; by default it never expires and is not
    /// removed after a hit unless the hit succeeds.
    /// </summary>
    public abstract class DamageZone : DynamicActor
    {
        #region Readonly Fields

        public readonly DamageTypes DamageType;
        public readonly Actor Attacker;

        #endregion

        #region Fields (1)
        
        private readonly List<Actor> _damagedActors = new List<Actor>();
        
        private bool _limitedLife;

        /// <summary>
        /// If false, this actor will die after damaging one other actor. (Like a bullet.)
        /// </summary>
        public bool PersistentDamage = false;

        #endregion Fields

        /// <summary>
        /// Defaults to blast damage that ignores clipping.
        /// </summary>
        protected DamageZone(Actor attacker)
            : this(attacker, DamageTypes.Blast, true)
        {
        }

        protected DamageZone(Actor attacker, DamageTypes damageType, bool ignoreClipping)
            : base(false, false)
        {


            if (ignoreClipping)
            {
                DynamicBody.SuspendClipping = true;
            }
            else
            {
                // Only a zone that clips reports walls as intersections, so it can damage walls.
                DynamicBody.SuspendClipping = false;
                Body.Clipped += Body_Clipped;
            }

            DamageType = damageType;
            Attacker = attacker;

            // A life of zero means the zone never counts down.
            SetLifeTime(0);
            Body.SetDimensions(6, 6);
            Body.HasZeroMass = true;
            Body.Name = "DamageZone";
            Body.AffectedByGravity = false;
        }



        #region Methods (4) 

        // Protected Methods (1) 

        protected void SetLifeTime(int frames)
        {
            Life = frames;
            _limitedLife = frames != 0;
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            // A failed damage attempt leaves the zone alive.
            bool suc = collidedActor.TryDamage(this);
            // This zone is complete if it damaged a victim or is not persistent.
            if (suc && !PersistentDamage)
                Destroy();
        }

        private void Body_Clipped(Body body, KinematicBody wall, Directions direction)
          {
          // Walls with collision detection suspended are passed over.
          if (wall.SuspendCollisionDetection) 
              return;
          OnIntersection(wall.Tag as Actor);
          }

        // Public Methods (2) 

        /// <summary>
        /// Counts down the zone's limited life and destroys it when it runs out.
        /// </summary>
        public override void SetIntention()
        {
            if (_limitedLife)
            {
                // With SetLifeTime(3), Life goes 2, 1, 0, -1, so the zone is destroyed on the
                // fourth frame.
                Life--;
                if (Life < 0)
                    Destroy();
            }
        }

        #endregion Methods
    }
}
