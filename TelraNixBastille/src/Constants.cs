using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille
{
    // Use this class for details as to how many pixels things are in level coordinates.
    // If we need to change the size of the tiles, its important to look through the
    // source for the pixels to see what of those things contain constant values.
    static class Constants
    {
        // Story related stuff
        public const int MaxRoomsPerStage = 20;

        //  Pacing Values
        public const int WaitOnBlackTimeBetweenRooms = 45;
        public const int RegionFadeOutTime = 30;
        public const int QuitGameFadeTime = 30;
        public const int RoomFadeInTime = 20;
        public const int MusicFadeTime = 180;

        // Audio Constants
        const float MasterVolumeScale = 1.1f;
        /// <summary>
        /// Works out to 0.88 (1.0 * 0.8 * 1.1); MusicVolumeMax below comes to 0.66.
        /// </summary>
        public const float SfxVolumeMax = 1.0f * 0.8f * MasterVolumeScale;
        public const float MusicVolumeMax = 1.0f * 0.6f * MasterVolumeScale;

        // Map Scale
        public const int TileSize = 16;

        // Use this value to determine the maximum number of pushable item groups.
        public const int GroupIDMax = 7;

        // Panning coefficient to help keep sounds panned/centered
        public const float PanCoefficient = 0.75f;
        /// <summary>
        /// Pan values run from -1 to 1, so these bounds keep every sound partly in both speakers.
        /// </summary>
        public const float PanMinimum = -0.8f;
        public const float PanMaximum = 0.8f;
        
        // This value indicates how long to wait after leaving the visible region to die.
        public const int FallJumpForgivenessTime = 8;

        public const int SquishToleranceDistance = 8;

        public const int IntersectingDeathTime = 4;

        #region Creature things
        public const int DefaultCreatureWalkVelocityMax = 256;
        public const int DefaultCreatureWalkAcceleration = 48;
        public const int DefaultCreatureAirControlAcceleration = 16;
        public const float DefaultCreatureAirDragFriction = 0.85f;
        public const int DefaultCreatureJumpVelocity = 768;
        public const int DefaultCreatureAttackDelay = 45;
        #endregion

        #region Player
        public const int TeleportCooldownFrames = 5;
        #endregion

        #region Scarab
        public const int ScarabWalkSpeed = 256;
        public const float WarpSpeed = 12;
        public const int RocketScarabVelocity = 1104;        
        #endregion
        
        #region PUSH
        /// <summary>
        /// Larger than every other push force here; the next largest is PusherForceForward at 800.
        /// </summary>
        public const int ImmobilePushForce = 1000;

        /// <summary>
        /// Forward force exceeds rear force here and for the weak elevator.
        /// </summary>
        public const int PusherForceForward = 800;
        public const int PusherForceRear = 700;

        public const int BlockPushForce = 200;

        public const int WeakElevatorPushForceForward = 150;
        public const int WeakElevatorPushForceRear = 140;

        public const int RollingWheelPushForceForward = 50;
        #endregion

        #region Wheel
        public const int WheelStartingLife = 90;
        #endregion

        #region savegame/title screen/menues
        /// <summary>
        /// The legacy suffix is kept alongside the current one so older world files can still be
        /// named.
        /// </summary>
        public static readonly string WorldFilenameSuffixLegacy = ".World.xml";
        /// <summary>
        /// Use this to store world data (data about world structure)
        /// </summary>
        public static readonly string WorldFilenameSuffix = ".maaap";
        public static readonly string DefaultUserWorldTitle = "";
        public const int MaxSaveFileID = 4;

        public const int TitleScreenLogoFadeInTime = 30;
        public const int NewGameLogoFadeOutTime = 90;
        public const int IntroTextFadeTime = 180;
        public const int RoomTransitionTime = 25;
        
        public static readonly string StorageContainerName = "Escape Goat SaveGame";
        public static readonly string SettingsFileName = "Settings.xml";
        public static readonly string SaveFileSuffix = "save";

		/// <summary>
		/// Save data format version.
		/// </summary>
		public const int CurrentFileFormatVersion = 4;

        /// <summary>
        /// readonly fixes only the array reference; its elements can still be reassigned.
        /// </summary>
        public static readonly string[] SystemWorldsList = 
            new string[]{"Prison of Agnus", "All Intensive Purposes"};

        public static string SystemWorldsDataPathReadOnly = "Content/SystemWorlds/";
        public static string SystemWorldsDataPathReadWrite = 
            "../../../../BastilleContent/SystemWorlds/";
#endregion

#region level editor related stuff
        /// <summary>
        /// Verbatim string, so the trailing backslash is literal and needs no escaping.
        /// </summary>
        public static string CustomWorldsFolderName = @"CustomWorlds\";
#endregion

        #region Descriptions Yo
        public const float HeadBashRumbleStrength = 0.5f;
        public const int HeadBashRumbleTime = 8;
        #endregion
	
		// Environment
		public const int RoomWidthInTiles = 23;
        public const int RoomHeightInTiles = 14;
        /// <summary>
        /// 23 * 16 = 368 pixels wide; height is 14 * 16 = 224.
        /// </summary>
        public const int RoomWidthInPixels = RoomWidthInTiles * TileSize;
        public const int RoomHeightInPixels = RoomHeightInTiles * TileSize;


        public const int EditorWidthInTiles = 33;
        public const int EditorHeightInTiles = 21;
        /// <summary>
        /// 33 * 16 = 528 pixels wide; height is 21 * 16 = 336.
        /// </summary>
        public const int EditorWidthInPixels = EditorWidthInTiles * TileSize;
        public const int EditorHeightInPixels = EditorHeightInTiles * TileSize;

        public const float ScaleFactorExpanded = 3.2f; // only for 1090x670 or higher!
        /// <summary>
        /// The float cast must come before the division, or integer division would give 3456 / 1280
        /// = 2 instead of 2.7. Full works out to 3.0.
        /// </summary>
        public const float ScaleFactorFull = (float)3840 / 1280; // only for 1090x670 or higher!
        public const float ScaleFactorReduced = (float)3456 / 1280; // only for 1090x670 or higher!
        public const int SplashScreenTime = 120;

        public const int MapWidth_Legacy = 9;
        public const int MapHeight_Legacy = 5;
		public const int PlayerRespawnTime = 60;

        public const int PlayerDamageKnockbackVelocity = 256;
        public const int PlayerInvulnerabilityTime = 60;
        public const int PostTeleportStunTime = 5;

        public const bool CanModifySystemWorlds = false;

    }
}
