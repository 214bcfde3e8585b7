using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille
{
	public enum RoomProgressionStates
	{
		Undiscovered,
		Discovered,
		PersistentSwitchActivated,
	}

	public enum RegionTypes
	{
		Intro = 0,
		Stage1 = 1,
		Stage2 = 2,
		Stage3 = 3,
		Stage4 = 4,
		Stage5 = 5,
		Stage6 = 6,
		Stage7 = 7,
		Stage8 = 8,
		FinalStage = 9,
		MainHub = 10,
		/// <summary>
		/// None and TOTAL_COUNT share 11, so turning 11 back into a name can give either; regions 0
		/// to 10 are the 11 real ones.
		/// </summary>
		None = 11,
		TOTAL_COUNT = 11,
	}

	public enum SwitchModes
	{
		DoNothing,
		On,
		Off,
	}

	public enum RailTypes
	{
		Straight,
		Terminal,
		Cross,
		ElbowLeft, //NOTE: left and right are odd.   Left corresponds to a ramp going up to the right, or a rightside roof.  "Direction" is interperted differently
		ElbowRight,//NOTE: left and right are odd.   Right corresponds to a ramp going up to the left, or a leftside roof
	}

	public enum ScarabSpawnTypes
	{
		WalkForward,
		Sleeping,
		RocketUpward,
	}

	/// <summary>
	/// The world editor copies every value here when it replaces a room, so a new layer is copied
	/// along.
	/// </summary>
	public enum RoomLayers
	{
		Main,
		Backdrop,
	}

	public enum SkillButtons
	{
		X,
		Y,
		B,
	}

	public enum SoundEffects
	{
		None,
		Tap,
		ArcConnect,
		ArcDisconnect,
		BoneRattle,
		DoorOpen,
		Explosion,
		FireShot,
		Jump,
		Land,
		PlankUp,
		PlankDown,
		Razz,
		RockThud,
		StoneMoveStart,
		StoneMoveEnd,
		ItemGet,
		PlayerDie,
		Warp,
		Recall,
		Dash,
		Boing,
		Squeak,
		ButtonDown,
		ButtonUp,
		CursorSelect,
		CursorMove,
		GameStart,
		Tablet,
		SheepWake,
		Skull,
		PowerOn,
		PowerOff,
		Woodbreak,
		TelraNixLogo,
		Machinery_LP,
		MagicHat,
		KeyPickup,
		KeyHitDoor,
		ElevatorStart,
		ElevatorStop,
		TimerReset,
		TimerStart,
		Mousey,
		Saw_LP,
	}

	public enum Songs
	{
		NONE,
		Silence,
		Royalty,
		DistantCalling,
		SlumberingSheep,
		Entryway,
		Machinery,
		NewSurroundings,
		WishesAndTruth,
		SecretGears,
		Credits,
		/// <summary>
		/// Song IDs run 1 to 10 when cycled in the editor, so NONE is never picked and Credits
		/// wraps to Silence.
		/// </summary>
		MAX = Credits,
	}

	public enum SpriteLayers
	{
		FaderOverlay,
		UICursor,
		UIText,
		UITextShadow,
		UIGraphics,
		UIBackdrop,
		ActionOverlay,
		ActionFader,
		EditorOverlay,
		Particles,
		Debris,
		EnvironmentForegroundDecals,
		EnvironmentForeground,
		Player,
		Creatures,
		EnvironmentMovingThingDecals,
		EnvironmentMovingThings,
		EnvironmentWalls,
		Tickers,
		EnvironmentButtonDecals,
		EnvironmentButtons,
		Sawblades,
		EnvironmentGears,
		EnvironmentBehindGears,
		EnvironmentBackgroundAboveRails,
		EnvironmentBackgroundRails,
		EnvironmentBackgroundRear,
		EnvironmentBackgroundDecals,
		EnvironmentBackgroundBehindRails,
		Background,
		DistantBackground,
		/// <summary>
		/// MAXIMUM equals the number of layers above it.
		/// </summary>
		MAXIMUM,
	}

	public enum WorldTypes
	{
		System,
		Custom,
	}

	public enum ThingProperties
	{
		Direction, //Byte, determines if toggled or not, depends on object type
		MoveSpeed, //Byte, rate of movement
		Rotation, //Byte, Custom definition, determines rotation of scarabball and future ball-shaped things
		/// <summary>
		/// No value range beyond the byte is enforced by this enum itself.
		/// </summary>
		GroupID, //Byte, Things that can communicate (sawblades and switches).  1 to 254 are distinct channels, 0 means no group and 255 means all.
		SwitchMode, //SwitchModes for floor switches and gargoyles.
		RegionType, //For region thing type.  Whether it spawns room 0 inside that region at startup
		StyleIndex, //For things that look different based on an index.  Elevators, spacers, and sheep.
		IsRail,
		InstanceID,
		IsBackdropThing,
	}

	///<summary>The different kinds of items (or nothing hehe) that get placed on the grid</summary>
	public enum ThingTypes
	{
		#region MAP EDITOR THINGS
		Emptiness = 0, //NOTE: If this type is sent to heart room, serializer just skips the thing entirely.

		Wall = 1, //NOTE: THESE ARE COPIED IN PLACESTARTINGPLAYHERE
		WoodWall = 2,
		BoneWall = 3,
		HalfWall = 4, //Does not take up an entire block.  FloorSwitch as block also stuck in block
		
		StoneBlock = 10,
		WoodCrate = 11,
		IceBlock = 12,
		IceWall = 13,
		DummyConductor = 14, //Generic conductor for the editor but shows nothing else.
		BackgroundDecoration = 15,
		PlasmaBlock = 16,
		ForegroundDecoration = 17,
		TntBlock = 18,
		LightningMachine = 20,
		
		Gargoyle = 21,
		BuzzSaw = 22, // sawblade which can be powered off -- can be grabbed
		BuzzSawReversed = 23, // like Unjust
		#endregion

		#region SPECIAL TYPES UNLISTED IN THE EDITOR
		Shroud = 41,
		#endregion

		#region RAIL TYPES
		StraightRail = 42,
		CrossRail = 43,
		ElbowRail = 44,
		TerminalRail = 45,
		EmptyRail = 46, //Originally didn't plan to have but is required.
		#endregion
		
		ConveyorBelt = 50,
		MovingBlock = 51, // Consists of a block on top of a lift
		TntWheel = 52,
		BouncingElevator = 53,
		TrapDoor = 54,
		Elevator = 55,
		ElevatorSpacer = 56,
		PerpetualConveyorBelt = 57,
		ReversingConveyorBelt = 58,
		ShroudedMovingBlock = 60,
		WeakElevator = 62,

		FloorSwitch = 80,
		PressurePlateSpringloaded = 81,
		PressurePlateSingleUse = 82,
		BlockBumpSensor_Legacy = 84,
		BlockBackgroundSensor = 86,
		SkullSensor = 87, // sensor which triggers when you grab the skull -- never gets reset
		RegionEntrance = 90,
		
		StoryTablet = 92,
		Sheep = 93,
		SheepTablet = 94,
		RoomExit = 95,
		RescuedSheep = 96, // subframe in sheep.png
		MousePickup = 97,
		SheepTabletAlwaysShown = 98,
		
		#region ITEMS
		ITEMS_START = 100, // For syncing with bastille.level.ItemTypes
		/// <summary>
		/// The four items after ITEMS_START take 100 to 103.
		/// </summary>
		DashItem = ITEMS_START,
		DoubleJumpItem,
		SummonScarabItem,
		TeleportationItem, // aka Summon Mouse
		PickupGem = 112,
		/// <summary>
		/// These follow PickupGem in order: MainExitRegionItemImpossible is 113 and SheepRegion1 to
		/// SheepRegion5 are 114 to 118.
		/// </summary>
		MainExitRegionItemImpossible,
		SheepRegion1,
		SheepRegion2,
		SheepRegion3,
		SheepRegion4,
		SheepRegion5,
		/// <summary>
		/// ITEMS_COUNT is 104, one past TeleportationItem: it counts from 0, not from ITEMS_START,
		/// and PickupGem (112) and the values after it lie beyond it.
		/// </summary>
		ITEMS_COUNT = TeleportationItem + 1,
		#endregion

		Guard = 200,
	}

	public enum OverlayIcons
	{
		None,
		
		OuterRotationClockwise,
		OuterRotationCounterclockwise,

		InnerRotationClockwise,
		InnerRotationCounterclockwise,
		
		Num0,
		Num1,
		Num2,
		Num3,

		Key,
	}

	public enum PauseMenuModes
	{
		IntroLevel,
		Hub,
		Subregion,
		UserEditing,
	}

	public enum ResolutionModes
	{
		FullscreenFramed,
		FullscreenExpanded,
		Windowed,
		WindowedReduced,
		WindowedReducedEditorMode,
	}

	public delegate void TextEventHandler(object sender, string text);
	public delegate void StoryTabletTextEventHandler(int tabletInstanceID, string text);
}
