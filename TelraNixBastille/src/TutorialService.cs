/*
 * Shows queued tutorial prompts one at a time, each waiting for a controller button. QueueMessage
 * adds to a first-in, first-out queue. Update takes the next message when none is current,
 * activates it on first use, marks it complete when its ActionButton is newly pressed, and updates
 * its fade-in. It drops the message once it is complete, so the following message is picked up on
 * the next Update. Draw shows only the current message.
 */
using System.Collections.Generic;
using TelraNix.Bastille.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille
{
    class TutorialService : Control
    {
        TutorialMessage _currentMessage;
        Queue<TutorialMessage> _messageQueue = new Queue<TutorialMessage>();

        public override void Initialize()
        {                                    
            base.Initialize();
        }

        /// <summary>
        /// Returns null on an empty queue, so Update shows nothing until QueueMessage adds a
        /// message.
        /// </summary>
        TutorialMessage GetNextMessage()
        {
            if (_messageQueue.Count == 0)
            {
                return null;
            }
            else 
            {
                return _messageQueue.Dequeue();
            }
        }

        public void QueueMessage( TutorialMessage msg )
        {
            _messageQueue.Enqueue(msg);
        }

        public override void Update( GameTime gameTime )
        {
            if (_currentMessage == null)
            {
                _currentMessage = GetNextMessage();
            }
            if (_currentMessage != null)
            {
                // Activation creates the message's sprites, so it has to happen before the
                // message's Update or Draw; doing it here delays sprite creation until the message
                // is actually shown.
                if (_currentMessage.Active == false)
                {
                    _currentMessage.Activate(GraphicsProvider);
                }

                if (MyController.IsButtonNew(_currentMessage.ActionButton))
                {
                    _currentMessage.MarkComplete();
                }
                // A message still gets one Update on the call where it is marked complete, then it
                // is dropped before Draw, and the next message appears on the following Update.
                _currentMessage.Update();
                if (_currentMessage.Complete)
                {
                    _currentMessage = null;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw( GameTime gameTime )
        {
            if (_currentMessage != null)
            {
                _currentMessage.Draw();
            }
        }
    }

    class TutorialMessage
    {
        /// <summary>
        /// Number of Update calls the text takes to brighten from dark to full white.
        /// </summary>
        readonly int FadeInTime = 90;
        TextSprite _messageTextSprite;
        Sprite _buttonIconSprite;

        public string ActionText;
        public Buttons ActionButton;

        int _fadeInTimer;
        public bool Active { get; private set; }

        public void Activate( IGraphicsService gfx )
        {
            Active = true;
            _fadeInTimer = FadeInTime;
            _messageTextSprite = gfx.CreateTextSprite( Fonts.Vinque );
            // Without ActionText, a fixed default line is shown.
            _messageTextSprite.Text = ActionText ?? "Press { to Jump.";
            _messageTextSprite.Shadowed = true;
            _messageTextSprite.SetPosition( 3, 22 );
            _buttonIconSprite = gfx.CreateButtonIcon( ActionButton );
            // The icon sits at a fixed pixel position, independent of where the text is placed.
            _buttonIconSprite.DrawPosition = new Point(80, 176);
            _buttonIconSprite.Layer = SpriteLayers.UIGraphics;
        }

        public bool Complete { get; private set; }
        public void MarkComplete()
        {
            Complete = true;
        }
    
        public void Update()
        {                        
            if (_fadeInTimer > 0)
            {
                if ((_fadeInTimer-=1) < 0)
                {
                    _fadeInTimer = 0;
                }

                // This ramps a grey level, not transparency: alpha stays at 1 and only the colour
                // channels rise, so 45 of 90 remaining gives mid grey (0.5).
                float alpha = 1.0f - ((float)_fadeInTimer / (float)FadeInTime);
                _messageTextSprite.DrawColor = new Color( alpha, alpha, alpha, 1.0f );
            }
            else
            {
                _messageTextSprite.DrawColor = Color.White;
            }
            // The button icon copies the text colour, so both fade in together.
            _buttonIconSprite.DrawColor = _messageTextSprite.DrawColor;
            _messageTextSprite.Update();
        }

        /// <summary>
        /// Valid only after Activate, since both sprites are created there.
        /// </summary>
        public void Draw()
        {
            _messageTextSprite.Draw();
            _buttonIconSprite.Draw();
        }
    }
}
