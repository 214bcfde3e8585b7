/*
 * A stationary turret that, while awake, spawns a Fireball toward FacingDirection once per
 * cooldown and shows an awake or asleep sprite to match. The constructor orients both sprites and
 * picks the first one. Awake combines relay power with the switch mode and is read by both
 * SetIntention and UpdateGraphics, so firing and appearance agree. _fireTimer carries the cooldown
 * from call to call.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace TelraNix.Bastille.Actors.Kinematics
{
    internal class Gargoyle : PoweredActor
    {
        private readonly Sprite AwakeSprite;
        private readonly Sprite AsleepSprite;
        private readonly Sprite AwakeDecal;
        private readonly Sprite AsleepDecal;
        private readonly Directions FacingDirection;
        private readonly SwitchModes SwitchMode;
        private readonly MoveSpeeds FireSpeed;

        /// <summary>
        /// Cooldown, counted in SetIntention calls, keyed by FireSpeed. A FireSpeed missing from
        /// this table makes the lookup in SetIntention throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<MoveSpeeds, int> FireIntervalTable = new Dictionary<MoveSpeeds, int>
        {
            {MoveSpeeds.Slow, 240},
            {MoveSpeeds.Medium, 120},
            {MoveSpeeds.Fast, 60},
            {MoveSpeeds.DoNotMove, 30},
            {MoveSpeeds.ZippyGrym, 15},
        };

        public Gargoyle(int groupID, Directions facingDirection, SwitchModes switchMode, MoveSpeeds fireSpeed)
            : base(BodyTypes.FourWayStatic, groupID)
        {
            FireSpeed = fireSpeed;
            SwitchMode = switchMode;
            FacingDirection = facingDirection;
            AwakeSprite = GraphicsProvider.CreateSprite(new TileIndex(6, 5));
            AsleepSprite = GraphicsProvider.CreateSprite(new TileIndex(4, 5));

            // Both sprites get the same transform: Left mirrors, Up rotates to Right, Down rotates
            // and mirrors, and Right keeps the tiles as drawn.
            switch (FacingDirection)
            {
                case Directions.Left:
                    AwakeSprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                    AsleepSprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                    break;

                case Directions.Up:
                    AwakeSprite.Rotation = Directions.Right;
                    AsleepSprite.Rotation = Directions.Right;
                    break;

                case Directions.Down:
                    AwakeSprite.Rotation = Directions.Right;
                    AsleepSprite.Rotation = Directions.Right;
                    AwakeSprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                    AsleepSprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                    break;
            }

            // Sprite shown until UpdateGraphics first runs: an On gargoyle starts asleep and any
            // other mode starts awake.
            if (SwitchMode == SwitchModes.On)
                Sprite = AsleepSprite;
            else
                Sprite = AwakeSprite;

            SetHalfObstruction(FacingDirection.Opposite());
            _fireTimer = 0;
        }

        private bool Awake
        {
            // The XOR inverts the relay: for SwitchModes.Off, Awake is true while the relay has no
            // power, and for any other mode it follows HasPower.
            get { return Relay.HasPower ^ (SwitchMode == SwitchModes.Off); }
        }

        private int _fireTimer;
        private void SpawnFireball()
        {
            Point position = Body.PositionPixel.Offset(FacingDirection, 10);
            Fireball fire = new Fireball(this, FacingDirection);
            fire.WarpToScreenPosition(position.X, position.Y);
            WorldService.AddActor(fire);

            Sounds.Play(SoundEffects.FireShot);
        }

        public override void SetIntention()
        {
            // Counts down once per call and stops at zero, so a gargoyle that wakes with the timer
            // at 0 fires on that same call. At Medium the timer is set to 120 and reaches 0 again
            // 120 calls later.
            if (--_fireTimer < 0) _fireTimer = 0;

            if (Awake && _fireTimer == 0)
            {
                _fireTimer = FireIntervalTable[FireSpeed];
                SpawnFireball();
            }
        }

        public override void UpdateGraphics()
        {
            Sprite = Awake ? AwakeSprite : AsleepSprite;
            base.UpdateGraphics();
        }
    }
}
