/*
 * Drives a gargoyle that spits fireballs at a fixed interval while awake. Being awake depends on
 * relay power and the switch mode, and the same test picks the sprite and decal on every graphics
 * update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;
namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class Gargoyle : Gadget
    {
        /// <summary>
        /// Calls between fireballs for each fire speed; for example, Normal fires once every 60
        /// SetIntention calls.
        /// </summary>
        static Dictionary<MoveSpeeds, int> FireIntervalTable = new Dictionary<MoveSpeeds, int>()
        {
            {MoveSpeeds.VerySlow, 240},
            {MoveSpeeds.Slow, 120},
            {MoveSpeeds.Normal, 60},
            {MoveSpeeds.Fast, 30},
            {MoveSpeeds.VeryFast, 15}
        };

        private readonly Sprite AwakeSprite;
        private readonly Sprite AsleepSprite;
        private readonly Sprite AwakeDecal;
        private readonly Sprite AsleepDecal;

        private readonly Directions FacingDirection;
        private readonly SwitchModes SwitchMode;
        private readonly MoveSpeeds FireSpeed;

        private int _fireTimer;

        private bool Awake 
        {
            get {
                // == binds before ^, so the gargoyle is awake when powered in a mode other than
                // Off, or unpowered in Off mode.
                return this.Relay.HasPower ^ SwitchMode == SwitchModes.Off;
            }
        }

        public override void SetIntention()
        {
            // The timer also runs down while asleep, so waking after it has reached 0 fires at
            // once.
            if ((_fireTimer -= 1) < 0)
                _fireTimer = 0;
            if (Awake && _fireTimer == 0)
            {
                _fireTimer = FireIntervalTable[FireSpeed];
                SpawnFireball();
            }
        }

        public override void UpdateGraphics()
        {
            this.Sprite = Awake ? AwakeSprite : AsleepSprite;
            this.SetDecal(Awake ? AwakeDecal : AsleepDecal);
            base.UpdateGraphics();
        }
    }
}
