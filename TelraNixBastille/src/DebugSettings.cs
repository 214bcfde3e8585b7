namespace TelraNix.Bastille
{
    /// <summary>
    /// These are hard-coded constants that change behavior in the game, mostly for debugging.
    /// These shouldn't be opened up in user settings.
    /// </summary>
    static class DebugSettings
    {
        // This will highlight the kinematic area of creatures when ticked.
        public static readonly bool DrawKinematicArea = false;

        /// <summary>
        /// Unlike DrawKinematicArea these are not readonly, so they can be changed at run time.
        /// </summary>
        public static bool MusicEnabled = true;
        public static bool SfxEnabled = true;
        public static bool ShowFullDebugSidebar = false;
        public static bool AllowSkipLevelInPauseMenu = false;
    }
}
