/*
 * Builds a wall head that faces one way and fires along that way, and spawns its fireballs. The
 * constructor makes four sprites: awake and asleep bodies plus awake and asleep decals. Each is
 * turned to face the chosen direction, and the gargoyle starts with the asleep body showing.
 * SpawnFireball creates a Fireball owned by this gargoyle, places it 10 pixels ahead of the body
 * in the facing direction, adds it to the world and plays the shot sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class Gargoyle
    {
        /// <summary>
        /// A head in the wall that spits fireballs one way while awake.
        /// </summary>
        public Gargoyle(int groupID, Directions facingDirection, SwitchModes switchMode, MoveSpeeds fireSpeed, GadgetStyles style)
            : base(true, false, ClippingModes.ClipsAllBodyTypes, groupID, style)
        {
            Body.Name = "Gargoyle";
            FireSpeed = fireSpeed;
            SwitchMode = switchMode;
            FacingDirection = facingDirection;
            AwakeSprite = GraphicsProvider.CreateSprite(new TileIndex(6, 5));
            AsleepSprite = GraphicsProvider.CreateSprite(new TileIndex(4, 5));
            AwakeDecal = GraphicsProvider.CreateSprite(new TileIndex(7, 5));
            AsleepDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 5));

            foreach (var sprite in new[] { AwakeSprite, AsleepSprite, AwakeDecal, AsleepDecal })
            {
                // Right has no case, so the tiles are used as drawn; Up rotates them, and Down
                // rotates them and also flips them.
                switch (FacingDirection)
                {
                    case Directions.Left:
                        sprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                        break;
                    case Directions.Up:
                        sprite.Rotation = Directions.Right;
                        break;
                    case Directions.Down:
                        sprite.Rotation = Directions.Right;
                        sprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                        break;
                }
            }
            // The gargoyle starts asleep.
            Sprite = AsleepSprite;
        }

        private void SpawnFireball()
        {
            Point position = Body.PositionPixel.Offset(FacingDirection, 10);
            var fire = new Fireball(this, FacingDirection);
            fire.WarpToScreenPosition(position.X, position.Y);
            WorldService.AddActor(fire);
            SoundEffects.FireShot.Play();
        }
    }
}
