/*
 * Concrete materials that decide, through CanDamage, which damage types hurt an actor in
 * TryDamage, plus flags for slipperiness, indestructibility and headbutt breaking. Plasma, Ice and
 * Stone keep the base CanDamage of false, so they ignore all damage.
 */
namespace TelraNix.Bastille.Actors
{
    class Metal : Material
    {
        public Metal()
        {
        }

        public override bool CanDamage(DamageTypes dmg)
        {
            // Only blast damage counts; TNT uses the same rule.
            return dmg == DamageTypes.Blast;
        }
    }

    class Ice : Material
    {
        public Ice()
        {
            Slippery = true;
        }

    }

    class Flesh : Material
    {
        public Flesh()
        {
        }

        public override bool CanDamage(DamageTypes dmg)
        {
            // It's instantaneous death always.
            return true;
        }
    }

    class TNT : Material
    {
        public TNT()
        {
        }

        public override bool CanDamage(DamageTypes dmg)
        {
            return dmg == DamageTypes.Blast;
        }
    }

    class Wood : Material
    {
        public Wood()
        {
            DestroyedWithHeadbutt = true;
        }

        public override bool CanDamage(DamageTypes dmg)
        {
            // Wood doesn't conduct.
            return dmg != DamageTypes.Electricity;
        }

        /// <summary>
        /// Plays the break sound and adds four debris pieces at the actor's screen position. Two
        /// move left and two move right (x of -256 and 256), with vertical speeds of -384 and 128.
        /// The host actor's WorldService must be set.
        /// </summary>
        public override void OnDestroyed(Actor hostActor)
        {
            SoundEffects.Woodbreak.Play();

            // It has broken apart.
            hostActor.WorldService.AddActor(SpawnDebris(hostActor.ScreenPosition, -256, -384));
            hostActor.WorldService.AddActor(SpawnDebris(hostActor.ScreenPosition, -256, 128));
            hostActor.WorldService.AddActor(SpawnDebris(hostActor.ScreenPosition, 256, -384));
            hostActor.WorldService.AddActor(SpawnDebris(hostActor.ScreenPosition, 256, 128));
        }
    }

    class Plasma : Material
    {
        public Plasma()
        {
        }
    }

    class Stone : Material
    {
        public Stone()
        {
            // Only the flag is set here; damage is still refused by the base CanDamage.
            Indestructible = true;
        }
    }
}
