/*
 * Provides a Button that reports through a Ticker actor, which is created and added to the world
 * on the first SetIntention, preset complete or reset according to SwitchMode. A press starts the
 * ticker. When the ticker completes, the relay is set locally to On or Off to match SwitchMode,
 * and once the sensor is activated, no longer touched and the ticker complete, the ticker is
 * reset. The space and bump variants differ in tile art and in the bump flag. The bump variant
 * also draws a lazily created cage sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
    /// <summary>
    /// A timed sensor triggered by blocks, with a bump and a space variant.
    /// </summary>
    internal abstract class BlockSensor : Button
    {
        /// <summary>
        /// Kept so the ticker can be built later in SetIntention, once the world service is
        /// available.
        /// </summary>
        private readonly MoveSpeeds TickerMoveSpeed;
        public readonly bool IsBumpSensor;
        protected Ticker _ticker;
        /// <summary>
        /// Subclass constructors may replace this before the ticker is built; the space variant
        /// uses (14,7)'s neighbour (14,8).
        /// </summary>
        protected TileIndex _tickerTileIndex;

        /// <summary>
        /// Set to 10 on a press that starts an idle ticker while the body clips; counted down to 0
        /// in SetIntention.
        /// </summary>
        private int _impulseBumpTimer;

        protected BlockSensor(int groupID, SwitchModes switchMode, PoweredActorStyles style, MoveSpeeds speed, bool isBumpSensor)
            : base(groupID, switchMode, isBumpSensor, style)
        {
            IsBumpSensor = isBumpSensor;
            TickerMoveSpeed = speed;
            this.OnlyDetectKinematics = true;
            _tickerTileIndex = new TileIndex(14, 7);
            PressedDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 9));
            UnpressedDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 9));
        }

        /// <summary>
        /// Relies on SetIntention having created _ticker. The start sound plays only from idle, but
        /// Start is called on every press.
        /// </summary>
        protected override void OnPressed()
        {
            if (_ticker.IsIdle && KinematicBody.KinematicClippingMode != ClippingModes.None)
            {
                _impulseBumpTimer = 10;
            }
            if (_ticker.IsIdle)
            {
                LocalExtensions.Play(SoundEffects.TimerStart);
            }
            _ticker.Start();
            base.OnPressed();
        }

        public override void SetIntention()
        {
            if (--_impulseBumpTimer < 0)
            {
                _impulseBumpTimer = 0;
            }
            // SwitchMode Off makes the ticker begin complete; any other mode begins from an
            // immediate reset.
            if (_ticker == null)
            {
                _ticker = new Ticker(this, TickerMoveSpeed, _tickerTileIndex);
                _ticker.Complete += _ticker_Complete;
                this.WorldService.AddActor(_ticker);
                if (SwitchMode == SwitchModes.Off)
                {
                    _ticker.SetComplete();
                }
                else
                {
                    _ticker.ImmediateReset();
                }
            }
            // Once the blocks leave an activated sensor whose ticker has finished, the ticker
            // starts its reset.
            if (!CurrentlyColliding && AlreadyActivated && _ticker.IsComplete)
            {
                LocalExtensions.Play(SoundEffects.TimerReset);
                _ticker.StartReset();
            }
            base.SetIntention();
        }

        void _ticker_Complete(object sender, EventArgs e)
        {
            // Only the On mode drives the relay On on completion; every other mode drives it Off.
            if (SwitchMode == SwitchModes.On)
            {
                Relay.SetStateLocally(ConnectionStates.On);
            }
            else
            {
                Relay.SetStateLocally(ConnectionStates.Off);
            }
        }

        #region graphics

        private Sprite _disguisedWallSprite;

        protected override void SetSprite()
        {
            // The disguised style shows a cached region tile (8,0) and skips the pressed sprite,
            // the decal and the ticker layer.
            if (Style == PoweredActorStyles.DisguisedWallblock)
            {
                if (_disguisedWallSprite == null)
                {
                    _disguisedWallSprite = GraphicsProvider.CreateRegionTile(8, 0);
                }
                Sprite = _disguisedWallSprite;
            }
            else
            {
                Sprite = AlreadyActivated ? PressedSprite : UnpressedSprite;
                Sprite.Layer = SpriteLayers.RegularPoweredActor;
                // The decal follows the relay's power, not the pressed state.
                SetDecal(Relay.HasPower ? PressedDecal : UnpressedDecal);
                if (_ticker != null)
                {
                    _ticker.Sprite.Layer = SpriteLayers.TitleTextLayer;
                }
            }
        }

        /// <summary>
        /// Recorded after each warp. Draw restores it every frame, so any per-frame DrawPosition
        /// offset does not build up.
        /// </summary>
        private Point SpriteNeutralPosition;

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);
            SpriteNeutralPosition = Sprite.DrawPosition;
        }

        public override void Draw()
        {
            Sprite.DrawPosition = SpriteNeutralPosition;
            if (_ticker != null)
            {
                // The ticker is drawn before the sensor.
                _ticker.Draw();
            }
            base.Draw();
        }

        #endregion
    }

    internal class BlockSensorSpace : BlockSensor
    {
        public BlockSensorSpace(int groupID, SwitchModes switchMode, PoweredActorStyles style, MoveSpeeds speed)
            : base(groupID, switchMode, style, speed, false)
        {
            // Set before the base ticker exists, so the space variant's ticker uses this tile,
            // which also serves as its starting sprite.
            _tickerTileIndex = new TileIndex(14, 8);
            Body.Name = "Block Sensor Space";
            PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(12, 8));
            UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex(13, 8));
            Sprite = GraphicsProvider.CreateSprite(_tickerTileIndex);
        }
    }

    internal class BlockBumpSensor : BlockSensor
    {
        public BlockBumpSensor(int groupID, SwitchModes switchMode, PoweredActorStyles style, MoveSpeeds speed)
            : base(groupID, switchMode, style, speed, true)
        {
            Body.Name = "Bump Sensor";
            PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(12, 7));
            UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex(13, 7));
            SetSprite();
        }

        private Sprite _cage;

        public override void SetIntention()
        {
            // The cage is created once, on the first frame, at the sensor's top-left pixel, and is
            // drawn behind it.
            if (_cage == null)
            {
                _cage = GraphicsProvider.CreateRegionTile(15, 1);
                _cage.Layer = SpriteLayers.ActorContainer;
                _cage.DrawPosition = this.TopLeftPositionPixel;
            }
            base.SetIntention();
        }

        public override void Draw()
        {
            if (_cage != null)
            {
                _cage.Draw();
            }
            base.Draw();
        }
    }
}
