using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// A cage drawn in front of a cell, over whatever moves behind it; nothing collides with it.
    /// </summary>
    class Shroud : KinematicActor
    {
        public Shroud(GadgetStyles style)
            : base(true, true, ClippingModes.IntangibleToAll)
        {
            Body.Name = "Shroud";
            Sprite = GraphicsProvider.CreateRegionTile(15, 1);
            Sprite.Layer = SpriteLayers.EnvironmentForeground;
            // A hidden style still builds the actor; only its sprite goes undrawn.
            Sprite.Invisible = style == GadgetStyles.Hidden;
        }
    }
}
