/*
 * Electricity damage zone with no setup of its own beyond the base constructor.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class Spark : DamageZone
    {
        public Spark(Actor attacker)
            : base(attacker, DamageTypes.Electricity, true)
        {
                                         
        }
    }
}
