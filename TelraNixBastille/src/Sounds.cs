/*
 * A lazily created singleton that maps each SoundEffects value to a loaded Sfx and plays it on
 * request. Static LoadContent must run before any Play: it stores the content manager and the
 * shared SoundPlayer, then fills the dictionary from the Audio/Sfx content folder.
 * DebugSettings.SfxEnabled gates Play, the indexer and LoadContent. With effects disabled nothing
 * is loaded, Play does nothing and the indexer returns null.
 */
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Audio;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;

namespace TelraNix.Bastille.Audio
{
    internal class Sounds
    {
        /// <summary>
        /// Set once, on first access to Instance; nothing here clears it.
        /// </summary>
        private static Sounds _instance;
        /// <summary>
        /// Filled only by the private LoadContent. A SoundEffects value that is not added there
        /// makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<SoundEffects, Sfx> _soundEffectsCollection;
        /// <summary>
        /// Null until static LoadContent assigns it, and LoadWave depends on it.
        /// </summary>
        private ContentManager Content;

        public static Sounds Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Sounds();

                return _instance;
            }
        }

        public static void Play(SoundEffects sound)
        {
            // Checks the flag itself because the indexer returns null when effects are off, and
            // calling Play on that null would throw.
            if (DebugSettings.SfxEnabled)
                Instance[sound].Play();
        }

        public Sfx this[SoundEffects soundEffect]
        {
            get
            {
                if (!DebugSettings.SfxEnabled)
                    return null;

                return _soundEffectsCollection[soundEffect];
            }
        }

        private Sounds()
        {
            _soundEffectsCollection = new Dictionary<SoundEffects, Sfx>();
        }

        SoundEffect LoadWave(String name)
        {
            // Asset names are relative to Audio/Sfx/ in the content root, so "tap" loads
            // Audio/Sfx/tap.
            return Content.Load<SoundEffect>("Audio/Sfx/" + name);
        }

        public static void LoadContent(IContentService contentService, SoundPlayer soundPlayer)
        {
            if (!DebugSettings.SfxEnabled)
                return;

            // Reading Instance here creates the singleton, so the following lines can use
            // _instance directly. Sfx.SoundPlayer is set before any Sfx is built.
            Instance.Content = contentService.Content;
            Sfx.SoundPlayer = soundPlayer;
            _instance.LoadContent();
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second call throws ArgumentException on the first duplicate
        /// key. Every entry passes Sfx a float between 0.05 and 1.0. Machinery_LP and Saw_LP also
        /// pass true as a third argument, and MagicHat passes false explicitly.
        /// </summary>
        private void LoadContent()
        {
            _soundEffectsCollection.Add(SoundEffects.Tap, new Sfx(LoadWave("tap"), 0.27f));
            _soundEffectsCollection.Add(SoundEffects.ArcConnect, new Sfx(LoadWave("ArcConnect"), 0.5f));
            _soundEffectsCollection.Add(SoundEffects.ArcDisconnect, new Sfx(LoadWave("ArcDisconnect"), 0.5f));
            _soundEffectsCollection.Add(SoundEffects.BoneRattle, new Sfx(LoadWave("BoneRattle"), 0.3f));
            // Several keys load files with other names, such as DoorOpen from DoorOpen2 and
            // ElevatorStart from ElevatorStop2. Callers refer to sounds by key, never by file
            // name.
            _soundEffectsCollection.Add(SoundEffects.DoorOpen, new Sfx(LoadWave("DoorOpen2"), 0.5f));
            _soundEffectsCollection.Add(SoundEffects.Explosion, new Sfx(LoadWave("Explosion1"), 0.7f));
            _soundEffectsCollection.Add(SoundEffects.FireShot, new Sfx(LoadWave("FireShot"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.Jump, new Sfx(LoadWave("Jump"), 0.25f));
            _soundEffectsCollection.Add(SoundEffects.Land, new Sfx(LoadWave("Land"), 0.3f));
            _soundEffectsCollection.Add(SoundEffects.PlankUp, new Sfx(LoadWave("PlankUp"), 0.3f));
            _soundEffectsCollection.Add(SoundEffects.PlankDown, new Sfx(LoadWave("PlankDown"), 0.3f));
            _soundEffectsCollection.Add(SoundEffects.Razz, new Sfx(LoadWave("Razz"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.RockThud, new Sfx(LoadWave("RockThud4"), 0.75f));
            _soundEffectsCollection.Add(SoundEffects.StoneMoveStart, new Sfx(LoadWave("StoneMoveStart"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.StoneMoveEnd, new Sfx(LoadWave("StoneMoveEnd"), 0.3f));
            _soundEffectsCollection.Add(SoundEffects.ItemGet, new Sfx(LoadWave("ItemGet"), 0.6f));
            _soundEffectsCollection.Add(SoundEffects.PlayerDie, new Sfx(LoadWave("Die"), 1.0f));
            _soundEffectsCollection.Add(SoundEffects.Warp, new Sfx(LoadWave("Warp"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.Recall, new Sfx(LoadWave("Recall"), 0.3f));
            _soundEffectsCollection.Add(SoundEffects.Dash, new Sfx(LoadWave("Dash"), 0.35f));
            _soundEffectsCollection.Add(SoundEffects.Boing, new Sfx(LoadWave("Boing"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.Squeak, new Sfx(LoadWave("Squeak"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.ButtonDown, new Sfx(LoadWave("click_in"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.ButtonUp, new Sfx(LoadWave("click_out"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.CursorSelect, new Sfx(LoadWave("cursor_select"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.CursorMove, new Sfx(LoadWave("cursor_move5"), 0.25f));
            _soundEffectsCollection.Add(SoundEffects.GameStart, new Sfx(LoadWave("gamestart"), 0.8f));
            _soundEffectsCollection.Add(SoundEffects.Tablet, new Sfx(LoadWave("tablet"), 0.6f));
            _soundEffectsCollection.Add(SoundEffects.SheepWake, new Sfx(LoadWave("sheepwake"), 0.6f));
            _soundEffectsCollection.Add(SoundEffects.Skull, new Sfx(LoadWave("skull"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.PowerOn, new Sfx(LoadWave("PowerOn1"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.PowerOff, new Sfx(LoadWave("PowerOff1"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.Woodbreak, new Sfx(LoadWave("Woodbreak"), 0.4f));
            _soundEffectsCollection.Add(SoundEffects.TelraNixLogo, new Sfx(LoadWave("TelraNixLogo"), 0.5f));
            _soundEffectsCollection.Add(SoundEffects.Machinery_LP, new Sfx(LoadWave("TSK1_Machine_Gears_Loop10"), 0.05f, true));
            _soundEffectsCollection.Add(SoundEffects.MagicHat, new Sfx(LoadWave("MagicHat"),0.45f, false));
            _soundEffectsCollection.Add(SoundEffects.KeyPickup, new Sfx(LoadWave("KeyPickup"), 0.55f));
            _soundEffectsCollection.Add(SoundEffects.KeyHitDoor, new Sfx(LoadWave("Keystab"),0.65f));
            _soundEffectsCollection.Add(SoundEffects.ElevatorStart, new Sfx(LoadWave("ElevatorStop2"), 0.55f));
            _soundEffectsCollection.Add(SoundEffects.ElevatorStop, new Sfx(LoadWave("ElevatorStop1"), 0.22f));
            _soundEffectsCollection.Add(SoundEffects.TimerReset, new Sfx(LoadWave("timer_reset"), 0.35f));
            _soundEffectsCollection.Add(SoundEffects.TimerStart, new Sfx(LoadWave("timer_start"), 0.35f));
            _soundEffectsCollection.Add(SoundEffects.Mousey, new Sfx(LoadWave("mousey"), 0.15f));
            _soundEffectsCollection.Add(SoundEffects.Saw_LP, new Sfx(LoadWave("Saw_LP"), 0.1f, true));
        }
    }
}
