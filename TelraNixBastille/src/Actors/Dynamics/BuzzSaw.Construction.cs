/*
 * Builds a saw whose facing follows its spin: Counterclockwise faces Left and Clockwise faces
 * Right. A single auto-rotating sprite on the Sawblades layer fills every pose in the animation
 * table, so a change of pose never changes the image.
 */
using System;

namespace TelraNix.Bastille.Actors.Dynamics
{
    partial class BuzzSaw
    {
        /// <summary>
        /// A saw that rolls along floors, walls and ceilings, spinning one way.
        /// </summary>
        public BuzzSaw(RotationDirections rotation)
        {
            Body.Name = "BuzzSaw";
            Material = Actors.Material.Metal;
            Faction = CreatureFactions.Sawblades;
            Facing = rotation == RotationDirections.Counterclockwise ? Directions.Left : Directions.Right;

            var sprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(0, 7));
            sprite.AutoRotateDirection = rotation;
            sprite.AutoRotateFrameDelay = 2;
            sprite.Layer = SpriteLayers.Sawblades;
            foreach (CreaturePoses pose in Enum.GetValues(typeof(CreaturePoses)))
                AnimationTable[pose] = sprite;
            Sprite = sprite;
        }
    }
}
