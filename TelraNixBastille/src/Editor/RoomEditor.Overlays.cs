using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Gadgets;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille.Editor
{
    internal partial class RoomEditor
    {
        /// <summary>
        /// Marks a placed thing with the way it turns, or with its power group's colour.
        /// </summary>
        private void SetActorEditorOverlay(Actor actor)
        {
            // Actors without a ThingDef tag are left with whatever overlay they already had.
            var thing = actor.Tag as ThingDef;
            if (thing == null)
                return;

            // When a thing has both properties, the rotation marker wins over the group colour.
            if (thing.HasProperty(ThingProperties.Rotation))
                actor.EditorOverlaySprite = GraphicsProvider.CreateParticle(GetRotationOverlay(thing));
            else if (thing.HasProperty(ThingProperties.GroupID))
            {
                actor.EditorOverlaySprite = GraphicsProvider.CreateParticle(new TileIndex(7, 1));
                actor.EditorOverlaySprite.DrawColor = Gadget.GetColorForGroup(thing.GroupID);
            }
            else
                return;

            // Reached only when an overlay was just created above.
            actor.EditorOverlaySprite.Layer = SpriteLayers.EditorOverlay;
        }

        /// <summary>
        /// A story tablet's text was typed: the world keeps it under the tablet's instance ID.
        /// </summary>
        private void _propertiesEditor_StoryTabletTextChanged(int tabletInstanceID, string text)
        {
            StageLayout.MyWorld.SetStoryText(tabletInstanceID, text);
        }
    }
}
