using TelraNix.Bastille.Controls;

namespace TelraNix.Bastille.Actors {
    /// <summary>
    /// Text that appears on the action screen.
    /// </summary>
    internal class ActionOverlayText : Control {
        /// <summary>
        /// Number of frames passed to AutoZoom for the "Dead." text.
        /// </summary>
        private readonly int DeadTextTime = 80;

        /// <summary>
        /// Initialize graphics provider.
        /// </summary>
        public override void Initialize() {
            // One sprite serves the region name, the death text and the item text, so each call
            // replaces whatever the others were showing.
            _textSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            _textSprite.Shadowed = true;
            _textSprite.Layer = SpriteLayers.ActionOverlay;
            _roomNumberSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            _roomNumberSprite.Shadowed = true;
            // Saves have their own sprite, so a save message can appear alongside the other texts.
            _saveSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            _saveSprite.Shadowed = true;
            _saveSprite.Layer = SpriteLayers.ActionOverlay;
            base.Initialize();
        }

        /// <summary>
        /// Update state.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime) {
            // All three sprites update every frame, so their fades keep running whether or not new
            // text arrives.
            _roomNumberSprite.Update();
            _textSprite.Update();
            _saveSprite.Update();
            base.Update(gameTime);
        }

        /// <summary>
        /// Resets the overlay once a new room starts.
        /// </summary>
        public void Reset() {
            // Only the shared text sprite is reset. A room number or save message already fading
            // carries over into the new room.
            _textSprite.Reset();
        }

        /// <summary>
        /// Shows the current room number(s).
        /// </summary>
        /// <param name="roomNum">The current room number.</param>
        /// <param name="totalRooms">The total number of rooms in the region.</param>
        public void ShowRoomNumber(RegionTypes regionType, int roomNum, int totalRooms) {
            // The main hub shows no room number.
            if(regionType == RegionTypes.MainHub) {
                return;
            }
            string text = "";
            text += "Room " + roomNum + " of " + totalRooms;
            _roomNumberSprite.Text = text;
            _roomNumberSprite.Center(3);
            _roomNumberSprite.Fade(0, 120, 60);
        }

        /// <summary>
        /// Set the zone name to appear.
        /// </summary>
        /// <param name="regionType">Which region type.</param>
        /// <param name="regionName">Zone name.</param>
        public void RegionNameNotification(RegionTypes regionType, string regionName) {
            _textSprite.Fade(75, 75, 75);
            _textSprite.Text = regionName;
            _textSprite.Center(9);
            _textSprite.DrawColor = Microsoft.Xna.Framework.Color.White;
        }

        /// <summary>
        /// Show the "Dead" text.
        /// </summary>
        public void DeathNotification() {
            // Unlike the timed fades of the other messages, this one calls FadeFull.
            _textSprite.FadeFull();
            _textSprite.Text = "Dead.";
            _textSprite.Center(9);
            _textSprite.AutoZoom(DeadTextTime);
            _textSprite.DrawColor = Microsoft.Xna.Framework.Color.Red;
        }

        /// <summary>
        /// Draw the overlay.
        /// </summary>
        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime) {
            _roomNumberSprite.Draw();
            _textSprite.Draw();
            _saveSprite.Draw();
            base.Draw(gameTime);
        }

        /// <summary>
        /// The player just obtained an item, for example.
        /// </summary>
        public void ObtainItem(string text) {
            _textSprite.Fade(20, 90, 20);
            _textSprite.Text = text;
            _textSprite.Center(7);
            _textSprite.AutoZoom(40);
            _textSprite.DrawColor = Microsoft.Xna.Framework.Color.Orange;
        }

        /// <summary>
        /// The game was just saved.
        /// </summary>
        public void SaveNotification() {
            _saveSprite.Text = "Game saved";
            _saveSprite.Center(25);
            _saveSprite.DrawColor = Microsoft.Xna.Framework.Color.Gray;
            _saveSprite.Fade(10, 60, 30);
        }

        private TextSprite _textSprite;
        private TextSprite _saveSprite;
        private TextSprite _roomNumberSprite;
    }
}
