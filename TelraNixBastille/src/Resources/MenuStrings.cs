/*
 * Looks up the menu and editor texts by key for the language chosen in the static Culture. Each
 * property passes its own name, as a string key, and the shared Culture to one static
 * ResourceManager, and returns what it finds. Nothing is cached here: every read is a fresh
 * lookup, so a new Culture shows in the next text read. If Culture is left null, ResourceManager
 * uses the calling thread's CurrentUICulture.
 */
using System.Globalization;
using System.Resources;

namespace TelraNix.Bastille
{
    /// <summary>
    /// The texts of the menus and the editor, from MenuStrings.resx and its translations.
    /// </summary>
    internal class MenuStrings
    {
        /// <summary>
        /// The base name must match the manifest name of the embedded neutral resources. If it does
        /// not, a lookup throws MissingManifestResourceException at the first property read, not
        /// here. ResourceManager loads each culture's resource set on first use and caches it, so
        /// only the first read per language pays the loading cost.
        /// </summary>
        public static readonly ResourceManager ResourceManager = new ResourceManager("TelraNix.Bastille.MenuStrings", typeof(MenuStrings).Assembly);

        /// <summary>
        /// This is shared by every property of this class and by every thread. StoryStrings keeps a
        /// Culture of its own, so changing the game's language means setting both, or the story
        /// stays in the old one. Setting this does not load anything; the next property read looks
        /// up the text in the new culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Every getter uses its own property name as the key, so renaming a property leaves the
        /// key unchanged. A key that exists in no resource set is not a compile error: the getter
        /// returns null. To add a text, add the same key to the neutral resx and to its
        /// translations.
        /// </summary>
        public static string AddAt
        {
            // For a specific culture such as fr-CA, GetString falls back to fr and then to the
            // neutral resources. A translation that lacks a key therefore still shows the neutral
            // text rather than null.
            get { return ResourceManager.GetString("AddAt", Culture); }
        }

        public static string AddRoom
        {
            get { return ResourceManager.GetString("AddRoom", Culture); }
        }

        public static string BackToRoomEditor
        {
            get { return ResourceManager.GetString("BackToRoomEditor", Culture); }
        }

        public static string BackToStageLayout
        {
            get { return ResourceManager.GetString("BackToStageLayout", Culture); }
        }

        public static string ChangeMusic
        {
            get { return ResourceManager.GetString("ChangeMusic", Culture); }
        }

        public static string ChangeThingToAdd
        {
            get { return ResourceManager.GetString("ChangeThingToAdd", Culture); }
        }

        public static string ChangeTileset
        {
            get { return ResourceManager.GetString("ChangeTileset", Culture); }
        }

        public static string Copy
        {
            get { return ResourceManager.GetString("Copy", Culture); }
        }

        public static string CrashLogSavedTo
        {
            get { return ResourceManager.GetString("CrashLogSavedTo", Culture); }
        }

        public static string DeleteRoom
        {
            get { return ResourceManager.GetString("DeleteRoom", Culture); }
        }

        public static string Direction
        {
            get { return ResourceManager.GetString("Direction", Culture); }
        }

        public static string Display
        {
            get { return ResourceManager.GetString("Display", Culture); }
        }

        public static string DisplayMode
        {
            get { return ResourceManager.GetString("DisplayMode", Culture); }
        }

        public static string Down
        {
            get { return ResourceManager.GetString("Down", Culture); }
        }

        public static string DuplicateRoom
        {
            get { return ResourceManager.GetString("DuplicateRoom", Culture); }
        }

        public static string EditProperties
        {
            get { return ResourceManager.GetString("EditProperties", Culture); }
        }

        public static string EditRoom
        {
            get { return ResourceManager.GetString("EditRoom", Culture); }
        }

        public static string EditingRoomNumber
        {
            get { return ResourceManager.GetString("EditingRoomNumber", Culture); }
        }

        public static string EditingThing
        {
            get { return ResourceManager.GetString("EditingThing", Culture); }
        }

        public static string Fullscreen
        {
            get { return ResourceManager.GetString("Fullscreen", Culture); }
        }

        public static string FullscreenExpanded
        {
            get { return ResourceManager.GetString("FullscreenExpanded", Culture); }
        }

        public static string InvalidKey
        {
            get { return ResourceManager.GetString("InvalidKey", Culture); }
        }

        public static string KeyboardControls
        {
            get { return ResourceManager.GetString("KeyboardControls", Culture); }
        }

        /// <summary>
        /// The label is read in whatever Culture holds at that moment. Once a language choice sets
        /// Culture, this label itself appears in the new language on the next read, without any
        /// reload.
        /// </summary>
        public static string Language
        {
            get { return ResourceManager.GetString("Language", Culture); }
        }

        public static string MagicHatObtained
        {
            get { return ResourceManager.GetString("MagicHatObtained", Culture); }
        }

        public static string MenuBack
        {
            get { return ResourceManager.GetString("MenuBack", Culture); }
        }

        public static string MenuSave
        {
            get { return ResourceManager.GetString("MenuSave", Culture); }
        }

        public static string MusicVolume
        {
            get { return ResourceManager.GetString("MusicVolume", Culture); }
        }

        public static string Of
        {
            get { return ResourceManager.GetString("Of", Culture); }
        }

        public static string PowerGroup
        {
            get { return ResourceManager.GetString("PowerGroup", Culture); }
        }

        public static string PressEnterToRemapKey
        {
            get { return ResourceManager.GetString("PressEnterToRemapKey", Culture); }
        }

        public static string PressNewKey
        {
            get { return ResourceManager.GetString("PressNewKey", Culture); }
        }

        public static string ReallyRestoreSettings
        {
            get { return ResourceManager.GetString("ReallyRestoreSettings", Culture); }
        }

        public static string RelocateRoom
        {
            get { return ResourceManager.GetString("RelocateRoom", Culture); }
        }

        public static string RenameRegion
        {
            get { return ResourceManager.GetString("RenameRegion", Culture); }
        }

        public static string RequiredToOpen
        {
            get { return ResourceManager.GetString("RequiredToOpen", Culture); }
        }

        public static string RestoreToDefault
        {
            get { return ResourceManager.GetString("RestoreToDefault", Culture); }
        }

        public static string RoomNumber
        {
            get { return ResourceManager.GetString("RoomNumber", Culture); }
        }

        public static string RoomSelected
        {
            get { return ResourceManager.GetString("RoomSelected", Culture); }
        }

        public static string Rotation
        {
            get { return ResourceManager.GetString("Rotation", Culture); }
        }

        public static string SelectRoom
        {
            get { return ResourceManager.GetString("SelectRoom", Culture); }
        }

        public static string SetStartPosition
        {
            get { return ResourceManager.GetString("SetStartPosition", Culture); }
        }

        /// <summary>
        /// The properties run in ordinal order of their keys: SetStartPosition comes before
        /// Settings because uppercase 'S' sorts below 't'.
        /// </summary>
        public static string Settings
        {
            get { return ResourceManager.GetString("Settings", Culture); }
        }

        public static string SoundEffectsVolume
        {
            get { return ResourceManager.GetString("SoundEffectsVolume", Culture); }
        }

        public static string Speed
        {
            get { return ResourceManager.GetString("Speed", Culture); }
        }

        public static string StageLayout
        {
            get { return ResourceManager.GetString("StageLayout", Culture); }
        }

        public static string StagesCleared
        {
            get { return ResourceManager.GetString("StagesCleared", Culture); }
        }

        public static string Style
        {
            get { return ResourceManager.GetString("Style", Culture); }
        }

        public static string SwitchMode
        {
            get { return ResourceManager.GetString("SwitchMode", Culture); }
        }

        public static string ToStage
        {
            get { return ResourceManager.GetString("ToStage", Culture); }
        }

        public static string Up
        {
            get { return ResourceManager.GetString("Up", Culture); }
        }

        public static string Volume
        {
            get { return ResourceManager.GetString("Volume", Culture); }
        }

        public static string Windowed
        {
            get { return ResourceManager.GetString("Windowed", Culture); }
        }

        public static string WindowedReduced
        {
            get { return ResourceManager.GetString("WindowedReduced", Culture); }
        }

        public static string WorldEditor
        {
            get { return ResourceManager.GetString("WorldEditor", Culture); }
        }

        public static string XboxControllerConnected
        {
            get { return ResourceManager.GetString("XboxControllerConnected", Culture); }
        }

        public static string XboxControllerNotConnected
        {
            get { return ResourceManager.GetString("XboxControllerNotConnected", Culture); }
        }
    }
}
