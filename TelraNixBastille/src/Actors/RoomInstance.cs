/*
 * Runs one room of play. Actors added with AddActor or loaded from a RoomDef wait in NextActors
 * until the next Update. That Update wires them into collision, power, rails, story text, exit and
 * game-state links, then moves them into Actors. Each Update then drops expired actors, steps
 * collision, lets every actor set and then validate its intention, reconciles looping sounds and
 * refreshes graphics, in that order. Clear resets every shared service, and LoadFromDefinition
 * calls it when the room is not already cleared. Actors also query the room for hero sighting,
 * remaining keys and door entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Kinematics;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Gadgets;
using TelraNix.Bastille.Action;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    public class RoomInstance : Control, IGameWorld
    {
        #region Private Fields
        
        private readonly ISoundEffectsService AudioService;

        private readonly CollisionService CollisionProvider;

        private readonly PowerPlant PowerPlant;

        private readonly RailSystem RailSystem;

        /// <summary>
        /// The viewer the room's story tablets show their text in; set by the action scene.
        /// </summary>
        public StoryTextViewer CurrentStoryTextViewer { get; set; }

        /// <summary>
        /// Actors holds the live actors and NextActors those queued since the last Update.
        /// ExpiredActors is scratch space, so Actors is never changed while it is being enumerated.
        /// </summary>
        private readonly List<Actor> Actors = new List<Actor>();
        private readonly List<Actor> NextActors = new List<Actor>();
        private readonly List<Actor> ExpiredActors = new List<Actor>();

        /// <summary>
        /// Holds one sound instance per Sfx, shared by all looping emitters making that sound; the
        /// two Sfx lists are per-frame scratch.
        /// </summary>
        private Dictionary<Sfx, SoundEffectInstance> _soundInstanceTable = new Dictionary<Sfx, SoundEffectInstance> { };
        private List<Sfx> _loopingSoundsPlayingThisFrame = new List<Sfx> { };
        private List<Sfx> _loopingSoundsToRemove = new List<Sfx> { };
        private List<ILoopingSoundEmitter> _loopingSoundEmitters = new List<ILoopingSoundEmitter> { };
        #endregion

        #region Public Interface
        
        public event DoorEventHandler PlayerEnteredDoor;

        public RoomInstance(
            Microsoft.Xna.Framework.Game game,
            int screenWidthInTiles, 
            int screenHeightInTiles)
        {
            AudioService = this.Game.Services.GetService(typeof(ISoundEffectsService))
                as ISoundEffectsService;

            // At 16 pixels per tile, a 20 by 12 tile screen gives a 320 by 192 pixel collision
            // area, the same size set for Width and Height below.
            CollisionProvider = new CollisionService(screenWidthInTiles * 16, screenHeightInTiles * 16);
            PowerPlant = new PowerPlant(Constants.GroupIDMax);
            RailSystem = new RailSystem();

            Width = screenWidthInTiles * 16;
            Height = screenHeightInTiles * 16;
            EnabledChanged += RoomInstance_EnabledChanged;
            
            // Leaves the room empty with _cleared set, so Draw paints black until a definition
            // loads.
            Clear();
        }

        /// <summary>
        /// Pausing keeps looping sounds at their position so Resume continues them, and player
        /// input stays suspended for as long as the room is disabled.
        /// </summary>
        void RoomInstance_EnabledChanged(object sender, EventArgs e)
        {
            if (!Enabled)
            {
                BastilleGame.PlayerOneController.SuspendEntityInput = true;
                foreach (var instance in _soundInstanceTable.Values)
                {
                    instance.Pause();
                }
            }
            else
            {
                BastilleGame.PlayerOneController.SuspendEntityInput = false;
                foreach (var instance in _soundInstanceTable.Values)
                {
                    instance.Resume();
                }
            }
        }

        /// <summary>
        /// Actors from the definition only go into NextActors. They are wired to this room and to
        /// the stored game state on the next Update, so _gameState just has to be set before then.
        /// </summary>
        public void LoadFromDefinition(RoomDef roomDef, GameState gameState)
        {
            if (!_cleared)
                Clear();
            roomDef.PopulateActorList(NextActors, false);
            _gameState = gameState;
            _cleared = false;
        }

        /// <summary>
        /// Stops and forgets every sound instance, disconnects all relays and collision bodies, and
        /// empties all three actor lists, including queued actors.
        /// </summary>
        public void Clear()
        {
            _roomExit = null;
            if (CurrentStoryTextViewer != null)
                CurrentStoryTextViewer.ClearTextProviders();
            CollisionProvider.ClearBodies();
            PowerPlant.DisconnectAll();
            ExpiredActors.Clear();
            NextActors.Clear();
            Actors.Clear();
            RailSystem.Clear();
            _loopingSoundEmitters.Clear();
            foreach (var instance in _soundInstanceTable.Values)
                instance.Stop();
            _soundInstanceTable.Clear();
            _cleared = true;
        }

        public bool HasMousePickup
        {
            get
            {
                foreach (var actor in Actors)
                {
                    if (actor is MousePickup && !(actor as MousePickup).AlreadyPickedUp)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counts soul sprites headed for the room exit, pickup keys, and sleeping sheep that are
        /// not awake. Only Actors is scanned, so actors queued since the last Update are not
        /// counted.
        /// </summary>
        public int GetTotalKeysRemaining()
        {
            int total = 0;
            foreach (var actor in Actors)
            {
                if (actor is SoulSprite && (actor as SoulSprite).TargetActor is RoomExit)
                    ++total;
                if (actor is PickupKey)
                    ++total;
                else if (actor is SleepingSheep && !(actor as SleepingSheep).Awake)
                    ++total;
            }
            return total;
        }

        public bool ActivatePersistentSwitch
        {
            get;
            set;
        }

        public void TryEnterDoor(Door door, Creature creature)
        {
            if (PlayerEnteredDoor != null)
                PlayerEnteredDoor(door, creature);
        }

        /// <summary>
        /// Returns the first hero, in Actors order, that is on the side the looker faces, within 8
        /// pixels vertically and in line of sight. Facing Left skips heroes with larger X; any
        /// other facing skips heroes with smaller X; equal X passes either way. A looker at Y 100
        /// accepts heroes with Y from 92 to 108 inclusive.
        /// </summary>
        public Creature GetHeroOnSamePlaneVisible(Creature lookingCreature)
        {
            foreach (var actor in Actors)
            {
                var creature = actor as Creature;
                if (creature == null || creature.Faction != CreatureFactions.Heroes)
                    continue;
                if (lookingCreature.Facing == Directions.Left)
                {
                    if (creature.Body.XScreenPixels > lookingCreature.Body.XScreenPixels)
                        continue;
                }
                else
                {
                    if (creature.Body.XScreenPixels < lookingCreature.Body.XScreenPixels)
                        continue;
                }
                if (lookingCreature.Body.YScreenPixels <= creature.Body.YScreenPixels + 8 &&
                    lookingCreature.Body.YScreenPixels >= creature.Body.YScreenPixels - 8 &&
                    CollisionProvider.LineOfSightBetweenBodies(lookingCreature.Body, creature.Body))
                {
                    return creature;
                }
            }
            return null;
        }

        /// <summary>
        /// The actor joins on the next Update. Because only NextActors changes here, an actor may
        /// call this while Actors is being iterated.
        /// </summary>
        public void AddActor(Actor actor)
        {
            NextActors.Add(actor);
        }

        public override void Update(GameTime gameTime)
        {
            // New actors are wired in before removal and the collision step, so an actor added
            // this frame takes part in this frame's intentions.
            AssignNextActors();
            RemoveExpiredActors();
            CollisionProvider.Update();

            // All actors set intentions before any validates, so validation sees every actor's
            // intention for this frame.
            foreach (var actor in Actors)
                actor.SetIntention();
            foreach (var actor in Actors)
                actor.ValidateIntention();

            #region Sound Effects
            // A sound plays while at least one emitter is making it. Each Sfx gets one instance,
            // started the first frame it is wanted, then stopped and dropped the first frame no
            // emitter wants it.
            _loopingSoundsPlayingThisFrame.Clear();
            _loopingSoundsToRemove.Clear();
            foreach (var soundEmitter in _loopingSoundEmitters)
            {
                if (soundEmitter.IsMakingSound)
                {
                    if (!_loopingSoundsPlayingThisFrame.Contains(soundEmitter.EmitterSound))
                        _loopingSoundsPlayingThisFrame.Add(soundEmitter.EmitterSound);
                    if (!_soundInstanceTable.ContainsKey(soundEmitter.EmitterSound))
                    {
                        _soundInstanceTable[soundEmitter.EmitterSound] = soundEmitter.EmitterSound.Play();
                    }
                }
            }
            foreach (var sfx in _soundInstanceTable.Keys)
            {
                if (!_loopingSoundsPlayingThisFrame.Contains(sfx))
                {
                    _soundInstanceTable[sfx].Stop();
                    _loopingSoundsToRemove.Add(sfx);
                }
            }
            // Removal waits until here because the dictionary can't change while its Keys are
            // being enumerated.
            foreach (var sfx in _loopingSoundsToRemove)
            {
                _soundInstanceTable.Remove(sfx);
            }
            #endregion

            foreach (var actor in Actors)
                actor.UpdateGraphics();
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Actors that expired while queued are dropped without being wired. Each type or interface
        /// an actor matches adds one link, so a single actor can receive several.
        /// </summary>
        private void AssignNextActors()
        {
            foreach (var actor in NextActors)
            {
                if (!actor.IsExpired)
                {
                    actor.WorldService = this;
                    CollisionProvider.AddBody(actor.Body);
                    if (actor is Gadget)
                        PowerPlant.ConnectRelay((actor as Gadget).Relay, (actor as Gadget).GroupID);
                    if (actor is IRailConsumer)
                        (actor as IRailConsumer).RailProvider = RailSystem;
                    if (actor is IRailProvider)
                        RailSystem.AddRail(actor as IRailProvider);
                    if (actor is IStoryTextProvider && CurrentStoryTextViewer != null)
                        CurrentStoryTextViewer.AddStoryProvider(actor as IStoryTextProvider);
                    if (actor is RoomExit)
                    {
                        (actor as RoomExit).HostRoom = this;
                        _roomExit = actor;
                    }
                    if (actor is ScarabLink)
                        (actor as ScarabLink).HostRoom = this;
                    if (actor is RegionEntrance)
                        (actor as RegionEntrance).GameState = _gameState;
                    if (actor is RescuedSheep)
                        (actor as RescuedSheep).GameState = _gameState;
                    if (actor is SheepTablet)
                        (actor as SheepTablet).GameState = _gameState;
                    if (actor is ILoopingSoundEmitter)
                        _loopingSoundEmitters.Add(actor as ILoopingSoundEmitter);
                    // In infinite hat mode a mouse pickup is destroyed as it is wired, yet it is
                    // still added to Actors below.
                    if (actor is MousePickup && SceneManager.ActionSceneInstance.InfiniteHatMode)
                    {
                        actor.Destroy();
                    }
                    Actors.Add(actor);
                }
            }
            NextActors.Clear();
        }

        public Actor GetRoomExit()
        {
            return _roomExit;
        }

        public GameState GameState
        {
            get { return _gameState; }
        }

        /// <summary>
        /// Opens every door of the room, whatever its state.
        /// </summary>
        public void UnlockAllDoorsInHub()
        {
            // NextActors is included so that doors queued by LoadFromDefinition are unlocked even
            // before the first Update wires them.
            foreach (var actor in Actors.Concat(NextActors))
            {
                var door = actor as Door;
                if (door != null)
                    door.ForceUnlock();
            }
        }

        public event EventHandler PersistentSwitchActivated;
        private bool _cleared;
        private GameState _gameState;
        private Actor _roomExit;

        private void RoomInstance_Activated(object sender, EventArgs e)
        {
            if (PersistentSwitchActivated != null)
                PersistentSwitchActivated(this, null);
        }

        /// <summary>
        /// Collects expired actors first and removes them afterwards, since Actors can't change
        /// during its own enumeration. Each removed actor is detached from collision and, where it
        /// applies, from its power group and the looping sound list.
        /// </summary>
        private void RemoveExpiredActors()
        {
            foreach (var actor in Actors)
                if (actor.IsExpired)
                    ExpiredActors.Add(actor);
            foreach (var actor in ExpiredActors)
            {
                Actors.Remove(actor);
                CollisionProvider.RemoveBody(actor.Body);
                if (actor is Gadget)
                    PowerPlant.DisconnectRelay((actor as Gadget).Relay, (actor as Gadget).GroupID);
                if (actor is ILoopingSoundEmitter)
                    _loopingSoundEmitters.Remove(actor as ILoopingSoundEmitter);
            }
            ExpiredActors.Clear();
        }

        public bool IsCleared { get { return _cleared; } }

        public Color BackgroundColor;

        public override void Draw(GameTime gameTime)
        {
            // A cleared room is drawn as plain black.
            Color c = _cleared ? Color.Black : BackgroundColor;
            GraphicsProvider.DrawSolidRectangle(MyArea, c, SpriteLayers.DistantBackground);
            foreach (var actor in Actors)
                actor.Draw();
            base.Draw(gameTime);
        }

        public override string ToString()
        {
            return "Actors: " + Actors.Count + ", " +
                "CollisionProvider: " + CollisionProvider.ToString();
        }
        #endregion
    }
}
