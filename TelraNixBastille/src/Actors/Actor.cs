using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// Provide instantiation of the Body class to get the actor moving in the physics system.
    /// </summary>
    public abstract class Actor : ICollisionConsumer
    {
        #region Fields (7) 

        /// <summary>
        /// When an object is placed in a grid, we need to record the original placement. This is different
        /// from simply the body's position because some objects may be unattached to a room, but
        /// still need to be repositioned in case the level is restarted.
        /// </summary>
        public Point StartingGridPosition;
        
        private Sprite _sprite;

        /// <summary>
        /// This is for implementing a simple BoundsRectangle fit offset to any actors.
        /// </summary>
        public Point OffsetWithinCellForMapPlacement = new Point(0, 0);
        /// <summary>
        /// Shared by every actor and used by constructors to build sprites, so it has to be
        /// assigned before the first actor is created.
        /// </summary>
        public static IGraphicsService GraphicsProvider;
        public Material Material = Material.Stone;
        private bool _expireNextFrame;

        /// <summary>
        /// Actors can optionally record some sort of meta-data in here.
        /// </summary>
        public object Tag;

        /// <summary>
        /// Subclasses clear this to outlive leaving the room; even when set, only a complete exit
        /// destroys the actor.
        /// </summary>
        protected bool DestroyedOnLeavingRoom = true;
        
        /// <summary>
        /// Overlay sprite shown by the editor on top of the actor.
        /// </summary>
        public Sprite EditorOverlaySprite;

        public bool IsCollisionAreaVisible = false;

        /// <summary>
        /// The sprite is drawn at the body position minus this offset; the default of 8,8 centres a
        /// 16-pixel tile on the body.
        /// </summary>
        protected Point TileOffset = new Point(8, 8);

        /// <summary>
        /// Tile used by SpawnDebris for fragments; subclasses replace it to scatter their own
        /// pieces.
        /// </summary>
        protected TileIndex DebrisIndex = new TileIndex(6, 7);

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Wires the body back to this actor and listens for room exits.
        /// </summary>
        protected Actor(Body body)
        {
            Body = body;
            // HandleCollision reads HostActor to find the actor, so this link has to exist before
            // any collision is reported.
            Body.HostActor = this;
            Body.Tag = this;
            Body.LeavingRoom += Body_LeavingRoom;
        }

        #endregion Constructors 
        
        #region Properties (10) 

        /// <summary>
        /// Fires when this actor has been destroyed. This can be used to do things like drop items,
        /// or best yet, remove any user controls associated with this actor. This is
        /// necessary because of lists and threads and things that make it unsafe to remove
        /// an object as soon as Destroy is called.
        /// </summary>
        public event ActorEventHandler Destroyed;

        /// <summary>
        /// How many seconds does this object live for? If 0, then assume immortality.
        /// </summary>
        public int Life { get; protected set; }

        /// <summary>
        /// Defines the faction this Actor belongs to. Actors can damage other actors only if their
        /// factions do not match. If this value is None, actors cannot damage actors of the
        /// same faction.
        /// </summary>
        public CreatureFactions Faction { get; set; }

        public bool ShowEditorOverlay { get; set; }

        public Sprite Sprite
        {
            get { return _sprite; }
            set
            {
                // Assigning the sprite already in use returns here, so its animation does not
                // restart; Creature.UpdateGraphics assigns a sprite every frame and relies on
                // this.
                if (_sprite == value)
                    return;
                _sprite = value;
                if (_sprite != null)
                    _sprite.RestartAnimation();
            }
        }

        public virtual Sprite GetThingSelectorIcon()
        {
            return Sprite;
        }

        public Body Body { get; private set; }

        public Point ScreenPosition { get { return new Point(Body.XScreenPixels, Body.YScreenPixels); } }

        public Point TopLeftPositionPixel
        {
            get
            {
                // Half sizes are in subpixels, 256 per pixel. A body at x 100 with half width 768
                // and no placement offset has its left edge at 97.
                return new Point(Body.XScreenPixels - Body.HalfWidthSubpixel / 256 - OffsetWithinCellForMapPlacement.X,
                    Body.YScreenPixels - Body.HalfHeightSubpixel / 256 - OffsetWithinCellForMapPlacement.Y*2);
            }
        }

        #endregion Properties 

        #region Methods (18) 

        // Protected Methods (5) 

        /// <summary>
        /// Override to detect a collision with another actor.
        /// </summary>
        /// <param name="collidedActor"></param>
        protected virtual void OnIntersection(Actor collidedActor)
        {
            
        }

        protected virtual void Body_LeavingRoom(Body leavingBody, RoomBoundsState myState, Directions leaveDirection)
        {
            if (DestroyedOnLeavingRoom && myState == RoomBoundsState.CompletelyLeftRoom)
                Destroy();
        }
        
        // Public Methods (10) 

        public void HandleCollision(Body collidedBody)
        {
            // A body whose host is not an Actor passes null, so overrides must accept a null
            // actor.
            OnIntersection(collidedBody.HostActor as Actor);
        }

        public void WarpToMyPosition(Actor actor)
        {
            WarpToScreenPosition(actor.Body.PositionPixel.X, actor.Body.PositionPixel.Y);
        }

        public void WarpToRoomGridPosition(int x, int y)
        {
            // Remembered so a restarted level can put the actor back in its cell.
            StartingGridPosition = new Point(x, y);
            // Position the actor at the center of the grid cell.
            int worldX = x*16 + 8;
            // Cells are 16 pixels wide; cell (2, 3) has its centre at (40, 56) before the
            // placement offset.
            int worldY = y*16 + 8;
            WarpToScreenPosition(worldX + OffsetWithinCellForMapPlacement.X, worldY + OffsetWithinCellForMapPlacement.Y);
        }

        public void WarpToScreenPosition(Point p)
        {
            WarpToScreenPosition(p.X, p.Y);
        }

        public virtual void WarpToScreenPosition(int x, int y)
        {
            Body.WarpTo(x, y);

            // The sprite is moved at once, so a warped actor does not draw one frame at its old
            // spot.
            if (_sprite != null)
                Sprite.DrawPosition = new Point(Body.XScreenPixels - TileOffset.X,
                                                          Body.YScreenPixels - TileOffset.Y);
        }

        public IGameWorld WorldService { get; set; }

        /// <summary>
        /// Damages against actors with the same faction will be ignored unless the attacker
        /// defines its faction as a neutral.
        /// </summary>
        /// <param name="dmg"></param>
        /// <returns></returns>
        public bool TryDamage(DamageZone dmg)
        {
            // Actor doesn't belong in a group, so we can never be a friendly-fire.
            // Otherwise, actors belonging to the same faction do not damage eachother.
            if (dmg.Attacker.Faction != CreatureFactions.Neutral)
                if (dmg.Attacker.Faction == this.Faction) return false;

            // Saw blade cannot hurt eachother.
            if (dmg.GetType().Name == "SawBlade" && this.GetType().Name == "SawBlade")
                return false;

            // The material decides which damage types affect this actor; the return value reports
            // whether the damage was taken.
            if (Material.CanDamage(dmg.DamageType))
            {
                TakeDamage(dmg);
                return true;
            }

            return false;
        }
        
        public virtual void TakeDamage(DamageZone dmg)
        {
            // By default any accepted damage destroys the actor outright; Life is not consulted
            // here.
            Destroy();
        }

        /// <summary>
        /// If true, then the actor is destroyed and should have been removed from
        /// all references in your object architecture.
        /// </summary>
        public bool IsExpired { get; private set; }

        /// <summary>
        /// Only flags the actor, so it can be called from collision handlers during an update;
        /// teardown happens on the next UpdateGraphics, and repeated calls before then act as one.
        /// </summary>
        public void Destroy()
        {
            _expireNextFrame = true;
        }

        protected virtual void OnDestroyed()
        {
            Material.OnDestroyed(this);
        }

        public virtual void ValidateIntention()
        {
        }

        /// <summary>
        /// Called in game update loop.
        /// </summary>
        public virtual void UpdateGraphics()
        {
            // Teardown order: mark expired, hide the sprite, destroy the body, raise Destroyed,
            // then OnDestroyed. Handlers therefore already see IsExpired as true.
            if (_expireNextFrame)
            {
                _expireNextFrame = false;
                IsExpired = true;

                if (_sprite != null)
                    Sprite.Invisible = true;
                Body.Destroy();

                // Event arguments are always null here.
                if (Destroyed != null)
                    Destroyed(this, null);

                OnDestroyed();
            }
            
            if (_sprite != null)
            {
                _sprite.Update();
                _sprite.DrawPosition = new Point(Body.XScreenPixels - TileOffset.X,
                                                          Body.YScreenPixels - TileOffset.Y);
            }
        }

        /// <summary>
        /// Called in actor draw method. May be overriden.
        /// </summary>
        public virtual void Draw()
        {
            if (_sprite != null)
                _sprite.Draw();

            // Show the actor's collision area in red, left-corner pixel in white.
            if (IsCollisionAreaVisible)
                DrawCollisionArea();
            if (DebugSettings.DrawKinematicArea && Body is KinematicBody)
                DrawKinematicArea();
            // The editor may want to show bounding boxes.
            if (ShowEditorOverlay && EditorOverlaySprite != null)
            {
                // The overlay follows the main sprite, so an actor showing an overlay must also
                // have a Sprite.
                EditorOverlaySprite.DrawPosition = Sprite.DrawPosition;
                EditorOverlaySprite.Draw();
            }
        }

        /// <summary>
        /// Alpha 96 keeps the debug rectangles translucent over the scene.
        /// </summary>
        static Color collisionRectColor = new Color(255, 0, 0, 96);
        static Color kinematicRectColor = new Color(0, 255, 255, 96);
        static Color movingKinematicRectColor = new Color(128, 255, 0, 96);
        /// <summary>
        /// Visualizes the boundaries of the actor's body.
        /// </summary>
        protected virtual void DrawCollisionArea()
        {
            // Show red across the whole affected area.
            Rectangle dRect = Body.DynamicObstructionRect;
            GraphicsProvider.DrawSolidRectangle(dRect, collisionRectColor, SpriteLayers.UIBackdrop);

            // Let's watch the left-corner pixel in white.
            Rectangle cornerRect = new Rectangle(Body.PositionPixel.X, Body.PositionPixel.Y, 1, 1);
            GraphicsProvider.DrawSolidRectangle(cornerRect, Color.White, SpriteLayers.UIBackdrop);

        }

        // This renders in terms of subpixels, not whole pixels.
        protected void DrawKinematicArea()
        {
            // The union of the current and previous rectangles covers the area swept during this
            // frame.
            Rectangle rect = Rectangle.Union(((Body as KinematicBody).KinematicObstructionRect), 
                                             ((Body as KinematicBody).KinematicObstructionRectPrev));
            // Scaled by 8 before drawing; a rectangle 10 units wide is drawn 80 wide.
            Rectangle drawRect = new Rectangle(rect.X*8, rect.Y*8, rect.Width*8, rect.Height*8);
            Color c = kinematicRectColor;
            if (!Body.Stationary)
                c = movingKinematicRectColor;
            GraphicsProvider.DrawSolidRectangle(drawRect, c, SpriteLayers.UIBackdrop);
            GraphicsProvider.DrawSolidRectangle(drawRect, c, SpriteLayers.UIBackdrop);
        }

        public override string ToString()
        {
            return Body.ToString();
        }

         /// <summary>
        /// Is this actor occupying the tile position provided, relative to the grid system?
        /// </summary>
        internal bool IsInGridPosition(int gridX, int gridY)
        {
            // Check my pixel position against the grid position's pixel boundaries.
            
            if (Body.XScreenPixels < gridX * 16 || Body.XScreenPixels >= gridX * 16 + 16)
                return false;

            // Cells are 16 pixels, lower bound inclusive and upper exclusive: y 31 lies in row 1,
            // y 32 in row 2.
            if (Body.YScreenPixels < gridY * 16 || Body.YScreenPixels >= gridY * 16 + 16)
                return false;

            return true;
        }

        protected void SpawnDebris(int velocityX, int velocityY)
        {
            Debris debris = new Debris(DebrisIndex);
            debris.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
            debris.Body.SetVelocityVector(velocityX, velocityY);
            // Spin follows the horizontal throw: rightward fragments turn counterclockwise, and
            // zero or leftward turn clockwise.
            if (velocityX > 0)
                debris.Sprite.AutoRotateDirection = RotationDirections.Counterclockwise;
            else
                debris.Sprite.AutoRotateDirection = RotationDirections.Clockwise;

            debris.Sprite.AutoRotateFrameDelay = 1;
            WorldService.AddActor(debris);
        }

        /// <summary>
        /// Four fragments, a mirrored pair on each side, with vertical speeds of -384 and 128.
        /// </summary>
        protected void SpawnDebris()
        {
            SpawnDebris(-256, -384);
            SpawnDebris(-256, 128);
            SpawnDebris(256, -384);
            SpawnDebris(256, 128);
        }

        #endregion Methods 

        public abstract void SetIntention();
    }
}
