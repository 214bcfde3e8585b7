using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Input;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A screen or a widget on it: a game component with child controls, a focus chain and an area.
    /// Input goes down the focus chain; update and draw go to every enabled/visible child.
    /// </summary>
    public class Control : DrawableGameComponent
    {
        #region Fields

        private readonly List<Control> _children = new List<Control>();
        private Control _parent;
        private Control _focusedChild;
        private bool _isFocusedRoot;
        private bool _initialized;
        private Point _topLeftPosition;

        #endregion

        public Control()
            : base(HostGame)
        {
            // This reads the static controller, so a control built before the game creates it gets
            // null.
            MyController = BastilleGame.PlayerOneController;
        }

        #region Static

        /// <summary>
        /// The game every control belongs to; set once at start-up.
        /// </summary>
        public static Game HostGame { get; set; }

        /// <summary>
        /// The batch every control draws into.
        /// </summary>
        public static SpriteBatch SpriteBatch { get; set; }

        #endregion

        #region Properties

        public event EventHandler Focused;
        public event EventHandler Closed;

        public GraphicsProvider GraphicsProvider
        {
            get { return (GraphicsProvider)Game.Services.GetService(typeof(IGraphicsService)); }
        }

        /// <summary>
        /// The controller whose input this control reads.
        /// </summary>
        public EntityController MyController { get; set; }

        /// <summary>
        /// On the focus chain from the scene down.
        /// </summary>
        public bool HasFocus
        {
            // A control is focused only if each ancestor is focused and points at it. The root
            // needs Focus called on it.
            get { return _parent == null ? _isFocusedRoot : _parent._focusedChild == this && _parent.HasFocus; }
        }

        /// <summary>
        /// Focused, and no child of it is.
        /// </summary>
        public bool HasExclusiveFocus
        {
            get { return HasFocus && _focusedChild == null; }
        }

        /// <summary>
        /// Top left corner, in pixels.
        /// </summary>
        public Point TopLeftPosition
        {
            get { return _topLeftPosition; }
            set
            {
                _topLeftPosition = value;
                OnPositionChanged();
            }
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public Rectangle MyArea
        {
            get { return new Rectangle(TopLeftPosition.X, TopLeftPosition.Y, Width, Height); }
        }

        #endregion

        #region Children and geometry

        public void AddChildControl(Control child)
        {
            // Adding does not initialize the child; its first input, update or draw does.
            child._parent = this;
            _children.Add(child);
        }

        /// <summary>
        /// Sets the area in pixels.
        /// </summary>
        public void SetArea(int x, int y, int width, int height)
        {
            Width = width;
            Height = height;
            // The position is set last so OnPositionChanged sees the new size.
            TopLeftPosition = new Point(x, y);
        }

        /// <summary>
        /// Sets the area in 16-pixel tiles.
        /// </summary>
        public virtual void SetDimensions(Rectangle areaInTiles)
        {
            // For example, tiles (2, 3, 4, 1) become pixels (32, 48, 64, 16).
            SetArea(areaInTiles.X * 16, areaInTiles.Y * 16, areaInTiles.Width * 16, areaInTiles.Height * 16);
        }

        protected virtual void OnPositionChanged()
        {
        }

        #endregion

        #region Focus

        /// <summary>
        /// Shows and enables the control and puts it on its parent's focus chain. A child that
        /// already has the focus keeps it.
        /// </summary>
        public virtual void Focus()
        {
            Visible = true;
            Enabled = true;

            // This replaces the sibling that held the focus, and that sibling is not closed or
            // told.
            if (_parent != null)
                _parent._focusedChild = this;
            else
                _isFocusedRoot = true;

            if (Focused != null)
                Focused(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hands the focus back to the parent and raises Closed; the control stays visible.
        /// </summary>
        public virtual void Close()
        {
            if (_parent != null)
            {
                // The pointer is cleared only if it is still this control, so closing an unfocused
                // control leaves a sibling's focus alone.
                if (_parent._focusedChild == this)
                    _parent._focusedChild = null;
            }
            else
                _isFocusedRoot = false;

            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        public virtual void NotifyError()
        {
        }

        public virtual void NotifySaveComplete()
        {
        }

        #endregion

        #region Game loop

        public override void Initialize()
        {
            // Iterating a copy lets a child's Initialize add controls; children added meanwhile
            // are initialized on first use.
            foreach (var child in _children.ToArray())
            {
                // Children already initialized through first use are skipped, so none is
                // initialized twice.
                if (!child._initialized)
                    child.Initialize();
            }
            _initialized = true;
            base.Initialize();
        }

        /// <summary>
        /// Hands input to the focused child.
        /// </summary>
        public virtual void HandleInput()
        {
            // A disabled focused child gets no input, and nothing below it does either.
            if (_focusedChild != null && _focusedChild.Enabled)
            {
                EnsureInitialized(_focusedChild);
                _focusedChild.HandleInput();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Iterating a copy lets children be added during updates.
            foreach (var child in _children.ToArray())
            {
                EnsureInitialized(child);
                // Enabled gates only updates; drawing is gated by Visible.
                if (child.Enabled)
                    child.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var child in _children.ToArray())
            {
                EnsureInitialized(child);
                if (child.Visible)
                    child.Draw(gameTime);
            }
        }

        private static void EnsureInitialized(Control child)
        {
            if (!child._initialized)
                child.Initialize();
        }

        #endregion
    }
}
