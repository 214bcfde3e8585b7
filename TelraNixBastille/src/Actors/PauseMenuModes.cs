using TelraNix.Engine.Math;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// The context of the pause menu, depending on what part of the game we're in.
    /// </summary>
    public enum PauseMenuModes
    {
        /// <summary> The area of the Introductory level, before the Hub is opened. </summary>
        IntroLevel,
        /// <summary> Pause menu in the Hub, with all features accessible. </summary>
        Hub,
        /// <summary> Pause menu in any Subregion, with restricted features. </summary>
        Subregion,
        /// <summary> Usage of the custom-level "Block Panel", which lets you create new levels. </summary>
        UserEditing
    }
}
