using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// A tablet the goat reads by standing at it: while he does, its story text (from the world,
    /// by instance ID) is shown, in the half of the screen away from the tablet.
    /// </summary>
    class StoryTablet : KinematicActor, IStoryTextProvider
    {
        /// <summary>
        /// Each goat intersection resets the timer to this and each SetIntention counts it down, so
        /// the tablet stays active until about two updates pass without the goat on it.
        /// </summary>
        private const int GoatLeftTime = 2;

        private int _goatPresentTimer;
        private bool _deactivated;

        public StoryTablet(int instanceID)
            : base(true, false, ClippingModes.IntangibleToAll)
        {
            InstanceID = instanceID;
            Body.Name = "StoryTablet";
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(3, 15));
            Sprite.Layer = SpriteLayers.EnvironmentBackgroundAboveRails;
            CurrentColor = Color.White;
        }

        public int InstanceID { get; private set; }

        public string Text
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The text is the world's story text for the instance ID.
        /// </summary>
        public bool HasCustomText
        {
            get { return false; }
        }

        public int Intensity
        {
            get { return 200; }
        }

        public bool Active
        {
            get { return _goatPresentTimer > 0 && !_deactivated; }
        }

        public Color CurrentColor { get; protected set; }

        public int DrawRow
        {
            // A tablet at or below the middle tile row shows text on row 0, otherwise on the last
            // row. For example, y 100 px is tile 6 by integer division by 16.
            get { return Body.YScreenPixels / 16 >= Constants.RoomHeightInTiles / 2 ? 0 : Constants.RoomHeightInTiles - 1; }
        }

        public void Deactivate()
        {
            _deactivated = true;
        }

        public void MarkTextComplete()
        {
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            if (collidedActor is Goat)
            {
                // Only on arrival, with the timer already run out, does the tablet re-arm after
                // Deactivate and play its sound. Staying on it neither replays the sound nor
                // undoes Deactivate.
                if (_goatPresentTimer == 0)
                {
                    _deactivated = false;
                    SoundEffects.Tablet.Play();
                }
                _goatPresentTimer = GoatLeftTime;
            }
        }

        public override void SetIntention()
        {
            // The timer stops at 0 and is counted down before the base step.
            if (_goatPresentTimer > 0)
                _goatPresentTimer--;
            base.SetIntention();
        }
    }
}
