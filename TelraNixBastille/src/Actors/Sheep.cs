using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// A sheep asleep in a room: the goat wakes it by touching it, and the room's exit stays
    /// locked while any sheep sleeps.
    /// </summary>
    class SleepingSheep : KinematicActor
    {
        private readonly Sprite AwakeSprite;

        public SleepingSheep(int style)
            : base(true, false, ClippingModes.IntangibleToAll)
        {
            Body.Name = "SleepingSheep";
            // The sleeping sprite uses tile column style*2 and the awake sprite uses the next
            // column. For example, style 2 uses columns 4 and 5.
            Sprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(style * 2, 6));
            AwakeSprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(style * 2 + 1, 6));
        }

        public bool Awake { get; private set; }

        protected override void OnIntersection(Actor collidedActor)
        {
            // A sheep wakes only once. Later touches do nothing, and the awake state never
            // reverts.
            if (!Awake && collidedActor is Goat)
            {
                Awake = true;
                Sprite = AwakeSprite;
                SoundEffects.SheepWake.Play();
            }
        }
    }

    /// <summary>
    /// A sheep that stands in the hub once as many stages as its index are cleared.
    /// </summary>
    class RescuedSheep : KinematicActor
    {
        private readonly int Index;

        public RescuedSheep(int index)
            : base(true, true, ClippingModes.IntangibleToAll)
        {
            Body.Name = "RescuedSheep";
            Index = index;
            Sprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 6));
        }

        public GameState GameState { get; set; }

        public override void UpdateGraphics()
        {
            base.UpdateGraphics();
            // The sheep shows only once RegionsCompleted exceeds its index. For example, index 0
            // appears after the first stage is cleared. It stays hidden while no GameState is set.
            Sprite.Invisible = GameState == null || GameState.RegionsCompleted <= Index;
        }
    }

    /// <summary>
    /// A story tablet that shows only once every room of the world is beaten, unless it is
    /// always shown.
    /// </summary>
    class SheepTablet : StoryTablet
    {
        private readonly bool AlwaysShown;

        public SheepTablet(int instanceID, bool alwaysShown)
            : base(instanceID)
        {
            AlwaysShown = alwaysShown;
        }

        public GameState GameState { get; set; }

        private bool Shown
        {
            // Without a GameState, only a tablet that is always shown is visible.
            get { return AlwaysShown || (GameState != null && GameState.IsInReplayMode); }
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            // While the tablet is hidden, touching it does nothing.
            if (Shown)
                base.OnIntersection(collidedActor);
        }

        public override void UpdateGraphics()
        {
            base.UpdateGraphics();
            Sprite.Invisible = !Shown;
        }
    }
}
