/*
 * Implements a collectible gem that falls under gravity and is drawn inside a bubble. Dynamic
 * bodies pass through it while intersections are still reported. Touching an item obtainer grants
 * item 112, plays the pickup sound and destroys the gem. If the room has an exit, a flying key
 * sprite is spawned at the gem's screen position, bounced away from that exit and pushed north.
 */
using TelraNix.Engine;
using TelraNix.Bastille.Actors.Dynamics;

namespace TelraNix.Bastille.Actors {
    /// <summary>
    /// Physical representation of a generic pickup gem.
    /// </summary>
    internal class PickupGem : KinematicActor {
        private const int GemIndex = 112;

        /// <summary>
        /// Creates a new gem.
        /// </summary>
        public PickupGem() : base(BodyTypes.DynamicBody) {
            Material = Materials.Item;
            KinematicBody.Name = "Gem";
            KinematicBody.AffectedByGravity = true;
            KinematicBody.DoNotClipDynamics = true;
            Body.IgnoreIntersections = false;
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(9, 4, 4, 10));
        }

        /// <summary>
        /// The gem bumped a player :)
        /// </summary>
        protected override void OnIntersection(Actor collidedActor) {
            // A gem that has already expired grants nothing, so its handling below does not
            // repeat.
            if(IsExpired) {
                return;
            }

            if(collidedActor is IItemObtainer) {
                (collidedActor as IItemObtainer).ObtainItem(GemIndex);
                SoundEffects.KeyPickup.Play();
                Destroy();

                Actor doorExit = WorldService.GetRoomExit();
                // A room without an exit still grants the item; only the key sprite is skipped.
                if(doorExit != null) {
                    FlyingKeySprite key = new FlyingKeySprite(doorExit);
                    key.WarpToScreenPosition(ScreenPosition);
                    key.BounceAwayFromTarget(3);
                    key.Body.SetMinimumVelocity(Directions.North, 0x100);
                    WorldService.AddActor(key);
                }
            }
        }

        /// <summary>
        /// Updates the graphics, including the bubble around the gem.
        /// </summary>
        public override void UpdateGraphics() {
            // The bubble sprite is created on the first graphics update, so Draw has to tolerate a
            // null bubble before then.
            if(_bubble == null) {
                _bubble = GraphicsProvider.CreateSprite(new TileIndex(9, 5, 3, 7));
            }
            _bubble.DrawPosition = TopLeftPositionPixel;
            _bubble.Update();
            base.UpdateGraphics();
        }

        /// <summary>
        /// Draws the gem.
        /// </summary>
        public override void Draw() {
            if(_bubble != null) {
                _bubble.Draw();
            }
            base.Draw();
        }

        private Sprite _bubble;
    }
}
