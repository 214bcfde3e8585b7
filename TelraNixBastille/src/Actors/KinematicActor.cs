/*
 * Base for actors backed by a KinematicBody. It forwards bumps from moving bodies to the OnBumped
 * hook, destroys the actor on a bash when its material breaks with a headbutt, and reports whether
 * it can squish a dynamic actor.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// Only provides space for instantiation of the kinematic body for this base Actor.
    /// </summary>
    public abstract class KinematicActor : Actor
    {
        #region Properties (1) 

        public KinematicBody KinematicBody { get; private set; }

        #endregion Properties 

        #region Constructors (1) 

        protected KinematicActor(bool stationary, bool alwaysIgnoreCollisions, ClippingModes clippingMode)
            : base(new KinematicBody(stationary, alwaysIgnoreCollisions, clippingMode))
        {
            KinematicBody = Body as KinematicBody;
            // Bumps are forwarded only when the body collides and is not intangible to all;
            // otherwise OnBumped never fires.
            if (!alwaysIgnoreCollisions && clippingMode != ClippingModes.IntangibleToAll)
                KinematicBody.Bumped += KinematicBody_Bumped;
        }

        #endregion Constructors 

        #region Methods (6) 

        // Private Methods (1) 

        private void KinematicBody_Bumped(Body movingBody, Directions bumpDirection)
        {
            // Tag holds the owning actor set by the Actor constructor; a body with no actor tag
            // passes null.
            OnBumped(movingBody.Tag as Actor, bumpDirection);
        }

        // Protected Methods (1) 

        protected virtual void OnBumped(Actor bumpActor, Directions bumpDirection)
        {

        }

        // Public Methods (4) 

        public override void SetIntention()
        {
            
        }
        
        /// <summary>
        /// Among the shown materials, only Wood sets DestroyedWithHeadbutt.
        /// </summary>
        public virtual void OnBash(Actor basher, Directions bashDirection)
        {
            if (Material.DestroyedWithHeadbutt)
                Destroy();
        }

        protected bool IsKinematicBlockingMyArea()
        {
            return KinematicBody.CollisionProvider.IsBlockedByKinematic(KinematicBody);
        }

        /// <summary>
        /// The result depends only on this body's flags: massless or collision-ignoring kinematics
        /// never squish.
        /// </summary>
        public bool CanSquish(DynamicActor dynamicActor)
        {
            // This object has no weight in this system.
            if (KinematicBody.AlwaysIgnoreCollisions || KinematicBody.HasZeroMass)
                return false;

            return true;
        }

        #endregion Methods 
    }
}
