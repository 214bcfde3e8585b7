/*
 * Adds a gear and a belt to a pusher block, and plays start and stop sounds as the base class
 * reports motion. The gear turns by how far the block has moved from its neutral position, and the
 * belt sits behind it facing the move direction. Both sprites are created lazily on the first
 * SetIntention call.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Audio;
namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class GearBlock : PusherBase
    {
        private Sprite _gear;
        private Sprite _belt;
        private readonly Sprite ActiveDecal;
        private readonly Sprite InactiveDecal;
        private Point _neutralPosition;
        private Point _targetPosition;

        public override void SetIntention()
        {
            //this is here instead of the constructor because gears have to be added
            //to the world for monogame to have loaded their sprites
            if (_gear == null)
            {
                _gear = GraphicsProvider.CreateSprite(new TileIndex(14, 12));
                _gear.DrawPosition = this.TopLeftPositionPixel;
                _gear.Layer = SpriteLayers.EnvironmentGears;
                _gear.RotationFine = true;

                _belt = GraphicsProvider.CreateSprite(new TileIndex(7, 11));
                _belt.DrawPosition = this.TopLeftPositionPixel;
                _belt.Layer = SpriteLayers.EnvironmentBehindGears;
                _belt.Rotation = this.MoveDirection;
            }
            base.SetIntention();
        }

        protected override void OnMove()
        {
            SoundEffects.StoneMoveStart.Play();
        }

        protected override void OnStopMoving()
        {
            Sounds.Play(SoundEffects.StoneMoveEnd);
        }

        private int DistanceFromOrigin
        {
            get
            {
                // The cast truncates the straight-line distance; a neutral position of (0,0) and a
                // position of (3,4) give 5, and the gear's rotation is set to that number.
                Vector2 a = _neutralPosition.ToVector2();
                Vector2 b = this.ScreenPosition.ToVector2();
                float d = Vector2.Distance(a, b);
                return (int)d;
            }
        }

        public override void UpdateGraphics()
        {
            // _gear is used without a null check, so SetIntention must have run before the first
            // graphics update.
            this._gear.SetRotation(this.DistanceFromOrigin);
            this._gear.Update();

            if (this.Style == GadgetStyles.FullDecal)
                SetDecal(Activated ? ActiveDecal : InactiveDecal);

            base.UpdateGraphics();
        }

        public override void Draw()
        {
            // Draw, unlike UpdateGraphics, handles the sprites not being created yet.
            if (this._gear != null)
            {
                _gear.Draw();
                _belt.Draw();
            }
            base.Draw();
        }
    }
}
