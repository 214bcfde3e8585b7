/*
 * Declares the cursor, movement, skill, world, editor and menu player actions, plus two input
 * event delegates: one carries PlayerInputEventArgs, the other a single PlayerActions value.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using TelraNix.Bastille.Input;

namespace TelraNix.Bastille
{
	public enum PlayerActions
	{
		/// <summary>
		/// Zero, so a default PlayerActions value means no action.
		/// </summary>
		Nothing = 0,

		//Analogish circumstance stuff.
		CursorUp,
		CursorDown,
		CursorLeft,
		CursorRight,
		AltCursorUp,
		AltCursorDown,
		AltCursorLeft,
		AltCursorRight,
		MoveUp,
		MoveDown,
		MoveLeft,
		MoveRight,
		MoveNeutral,

		//Actions
		Jump,
		Dash,
		SummonMouse,
		UseHat,

		//World interaction
		EnterDoor,
		Pause,
		RestartRoom,
		OpenEditor,

		EditDrawHere,//Just unified because meh
		EditCopy,
		EditChangeVisualStyle,
		EditProperties,
		EditSetSpawnPoint,
		EditModifySpeed,
		EditToggleSwitchMode,
		EditorSwitchBetweenPanels,
		EditRoom,
		EditCreateNewRoom,
		EditSelectRoom,
		Delete,
		EditRenameRegion,

		CheatSkipLevel,

		Back,
		OK,

		ClickToSelect,

		/// <summary>
		/// Not an action itself: values run up from 0, so COUNT equals the number of actions above,
		/// Nothing included.
		/// </summary>
		COUNT
	};
	public delegate void PlayerInputEventHandler(object sender, PlayerInputEventArgs e);
}

namespace TelraNix.Bastille.Input
{
	public delegate void PlayerActionEventHandler(object sender, PlayerActions action);
}
