/*
 * Base for actors that move under physics; it builds a DynamicBody from the two ignore flags and
 * keeps a typed reference to it for subclasses.
 */
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    public abstract class DynamicActor : Actor
    {
        #region Constructors (1) 

        protected DynamicActor(bool alwaysIgnoreClipping, bool alwaysIgnoreCollisions)
            : base(new DynamicBody(alwaysIgnoreClipping, alwaysIgnoreCollisions))
        {
            DynamicBody = Body as DynamicBody;
        }

        #endregion Constructors 

        #region Properties (1) 

        public DynamicBody DynamicBody { get; private set; }

        #endregion Properties 
    }
}
