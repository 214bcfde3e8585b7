/*
 * Turns four mapped directions into a held direction and a newly pressed direction per axis, once
 * per frame. Update polls the host controller's keys, then the gamepad D-pad and either thumbstick
 * where they are enabled, and compares the result against the previous frame's held values to find
 * new presses. GetAnyDirectionHeld, GetNewDirectionPressed and GetSmartDirection read that state
 * afterwards, and the vertical axis takes precedence over the horizontal one. GetSmartDirection
 * also keeps a steered direction across frames, which Clear resets along with the rest. The Set
 * methods choose which keys and gamepad sources Update reads.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille.Input
{
    public class DirectionalPad
    {
        #region Fields
        /// <summary>
        /// The direction GetSmartDirection last committed to. It persists between frames, so a held
        /// direction keeps priority over others held at the same time.
        /// </summary>
        private Directions _steeredDirection = Directions.None;
        private readonly EntityController HostController;

        /// <summary>
        /// Keyboard mapping, set by SetMappedKey or SetMappedKeys. Update checks Up before Down and
        /// Left before Right, so if both keys of an axis are down, the first one wins.
        /// </summary>
        private Keys kUp;
        private Keys kDown;
        private Keys kLeft;
        private Keys kRight;

        /// <summary>
        /// D-pad buttons, assigned only by SetMapToControllerDPad, which also sets the flag that
        /// makes Update read them.
        /// </summary>
        private Buttons bUp;
        private Buttons bDown;
        private Buttons bLeft;
        private Buttons bRight;

        /// <summary>
        /// Each flag adds a gamepad source to Update. They are only ever switched on, never off, so
        /// several can be active together.
        /// </summary>
        private bool _usingControllerDPad;
        private bool _usingControllerLeftStick;
        private bool _usingControllerRightStick;
        #endregion

        public DirectionalPad(EntityController hostController)
        {
            HostController = hostController;
        }

        /// <summary>
        /// Held direction on each axis as of the last Update, or None. Each axis holds one value,
        /// so a diagonal is one X value plus one Y value.
        /// </summary>
        public Directions InputHeldX { get; private set; }
        public Directions InputHeldY { get; private set; }

        /// <summary>
        /// Set only on the Update where an axis's held direction changes to a value other than
        /// None, for example None to Left, or Left straight to Right. Holding the same direction
        /// through the next Update clears it.
        /// </summary>
        public Directions InputNewX { get; private set; }
        public Directions InputNewY { get; private set; }

        public bool IsNeutral { get; private set; }

        /// <summary>
        /// Vertical wins: holding Up and Left returns Up.
        /// </summary>
        public Directions GetAnyDirectionHeld()
        {
            if (InputHeldY != Directions.None)
            {
                return InputHeldY;
            }
            if (InputHeldX != Directions.None)
            {
                return InputHeldX;
            }
            return Directions.None;
        }

        public Directions GetNewDirectionPressed()
        {
            if (InputNewY != Directions.None)
            {
                return InputNewY;
            }

            if (InputNewX != Directions.None)
            {
                return InputNewX;
            }

            return Directions.None;
        }

        /// <summary>
        /// The last source that registered a direction in Update, or None. Gamepad sources are
        /// polled after the keyboard, so using both at once reports Gamepad.
        /// </summary>
        public InputMethods InputMethodThisFrame { get; private set; }

        /// <summary>
        /// Forgets the directions held and pressed, as if the pad were let go.
        /// </summary>
        public void Clear()
        {
            // The held values are wiped here, so a key still down at the next Update registers as
            // a new press.
            InputHeldX = Directions.None;
            InputHeldY = Directions.None;
            InputNewX = Directions.None;
            InputNewY = Directions.None;
            IsNeutral = true;
            _steeredDirection = Directions.None;
        }

        /// <summary>
        /// Theory - never let more than one directional change per turn happen?
        /// </summary>
        /// <returns></returns>
        public Directions GetSmartDirection()
        {
            // Releasing everything also drops the steered direction, so the next press starts
            // fresh.
            if (IsNeutral)
            {
                _steeredDirection = Directions.None;
                return Directions.None;
            }

            //If a direction is pressed to go away from the current path, use it, update the new path.

            Directions newDirectionPressed = GetNewDirectionPressed();

            // A fresh press always takes over, even while the old steered direction is still held:
            // holding Up and then pressing Left steers Left.
            if (newDirectionPressed != Directions.None)
            {
                _steeredDirection = newDirectionPressed;
                return _steeredDirection;
            }

            // If the steered direction is still held, keep using it, strong controls.

            if (IsSteeredDirectionStillPressed())
            {
                return _steeredDirection;
            }

            // ELSE, update to whatever direction is pressed? (Weak controls.)
            _steeredDirection = GetAnyDirectionHeld();
            // If the steered key is released while another is still held, for example steered Left
            // is let go while Up stays down, then Up becomes the steered direction, with Y checked
            // before X.
            return _steeredDirection;
        }

        /// <summary>
        /// Checks only the axis the steered direction belongs to; None yields false.
        /// </summary>
        private bool IsSteeredDirectionStillPressed()
        {
            switch (_steeredDirection)
            {
                case Directions.Up:
                    return InputHeldY == Directions.Up;
                case Directions.Down:
                    return InputHeldY == Directions.Down;
                case Directions.Left:
                    return InputHeldX == Directions.Left;
                case Directions.Right:
                    return InputHeldX == Directions.Right;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Any direction other than the four cardinal values is ignored.
        /// </summary>
        public void SetMappedKey(Directions d, Keys k)
        {
            switch (d)
            {
                case Directions.Up:
                    kUp = k;
                    break;
                case Directions.Down:
                    kDown = k;
                    break;
                case Directions.Left:
                    kLeft = k;
                    break;
                case Directions.Right:
                    kRight = k;
                    break;
            }
        }

        public void SetMappedKeys(Keys up, Keys down, Keys left, Keys right)
        {
            kUp = up;
            kDown = down;
            kLeft = left;
            kRight = right;
        }

        public void Update()
        {
            // Reset each frame so that a frame with no input reports None rather than the previous
            // source.
            InputMethodThisFrame = InputMethods.None;

            // Snapshot last frame's held values before clearing them; the new-press checks at the
            // end compare against these.
            Directions currentX = InputHeldX;
            Directions currentY = InputHeldY;

            InputHeldX = Directions.None;
            InputHeldY = Directions.None;
            InputNewX = Directions.None;
            InputNewY = Directions.None;

            if (HostController.IsKeyDown(kUp))
            {
                InputMethodThisFrame = InputMethods.Keyboard;
                InputHeldY = Directions.Up;
            }
            else if (HostController.IsKeyDown(kDown))
            {
                InputMethodThisFrame = InputMethods.Keyboard;
                InputHeldY = Directions.Down;
            }

            if (HostController.IsKeyDown(kLeft))
            {
                InputMethodThisFrame = InputMethods.Keyboard;
                InputHeldX = Directions.Left;
            }
            else if (HostController.IsKeyDown(kRight))
            {
                InputMethodThisFrame = InputMethods.Keyboard;
                InputHeldX = Directions.Right;
            }


            // Gamepad sources are read after the keyboard and overwrite its result on any axis
            // where they register. An idle source leaves the keyboard's value alone.
            if (_usingControllerDPad)
            {
                if (HostController.IsButtonDown(bUp))
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldY = Directions.Up;
                }
                else if (HostController.IsButtonDown(bDown))
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldY = Directions.Down;
                }

                if (HostController.IsButtonDown(bLeft))
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldX = Directions.Left;
                }
                else if (HostController.IsButtonDown(bRight))
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldX = Directions.Right;
                }
            }


            if (_usingControllerLeftStick)
            {
                Directions pressedX = GetThumbstickDirectionX(HostController.LeftStickVector);
                Directions pressedY = GetThumbstickDirectionY(HostController.LeftStickVector);

                if (pressedX == Directions.Left || pressedX == Directions.Right)
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldX = pressedX;
                }

                if (pressedY == Directions.Up || pressedY == Directions.Down)
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldY = pressedY;
                }
            }

            // The right stick is read last, so when both sticks are enabled and pushed on the same
            // axis, it decides that axis.
            if (_usingControllerRightStick)
            {
                Directions pressedX = GetThumbstickDirectionX(HostController.RightStickVector);
                Directions pressedY = GetThumbstickDirectionY(HostController.RightStickVector);

                if (pressedX == Directions.Left || pressedX == Directions.Right)
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldX = pressedX;
                }

                if (pressedY == Directions.Up || pressedY == Directions.Down)
                {
                    InputMethodThisFrame = InputMethods.Gamepad;
                    InputHeldY = pressedY;
                }
            }


            // Compare the held X/Y, was it pressed recently?

            if (InputHeldX != Directions.None &&
                currentX != InputHeldX)
            {
                // Releasing to None never counts as new, and comparing with the snapshot means a
                // direction held across frames is reported once.
                InputNewX = InputHeldX;
            }

            if (InputHeldY != Directions.None &&
                currentY != InputHeldY)
            {
                InputNewY = InputHeldY;
            }

            // Neutral only when neither axis registered from any source.
            IsNeutral = InputHeldX == Directions.None && InputHeldY == Directions.None;
        }

        internal void SetMapToControllerDPad()
        {
            _usingControllerDPad = true;

            bUp = Buttons.DPadUp;
            bDown = Buttons.DPadDown;
            bLeft = Buttons.DPadLeft;
            bRight = Buttons.DPadRight;
        }

        internal void SetMapToControllerLeftStick()
        {
            _usingControllerLeftStick = true;
        }

        internal void SetMapToControllerRightStick()
        {
            _usingControllerRightStick = true;
        }

        /// <summary>
        /// The dead zone is strict, so an absolute X of 0.3 or less gives None: 0.5 gives Right,
        /// -0.5 gives Left and 0.2 gives None.
        /// </summary>
        private static Directions GetThumbstickDirectionX(Vector2 direction)
        {
            float dirX = Math.Abs(direction.X);

            const float thumbStickDeadZone = 0.3f;
            if (dirX > thumbStickDeadZone)
            {
                return direction.X > 0 ? Directions.Right : Directions.Left;
            }
            return Directions.None;
        }

        /// <summary>
        /// Positive Y is treated as Up, matching the XNA thumbstick convention where pushing the
        /// stick forward gives positive Y.
        /// </summary>
        private static Directions GetThumbstickDirectionY(Vector2 direction)
        {
            float dirY = Math.Abs(direction.Y);

            const float thumbStickDeadZone = 0.3f;
            if (dirY > thumbStickDeadZone)
            {
                return direction.Y > 0 ? Directions.Up : Directions.Down;
            }
            return Directions.None;
        }

        /// <summary>
        /// The left stick is reported when both are enabled. BigButton is the result when neither
        /// stick is in use, such as with only the D-pad or keyboard.
        /// </summary>
        public Buttons GetStickUsed()
        {
            if (_usingControllerLeftStick)
            {
                return Buttons.LeftStick;
            }

            if (_usingControllerRightStick)
            {
                return Buttons.RightStick;
            }

            return Buttons.BigButton;
        }

        /// <summary>
        /// When Up is mapped to the arrow key, a generic word is returned instead of key names.
        /// Otherwise the key enum names are joined: W, A, S, D gives "A / D" for horizontal only,
        /// and "WASD" in Up, Left, Down, Right order.
        /// </summary>
        internal string GetKeyList(bool horizontalOnly)
        {
            if (kUp == Keys.Up)
            {
                return "move";
            }

            if (horizontalOnly)
            {
                return kLeft + " / " + kRight;
            }

            return kUp.ToString() + kLeft + kDown + kRight;
        }
    }
}
