/*
 * Draws debug text on screen: a fixed Text line, the ToString of each registered object, and a
 * short event log that stacks up from the bottom. Log adds an entry. Update, called once per
 * frame, ages the entries and drops each one after EventLifeDuration frames. Draw renders all
 * three with a one-pixel black shadow. Draw and Update are DEBUG-conditional, so other builds drop
 * their calls, while Log still caps the queue at MaxLogSize.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille
{
    public static class DebugHud
    {
        private static readonly Vector2 TextPosition = new Vector2(10, 14);

        class LogEvent
        {
            public readonly string Text;
            /// <summary>
            /// Starts at EventLifeDuration and counts down by one per Update.
            /// </summary>
            int _lifeTimer;

            public LogEvent(string text)
            {
                Text = text;
                _lifeTimer = EventLifeDuration;
            }
            
            public void Tick()
            {
                --_lifeTimer;
            }

            public bool Expired
            {
                get
                {
                    return _lifeTimer <= 0;
                }
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// stores registered objects for easy viewing
        /// </summary>
        static List<object> _registration = new List<object>();

        private static List<LogEvent> _eventsToRemove = new List<LogEvent>();
        private static List<LogEvent> _eventLogQueue = new List<LogEvent>(MaxLogSize);

        /// <summary>
        /// Gets or sets the hud string.
        /// </summary>
        public static string Text { get; set; }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public static SpriteFont Font { get; set; }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (Text != null)
            {
                ShadowDraw(spriteBatch, Text, TextPosition);                
            }

            if (_registration.Count != 0)
            {
                for (int i = 0; i < _registration.Count; i++)
                {
                    // Registered items sit 24 pixels apart, starting at y = 74, since i = 0 gives
                    // 50 + 24.
                    ShadowDraw(spriteBatch, _registration[i].ToString(), new Vector2(10, 50 + (i + 1) * 24));
                    
                }
            }

            // Bottom-aligns the log: with 8 entries, the oldest is drawn at y = 500 and the newest
            // at y = 640.
            int drawPosition = 660 - _eventLogQueue.Count * 20;
            for (int i = 0; i < _eventLogQueue.Count; i++)
            {
                ShadowDraw(spriteBatch, _eventLogQueue[i].ToString(), new Vector2(10, drawPosition + i * 20));
            }
        }

        private static void ShadowDraw(SpriteBatch spriteBatch, string text, Vector2 position)
        {
            Vector2 shadowPosition = position + new Vector2(1, 1);

            spriteBatch.DrawString(Font, text, shadowPosition, Color.Black);
            spriteBatch.DrawString(Font, text, position, Color.Yellow);
        }

        /// <summary>
        /// 2 seconds times 60 gives 120 frames.
        /// </summary>
        static readonly int EventLifeDuration = (int)TimeSpan.FromSeconds(2).TotalSeconds * 60;

        const int MaxLogSize = 8;

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Update()
        {


            // Expired entries are gathered first because removing from a List during foreach would
            // throw.
            foreach (var e in _eventLogQueue)
            {
                e.Tick();
                if (e.Expired)
                    _eventsToRemove.Add(e);
            }

            foreach (var e in _eventsToRemove)
            {
                _eventLogQueue.Remove(e);
            }

            _eventsToRemove.Clear();
        }


        public static void Register(object o)
        {
            // Contains uses Equals, so an object equal to one already registered is not added
            // twice.
            if (!_registration.Contains(o))
                _registration.Add(o);
        }

        public static void ClearRegistration()
        {
            _registration.Clear();
        }

        public static void Log(object o)
        {
            if (o == null)
                return;

            LogEvent e = new LogEvent(o.ToString());
            _eventLogQueue.Add(e);
            // Keeps at most MaxLogSize entries, 8, by dropping the oldest.
            if (_eventLogQueue.Count > MaxLogSize)
                _eventLogQueue.RemoveAt(0);
        }
    }
}
