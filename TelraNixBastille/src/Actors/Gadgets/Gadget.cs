/*
 * Provides the shared base for gadgets: each gets its own Relay pointing back at it, a group
 * number and a style. A gadget can carry a decal drawn in its group's color. The decal is
 * repositioned on warp and on each graphics update, and drawn before the actor's own sprite.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
    public abstract class Gadget : KinematicActor
    {
        /// <summary>
        /// Eight colors indexed by group number, filled once in the static constructor.
        /// </summary>
        private static readonly Color[] _groupIDColorTable;
        protected GadgetStyles Style;
        protected Sprite Decal;
        public readonly Relay Relay;

        public int GroupID;

        protected Gadget(bool stationary, bool alwaysIgnoreCollisions, ClippingModes clippingMode, int groupID, GadgetStyles style)
            : base(stationary, alwaysIgnoreCollisions, clippingMode)
        {
            this.Style = style;
            this.GroupID = groupID;
            this.Relay = new Relay();
            this.Relay.HostActor = this;
        }

        static Gadget()
        {
            _groupIDColorTable = new Color[8];
            _groupIDColorTable[0] = Color.Red;
            _groupIDColorTable[1] = Color.Blue;
            _groupIDColorTable[2] = Color.Green;
            _groupIDColorTable[3] = Color.Yellow;
            _groupIDColorTable[4] = Color.Brown;
            _groupIDColorTable[5] = Color.Magenta;
            _groupIDColorTable[6] = Color.Cyan;
            _groupIDColorTable[7] = Color.LightGreen;
        }

        /// <summary>
        /// Maps a group number to its color: negative numbers give Gray and numbers of 8 or more
        /// give Black; for example, 2 gives Green.
        /// </summary>
        public static Color GetColorForGroup(int groupID)
        {
            if (groupID < 0)
                return Color.Gray;
            if (groupID >= _groupIDColorTable.Length)
                return Color.Black;
            return _groupIDColorTable[groupID];
        }

        protected void SetDecal(Sprite decal)
        {
            // Returns early when the same sprite object is passed again, so color and layer are
            // only set when the decal actually changes.
            if (this.Decal == decal)
                return;
            // Only the FullDecal style keeps a decal; any other style clears it whatever was
            // passed. A non-null decal reads this.Sprite.Layer, so Sprite must be set before this
            // is called.
            if (this.Style == GadgetStyles.FullDecal)
            {
                this.Decal = decal;
                if (decal != null)
                {
                    this.Decal.DrawColor = GetColorForGroup(GroupID);
                    this.Decal.Layer = this.Sprite.Layer - 1;
                }
            }
            else
            {
                this.Decal = null;
            }
        }

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);
            if (this.Decal != null)
                this.Decal.DrawPosition = new Point(this.Body.XScreenPixels - TileOffset.X, this.Body.YScreenPixels - TileOffset.Y);
        }

        public override void UpdateGraphics()
        {
            if (this.Decal != null)
            {
                this.Decal.DrawPosition = new Point(this.Body.XScreenPixels - TileOffset.X, this.Body.YScreenPixels - TileOffset.Y);
                this.Decal.Update();
            }
            base.UpdateGraphics();
        }

        public override void Draw()
        {
            if (this.Decal != null)
                this.Decal.Draw();
            base.Draw();
        }
    }
}
