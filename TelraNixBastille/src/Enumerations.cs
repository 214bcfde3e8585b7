/*
 * Declares the game's shared enumerations and one door event delegate. They cover scene modes,
 * button and fader stages, directions, creature poses and factions, door states, editor menu
 * commands, fonts, input methods and move speeds.
 */
using System;

using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Editor;
using TelraNix.Bastille.Input;

namespace TelraNix.Bastille
{
	public enum ActionSceneModes
	{
		FullCampaign, 
		HostedByEditor, 
		SingleRoomWithEditor
	}

	public enum ButtonStates
	{
		Released, Pressing, Pressed, Releasing
	}

	/// <summary>
	/// These are cardinal directions, combinable into a bitwise flag.
	/// </summary>
	[Flags]
	public enum CardinalDirections
	{
		/// <summary>
		/// North, South, East and West each take one bit, and every combined name is the OR of
		/// those bits. For example, NorthWest is 0x1 | 0x8 = 0x9 and All is 0xF. Empty sits on a
		/// fifth bit (0x10), so All does not include it.
		/// </summary>
		None = 0x0, North = 0x1, South = 0x2, East = 0x4, West = 0x8, 
		Empty = 0x10, NorthSouth = 0x3, NorthWest = 0x9, NorthEast = 0x5, 
		EastWest = 0xC, SouthWest = 0xA, SouthEast = 0x6, NorthWestSouth = 0xB, 
		NorthEastSouth = 0x7, NorthEastWest = 0xD, SouthEastWest = 0xE, All = 0xF
	}

	public enum ConnectionStates
	{
		/// <summary>
		/// The explicit values make bit 1 mean connected and bit 0 mean locked. For example,
		/// ConnectedLocked is 2 | 1 = 3.
		/// </summary>
		DisconnectedFloating = 0, DisconnectedLocked = 1, 
		ConnectedFloating = 2, ConnectedLocked = 3 
	}

	public enum CpuOverloadModes { SkipFrames, Slowdown }

	public enum CreatureFactions { Neutral, Heroes, Foes, Sawblades }

	/// <summary>
	/// Poses are the possible rows of animations in our spritesheets.
	/// </summary>
	public enum CreaturePoses
	{
		/// <summary>
		/// Unset is last, so the pose values 0 to 10 stay in spritesheet row order.
		/// </summary>
		Idle, Walking, Jumping, Falling, Dashing, Teleporting, DroppingDown, Attacking, TakingDamage, Dying, Sleeping, Unset
	}

	public enum CursorStyles
	{
		SolidSquare, OuterBorder, SpinningSoul, Flame, RoomGrabber
	}

	public enum DamageTypes
	{
		Fire = 0, Blast = 1, Electricity = 2, Harmless = 3
	}

	public delegate void DoorEventHandler(Door door, Creature creature);

    public enum DoorStates { Closed, Open, Sealed, ForcedOpen }

	public enum Edges { None, Top, Bottom, Left, Right }

	public enum EditorMainMenuCommands
	{
		None, RenameWorld, SaveWorld, SaveWorldAs, NewWorld, OpenWorld, TestRoom, 
		QuitToTitle, EditNameAuthorInfo, ShareLevel, LoadRoomFromBase64, ClearCurrentRoom, 
        ChangeTileset, ChangeMusic
	}

	public enum EightWayDirections
	{
		/// <summary>
		/// None is 0, so a default value means no direction. The other values run clockwise from
		/// Up.
		/// </summary>
		None, Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft
	}

	public enum FaderStages { FullyFadedIn, FadingOut, FullyFadedOut, FadingIn, Suspended }

	public enum Fonts 
    {
         Vinque, 
         TinyFont
    }

    internal enum GameScenes
    {
        SplashScreen, TitleScreen, Action, Editor, Credits, PlayStatistics
    }

	public enum GadgetStyles { NoDecal, FullDecal, Hidden }

	public enum InputMethods { None, Keyboard, Gamepad }
	
	public enum MenuControlStyles { WindowedBackground, NoBackground }
    
	public enum MouseButtons { None, LeftButton, RightButton, CenterButton }

	public enum MoveSpeeds
	{
		/// <summary>
		/// The values rise with speed from 0, so comparing two values orders them by speed.
		/// </summary>
		DoesNotMove = 0, VerySlow = 1, Slow = 2, Normal = 3, Fast = 4, VeryFast = 5
	}
}
