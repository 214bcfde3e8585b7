/*
 * Door that lets the player goat through while it is open. An intersecting goat with
 * TryingToEnterDoor set is passed to the world service's TryEnterDoor. CurrentState decides both
 * access and the sprite, which UpdateGraphics swaps among open, closed and destroyed images.
 * Bursting a closed door open throws four debris pieces, while ForceUnlock opens it without any.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors
{
    public class Door : KinematicActor
    {
        #region Fields 

        protected Sprite OpenSprite;
        protected Sprite ClosedSprite;
        protected Sprite DestroyedSprite;
        protected bool _wasLocked;
        
        #endregion 

        #region Constructors

        public Door()
            : base(true, false, ClippingModes.IntangibleToAll)
        {
            DebrisIndex = new TileIndex(9, 6);
            OpenSprite = GraphicsProvider.CreateSprite(new TileIndex(1, 2));
            ClosedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 2));
            DestroyedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 0));
            // Starts with the open image; UpdateGraphics replaces it according to CurrentState on
            // its first run.
            Sprite = OpenSprite;

            Body.SetDimensions(3, 3);
        }

        #endregion

        #region Methods

        public void ForceUnlock()
        {
            CurrentState = DoorStates.ForcedOpen;
        }

        public DoorStates CurrentState { get; protected set; }

        /// <summary>
        /// Open and ForcedOpen are left as they are, and Closed becomes Open with four debris
        /// pieces. Any other state, such as Sealed, becomes Open with no debris.
        /// </summary>
        protected void UnlockBurstOpen()
        {
            if (CurrentState == DoorStates.Open || CurrentState == DoorStates.ForcedOpen)
                return;

            if (CurrentState == DoorStates.Closed)
            {
                SpawnDebris(-256, -768);
                SpawnDebris(-256, 0);
                SpawnDebris(256, -768);
                SpawnDebris(256, 0);
            }
            CurrentState = DoorStates.Open;
        }
        protected override void OnIntersection(Actor collidedActor)
        {
            // Sealed and Closed doors ignore every actor; a null actor fails the Goat test below
            // and is ignored too.
            if (CurrentState == DoorStates.Sealed || CurrentState == DoorStates.Closed)
                return;

            // Only goats that are trying to enter get through the door.
            if (collidedActor is Goat && (collidedActor as Goat).TryingToEnterDoor)
            {
                WorldService.TryEnterDoor(this, collidedActor as Creature);
            }
        }

        public override void UpdateGraphics()
        {
            // Any state not listed keeps the previous sprite; the Sprite setter restarts animation
            // only when the image actually changes.
            switch (CurrentState)
            {
                case DoorStates.Closed:
                    Sprite = ClosedSprite;
                    break;
                case DoorStates.Open:
                case DoorStates.ForcedOpen:
                    Sprite = OpenSprite;
                    break;
                case DoorStates.Sealed:
                    Sprite = DestroyedSprite;
                    break;
            }

            // The layer is set on whichever of the three sprites is current, so each gets it once
            // shown.
            Sprite.Layer = SpriteLayers.EnvironmentBackgroundAboveRails;
            base.UpdateGraphics();
        }

        #endregion
    }
}
