/*
 * Reads the keyboard and one gamepad every frame and turns the mapped keys and buttons into a set
 * of PlayerActions, which callers query through IsActionSet and AnyKeyPressed. The constructor
 * loads default key and button maps, and Initialize builds the three DirectionalPads and the
 * MouseCursor that Update relies on, so Initialize must run before Update or any rebinding call.
 * Update clears the action set, updates the pads, snapshots the keyboard, tests each mapped key,
 * then each mapped button, and finally works out IsUsingGamepad from whichever device last
 * produced input. Rebinding goes through the per-instance key map and is pushed back into WalkPad
 * so that movement follows the new keys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace TelraNix.Bastille.Input
{
	public class EntityController : IGameComponent, IUpdateable
	{
		public readonly PlayerIndex GamePadPlayerIndex;
		/// <summary>
		/// Records the device that last produced input. Later checks in Update overwrite earlier
		/// ones, and the value carries over between frames.
		/// </summary>
		InputMethods _lastInputMethod;
		/// <summary>
		/// Previous and current keyboard snapshots; IsKeyNew and IsKeyReleased compare the two to
		/// find press and release edges.
		/// </summary>
		KeyboardState _lastKeyboardState;
		KeyboardState _currentKeyboardState;
		GamePadState _lastGamePadState;
		GamePadState _currentGamePadState;
		/// <summary>
		/// Per-instance maps, filled with fresh copies in RestoreKeyBindingsToDefault, so rebinding
		/// one controller never touches the static default tables.
		/// </summary>
		Dictionary<PlayerActions, Buttons> _buttonMap;
		Dictionary<PlayerActions, Keys> _keyMap;
		/// <summary>
		/// Counted down once per Update, and only while a pad is connected. Once it drops below
		/// zero, StopRumble is called on every such frame.
		/// </summary>
		int _rumbleTimer;
		/// <summary>
		/// Rebuilt from scratch on every Update, so it only ever holds the current frame's actions.
		/// </summary>
		HashSet<PlayerActions> _actionsHash = new HashSet<PlayerActions>();
		/// <summary>
		/// Set when a suspended frame is skipped. The next full Update still runs its checks but
		/// throws their results away at the end.
		/// </summary>
		bool _awaitNeutralInput;

		/// <summary>
		/// Actions a player may rebind. When TrySetMappedKey meets a clash, it only reassigns the
		/// key of an action in this list.
		/// </summary>
		static List<PlayerActions> MappableActionsList = new List<PlayerActions>
			{
				PlayerActions.Jump,
				PlayerActions.Dash,
				PlayerActions.SummonMouse,
				PlayerActions.UseHat,
				PlayerActions.RestartRoom,
				PlayerActions.MoveUp,
				PlayerActions.MoveDown,
				PlayerActions.MoveLeft,
				PlayerActions.MoveRight
			};

		/// <summary>
		/// Several actions share one key. Z sets Jump, EditDrawHere and EditModifySpeed together,
		/// Enter sets EditRoom and OK, and Escape sets Pause and Back, so one press can add several
		/// actions in the same frame.
		/// </summary>
		static readonly Dictionary<PlayerActions, Keys> PlayerOneKeyMap = new Dictionary<PlayerActions, Keys>()
			{
				{ PlayerActions.Jump, Keys.Z},
				{ PlayerActions.Dash, Keys.X},
				{ PlayerActions.SummonMouse, Keys.C},
				{ PlayerActions.UseHat, Keys.V},
				{ PlayerActions.RestartRoom, Keys.R},
				{ PlayerActions.MoveUp, Keys.Up},
				{ PlayerActions.MoveDown, Keys.Down},
				{ PlayerActions.MoveLeft, Keys.Left},
				{ PlayerActions.MoveRight, Keys.Right},
				{ PlayerActions.EditDrawHere, Keys.Z}, 
				{ PlayerActions.EditCopy, Keys.C}, 
				{ PlayerActions.EditChangeVisualStyle, Keys.V}, 
				{ PlayerActions.EditProperties, Keys.X}, 
				{ PlayerActions.EditSetSpawnPoint, Keys.V}, 
				{ PlayerActions.EditModifySpeed, Keys.Z}, 
				{ PlayerActions.EditToggleSwitchMode, Keys.C}, 
				{ PlayerActions.EditorSwitchBetweenPanels, Keys.Tab}, 
				{ PlayerActions.EditRoom, Keys.Enter}, 
				{ PlayerActions.EditSelectRoom, Keys.X}, 
				{ PlayerActions.Delete, Keys.Delete}, 
				{ PlayerActions.EditRenameRegion, Keys.F2}, 
				{ PlayerActions.OpenEditor, Keys.F10},
				{ PlayerActions.OK, Keys.Enter}, 
				{ PlayerActions.Pause, Keys.Escape}, 
				{ PlayerActions.Back, Keys.Escape}
		};

		/// <summary>
		/// Same as player one except that Jump, SummonMouse and the four moves are on the numeric
		/// keypad.
		/// </summary>
		static readonly Dictionary<PlayerActions, Keys> PlayerTwoKeyMap = new Dictionary<PlayerActions, Keys>()
			{
				{ PlayerActions.Jump, Keys.NumPad7},
				{ PlayerActions.Dash, Keys.X},
				{ PlayerActions.SummonMouse, Keys.NumPad9},
				{ PlayerActions.UseHat, Keys.V},
				{ PlayerActions.RestartRoom, Keys.R},
				{ PlayerActions.MoveUp, Keys.NumPad8},
				{ PlayerActions.MoveDown, Keys.NumPad5},
				{ PlayerActions.MoveLeft, Keys.NumPad4},
				{ PlayerActions.MoveRight, Keys.NumPad6},
				{ PlayerActions.EditDrawHere, Keys.Z}, 
				{ PlayerActions.EditCopy, Keys.C}, 
				{ PlayerActions.EditChangeVisualStyle, Keys.V}, 
				{ PlayerActions.EditProperties, Keys.X}, 
				{ PlayerActions.EditSetSpawnPoint, Keys.V}, 
				{ PlayerActions.EditModifySpeed, Keys.Z}, 
				{ PlayerActions.EditToggleSwitchMode, Keys.C}, 
				{ PlayerActions.EditorSwitchBetweenPanels, Keys.Tab}, 
				{ PlayerActions.EditRoom, Keys.Enter}, 
				{ PlayerActions.EditSelectRoom, Keys.X}, 
				{ PlayerActions.Delete, Keys.Delete}, 
				{ PlayerActions.EditRenameRegion, Keys.F2}, 
				{ PlayerActions.OpenEditor, Keys.F10},
				{ PlayerActions.OK, Keys.Enter}, 
				{ PlayerActions.Pause, Keys.Escape}, 
				{ PlayerActions.Back, Keys.Escape}
		};

		/// <summary>
		/// Only loads the maps. WalkPad and the other pads stay null until Initialize, so
		/// SetMappedKey, TrySetMappedKey or Update before then throw NullReferenceException.
		/// </summary>
		public EntityController (PlayerIndex index)
		{
			GamePadPlayerIndex = index;
			RestoreKeyBindingsToDefault ();
			Enabled = true;
		}

		public event EventHandler<EventArgs> EnabledChanged;
		public event EventHandler<EventArgs> UpdateOrderChanged;
		/// <summary>
		/// These four properties are null until Initialize creates them.
		/// </summary>
		public DirectionalPad WalkPad { get; private set; }
		public DirectionalPad Cursor { get; private set; }
		public DirectionalPad AltCursor { get; private set; }
		public MouseCursor MouseCursor { get; private set; }
		public bool IsUsingGamepad { get; private set; }

		/// <summary>
		/// True when the last Update recorded any action, including EnterDoor from holding up. It
		/// is always false after a suspended frame.
		/// </summary>
		public bool AnyKeyPressed
		{
			get
			{
				return _actionsHash.Count > 0;
			}
		}

		public bool ClickToSelect { get; private set; }

		public bool IsActionSet (PlayerActions action)
		{
			return _actionsHash.Contains (action);
		}

		/// <summary>
		/// True while F11 is held. It is only refreshed on frames that are not suspended.
		/// </summary>
		public bool ModifyClearGameState { get; private set; }
		public bool CheckForMouseInput { get; set; }
		/// <summary>
		/// Callers set this to skip the next Update, and Update resets it straight away.
		/// </summary>
		public bool SuspendEntityInput { get; set; }
		public GamePadState CurrentGamePadState { get { return _currentGamePadState; } }

		/// <summary>
		/// Throws KeyNotFoundException for actions with no key, such as EnterDoor, which no key map
		/// contains.
		/// </summary>
		public Keys GetKeyMappedToAction (PlayerActions action)
		{
			return _keyMap [action];
		}

		/// <summary>
		/// Does no clash check, unlike TrySetMappedKey. The movement keys are copied into WalkPad
		/// again on every call.
		/// </summary>
		public void SetMappedKey (PlayerActions action, Keys k)
		{
			_keyMap [action] = k;
			WalkPad.SetMappedKeys (_keyMap [PlayerActions.MoveUp], _keyMap [PlayerActions.MoveDown], _keyMap [PlayerActions.MoveLeft], _keyMap [PlayerActions.MoveRight]);
		}

		/// <summary>
		/// Rejects Enter and Escape, which the defaults use for OK, EditRoom, Pause and Back.
		/// Example: with player one's defaults, binding Dash to Z finds Jump, a mappable action
		/// holding Z, and moves it to GetUnusedKey's result. EditDrawHere and EditModifySpeed keep
		/// Z because they are not mappable, and Dash then takes Z.
		/// </summary>
		public bool TrySetMappedKey (PlayerActions action, Keys k)
		{
			if (k == Keys.Enter || k == Keys.Escape)
			{
				return false;
			} else if (_keyMap [action] == k)
			{
				return true;
			}

			// In case of a clash, "unbind" the clashing key, by finding
			// an unused key to re-map it to
			if (_keyMap.ContainsValue (k))
			{
				Keys unusedKey = GetUnusedKey ();
				foreach (var action_k in _keyMap.Keys)
				{
					if (_keyMap [action_k] == k)
					{
						if (MappableActionsList.Contains (action_k))
						{
							_keyMap [action_k] = unusedKey;
							break;
						}
					}
				}
			}

			// Finally, actually perform the key change
			_keyMap [action] = k;
			WalkPad.SetMappedKeys (_keyMap [PlayerActions.MoveUp], _keyMap [PlayerActions.MoveDown], _keyMap [PlayerActions.MoveLeft], _keyMap [PlayerActions.MoveRight]);

			return true;
		}

		/// <summary>
		/// Tries Count+1 consecutive Keys values, starting at NumPad0. The map holds at most Count
		/// distinct values, so one candidate is free. Neither default map uses NumPad0, so it is
		/// returned on the first try.
		/// </summary>
		Keys GetUnusedKey ()
		{
			int i = _keyMap.Keys.Count + 1;
			Keys k = Keys.NumPad0;
			for (; i > 0; i--)
			{
				if (!_keyMap.ContainsValue (k))
				{
					return k;
				}
				k += 1;
			}
			return Keys.None;
		}

		void _controlledEntity_Rumble (object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The stick vectors only refresh while a pad is connected, and keep their last values
		/// otherwise.
		/// </summary>
		public Vector2 LeftStickVector { get; private set; }

		public Vector2 RightStickVector { get; private set; }

		/// <summary>
		/// Edge-triggered: the action fires only on the frame its mapped key goes down.
		/// </summary>
		void CheckNewInput(PlayerActions action)
		{
			if (IsKeyNew (_keyMap[action]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (action);
			}
		}

		public void Update (GameTime gameTime)
		{
			// Copied before the suspend check, so the mouse scale and offset follow the screen
			// even on skipped frames.
			MouseCursor.PixelScale = BastilleGame.Screen.PixelScale;
			MouseCursor.ScreenOffset = BastilleGame.Screen.ExpandedViewportArea.Location;
			_actionsHash.Clear ();
			ClickToSelect = false;

			if (SuspendEntityInput)
			{
				// If the "suspend input" flag is set, skip this iteration
				SuspendEntityInput = false;

				// Wait until the next frame to allow input again
				_awaitNeutralInput = true;
				// Returning here also leaves the keyboard and gamepad snapshots untouched, so the
				// next frame compares against the state from before the skip.
				return;
			}

			WalkPad.Update ();
			Cursor.Update ();
			AltCursor.Update ();

			// EnterDoor has no key of its own and comes only from holding up on WalkPad.
			if (WalkPad.InputHeldY == Directions.Up)
			{
				_actionsHash.Add (PlayerActions.EnterDoor);
			}

			// WalkPad takes priority over Cursor, and Cursor over AltCursor. Any key or button
			// check below can still overwrite the result.
			if (WalkPad.InputMethodThisFrame != InputMethods.None)
			{
				_lastInputMethod = WalkPad.InputMethodThisFrame;
			} else if (Cursor.InputMethodThisFrame != InputMethods.None)
			{
				_lastInputMethod = Cursor.InputMethodThisFrame;
			} else if (AltCursor.InputMethodThisFrame != InputMethods.None)
			{
				_lastInputMethod = AltCursor.InputMethodThisFrame;
			}

			// Every IsKeyNew and IsKeyDown check below depends on this fresh pair of snapshots, so
			// it must come first.
			_lastKeyboardState = _currentKeyboardState;
			_currentKeyboardState = Keyboard.GetState ();

			if (IsKeyNew (_keyMap[PlayerActions.EditRoom]))
			{
				_actionsHash.Add(PlayerActions.EditRoom);
				_lastInputMethod = InputMethods.Keyboard;
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditCopy]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditCopy);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditProperties]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditProperties);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditModifySpeed]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditModifySpeed);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditChangeVisualStyle]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditChangeVisualStyle);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditSetSpawnPoint]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditSetSpawnPoint);
			}
			// Level-triggered, so the action repeats on every frame the key is held. Jump below
			// works the same way.
			if (IsKeyDown (_keyMap[PlayerActions.EditDrawHere]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditDrawHere);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditToggleSwitchMode]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditToggleSwitchMode);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditorSwitchBetweenPanels]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditorSwitchBetweenPanels);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditSelectRoom]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditSelectRoom);
			}
			if (IsKeyNew (_keyMap[PlayerActions.Delete]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.Delete);
			}
			if (IsKeyNew (_keyMap[PlayerActions.EditRenameRegion]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.EditRenameRegion);
			}
			if (IsKeyDown (_keyMap[PlayerActions.Jump]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.Jump);
			}
			CheckNewInput (PlayerActions.Dash);
			CheckNewInput (PlayerActions.SummonMouse);
			CheckNewInput (PlayerActions.UseHat);
			CheckNewInput (PlayerActions.RestartRoom);
			CheckNewInput (PlayerActions.Pause);

			if (IsKeyNew (_keyMap[PlayerActions.Back]))
			{
				_lastInputMethod = InputMethods.Keyboard;
				_actionsHash.Add (PlayerActions.Back);
			}

			CheckNewInput (PlayerActions.OpenEditor);
			CheckNewInput (PlayerActions.OK);

			ModifyClearGameState = false;
			// F11 is fixed rather than mapped, and it sets a flag instead of an action, so it
			// never affects AnyKeyPressed.
			if (IsKeyDown (Keys.F11))
			{
				_lastInputMethod = InputMethods.Keyboard;
				ModifyClearGameState = true;
			}
			CheckNewInput (PlayerActions.Delete);

			if (GamePad.GetState (GamePadPlayerIndex).IsConnected)
			{
				// Each connected frame decrements the timer first. Example: Rumble(10, s) sets 10,
				// and the 11th connected Update takes it to -1 and stops the vibration.
				if (--_rumbleTimer < 0)
				{
					StopRumble ();
				}
					
				IsGamePadConnected = true;
				// While the pad is disconnected these snapshots are left alone, so the first frame
				// after reconnecting compares against the state from before the disconnect.
				_lastGamePadState = _currentGamePadState;
				_currentGamePadState = GamePad.GetState (GamePadPlayerIndex);
				LeftStickVector = _currentGamePadState.ThumbSticks.Left;
				RightStickVector = _currentGamePadState.ThumbSticks.Right;

				// Button A alone can set Jump, OK, EditRoom, EditModifySpeed and EditDrawHere in
				// one frame. Jump, EditDrawHere and OpenEditor are level-triggered, and the rest
				// are edge-triggered.
				if (IsButtonDown(_buttonMap[PlayerActions.Jump]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.Jump);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.OK]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.OK);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditRoom]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditRoom);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditModifySpeed]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditModifySpeed);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditSelectRoom]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditSelectRoom);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.Delete]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.Delete);
				}
				if (IsButtonDown(_buttonMap[PlayerActions.EditDrawHere]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditDrawHere);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditSetSpawnPoint]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditSetSpawnPoint);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditRenameRegion]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditRenameRegion);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditorSwitchBetweenPanels]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditorSwitchBetweenPanels);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.UseHat]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.UseHat);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.SummonMouse]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.SummonMouse);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.Back]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.Back);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditToggleSwitchMode]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditToggleSwitchMode);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditCopy]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditCopy);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditProperties]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditProperties);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditChangeVisualStyle]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditChangeVisualStyle);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.Dash]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.Dash);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.RestartRoom]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.RestartRoom);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.Pause]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.Pause);
				}
				if (IsButtonDown(_buttonMap[PlayerActions.OpenEditor]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.OpenEditor);
				}
				if (IsButtonNew(_buttonMap[PlayerActions.EditToggleSwitchMode]))
				{
					_lastInputMethod = InputMethods.Gamepad;
					_actionsHash.Add(PlayerActions.EditToggleSwitchMode);
				}
			} else
			{
				IsGamePadConnected = false;
			}

			// IsUsingGamepad only flips when the last device was the other one. A frame with no
			// input keeps the current value. Example: pressing A turns it on, and it stays on
			// until a mapped key is pressed.
			if (IsUsingGamepad)
			{
				if (_lastInputMethod == InputMethods.Keyboard)
				{
					IsUsingGamepad = false;
				}
			} else
			{
				if (_lastInputMethod == InputMethods.Gamepad)
				{
					IsUsingGamepad = true;
				}
			}
			MouseCursor.Update ();

			// This is the second suppressed frame after a suspension. Checks ran and
			// _lastInputMethod was updated, but the actions and the cursor are cleared, so input
			// held through the pause does not fire.
			if (_awaitNeutralInput)
			{
				Cursor.Clear ();
				_actionsHash.Clear ();
				_awaitNeutralInput = false;
			}
		}

		void MouseClick (MouseButtons button)
		{

		}
		#region Reporting

		public bool IsKeyDown (Keys k)
		{
			return _currentKeyboardState.IsKeyDown (k);
		}

		/// <summary>
		/// Returns the first key in GetPressedKeys order that went down this frame, or Keys.None.
		/// </summary>
		public Keys GetNewKey ()
		{
			Keys[] keys = _currentKeyboardState.GetPressedKeys ();
			foreach (Keys k in keys)
			{
				if (IsKeyNew (k))
				{
					return k;
				}
			}
			return Keys.None;
		}

		/// <summary>
		/// The XOR is true only when the two snapshots differ. Up then down gives true &amp;&amp;
		/// true, which is true; held in both gives true &amp;&amp; false, which is false.
		/// </summary>
		public bool IsKeyNew (Keys k)
		{
			return _currentKeyboardState.IsKeyDown (k) && _currentKeyboardState.IsKeyDown (k) ^ _lastKeyboardState.IsKeyDown (k);
		}

		/// <summary>
		/// Mirror of IsKeyNew: the key is up now and was down in the previous snapshot.
		/// </summary>
		public bool IsKeyReleased (Keys k)
		{
			return !_currentKeyboardState.IsKeyDown (k) && _currentKeyboardState.IsKeyDown (k) ^ _lastKeyboardState.IsKeyDown (k);
		}

		/// <summary>
		/// Same edge test as IsKeyNew, using the gamepad snapshots.
		/// </summary>
		public bool IsButtonNew (Buttons b)
		{
			return _currentGamePadState.IsButtonDown (b) && _currentGamePadState.IsButtonDown (b) ^ _lastGamePadState.IsButtonDown (b);
		}

		public bool IsButtonDown (Buttons b)
		{
			return _currentGamePadState.IsButtonDown (b);
		}
		#endregion
		#region Rumble
		/// <summary>
		/// Refreshed on each Update that is not suspended, and false before the first one.
		/// </summary>
		public bool IsGamePadConnected { get; private set; }

		/// <summary>
		/// Does nothing unless the player is currently on the gamepad. It drives only the second
		/// motor, and the duration is counted in Update calls.
		/// </summary>
		public void Rumble (int frames, float strength)
		{
			if (IsUsingGamepad)
			{
				GamePad.SetVibration (GamePadPlayerIndex, 0f, strength);
				_rumbleTimer = frames;
			}
		}
		#endregion

		/// <summary>
		/// WalkPad takes the current key map, while Cursor stays on the arrow keys whatever the
		/// bindings and uses both the D-pad and the left stick. AltCursor uses WASD and the right
		/// stick.
		/// </summary>
		public void Initialize ()
		{
			WalkPad = new DirectionalPad (this);
			WalkPad.SetMappedKeys (_keyMap[PlayerActions.MoveUp],
				_keyMap[PlayerActions.MoveDown],
				_keyMap[PlayerActions.MoveLeft],
				_keyMap[PlayerActions.MoveRight]);
			WalkPad.SetMapToControllerDPad ();
			WalkPad.SetMapToControllerLeftStick ();

			Cursor = new DirectionalPad (this);
			Cursor.SetMappedKeys (Keys.Up, Keys.Down, Keys.Left, Keys.Right);
			Cursor.SetMapToControllerLeftStick ();
			Cursor.SetMapToControllerDPad ();

			AltCursor = new DirectionalPad (this);
			AltCursor.SetMappedKeys (Keys.W, Keys.S, Keys.A, Keys.D);
			AltCursor.SetMapToControllerRightStick ();

			MouseCursor = new MouseCursor ();
		}

		public bool Enabled { get; set; }

		public int UpdateOrder { get { return 0; } }

		internal void StopRumble ()
		{
			GamePad.SetVibration (GamePadPlayerIndex, 0f, 0f);
		}

		/// <summary>
		/// Returns the static list itself, which every controller shares.
		/// </summary>
		internal IList<PlayerActions> GetMappedActionList ()
		{
			return MappableActionsList;
		}

		/// <summary>
		/// Replaces both maps with fresh copies. WalkPad keeps the movement keys it was last given
		/// until SetMappedKey or TrySetMappedKey runs.
		/// </summary>
		internal void RestoreKeyBindingsToDefault ()
		{
			// Only PlayerIndex.One gets player one's keys. Every other index gets player two's.
			if (GamePadPlayerIndex == PlayerIndex.One)
			{
				_keyMap = new Dictionary<PlayerActions, Keys> (PlayerOneKeyMap);
			} else
			{
				_keyMap = new Dictionary<PlayerActions, Keys> (PlayerTwoKeyMap);
			}

			// Every player gets the same buttons, in a new dictionary on each call.
			_buttonMap = new Dictionary<PlayerActions, Buttons> {
				{ PlayerActions.Jump, Buttons.A},
				{ PlayerActions.Dash, Buttons.RightTrigger},
				{ PlayerActions.SummonMouse, Buttons.B},
				{ PlayerActions.UseHat, Buttons.X},
				{ PlayerActions.RestartRoom, Buttons.Back},
				{ PlayerActions.MoveUp, Buttons.DPadUp}, 
				{ PlayerActions.MoveDown, Buttons.DPadDown}, 
				{ PlayerActions.MoveLeft, Buttons.DPadLeft}, 
				{ PlayerActions.MoveRight, Buttons.DPadRight}, 
				{ PlayerActions.EditDrawHere, Buttons.A},
				{ PlayerActions.EditCopy, Buttons.Y}, 
				{ PlayerActions.EditChangeVisualStyle, Buttons.Y}, 
				{ PlayerActions.EditProperties, Buttons.X}, 
				{ PlayerActions.EditSetSpawnPoint, Buttons.RightTrigger}, 
				{ PlayerActions.EditModifySpeed, Buttons.A}, 
				{ PlayerActions.EditToggleSwitchMode, Buttons.B}, 
				{ PlayerActions.EditorSwitchBetweenPanels, Buttons.RightShoulder}, 
				{ PlayerActions.OpenEditor, Buttons.LeftShoulder}, 
				{ PlayerActions.EditRoom, Buttons.A}, 
				{ PlayerActions.EditSelectRoom, Buttons.X}, 
				{ PlayerActions.Delete, Buttons.RightTrigger}, 
				{ PlayerActions.EditRenameRegion, Buttons.LeftTrigger}, 
				{ PlayerActions.OK, Buttons.A}, 
				{ PlayerActions.Pause, Buttons.Start}, 
				{ PlayerActions.Back, Buttons.B}
			};
		}

		internal void DisableMouseUntilMouseUp ()
		{
		}

		/// <summary>
		/// Throws KeyNotFoundException for actions with no button, such as EnterDoor.
		/// </summary>
		internal Buttons GetButtonMappedToAction (PlayerActions playerAction)
		{
			return _buttonMap [playerAction];
		}
	}
}
