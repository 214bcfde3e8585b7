/*
 * Runs a stationary machine that builds up charge while its relay sits in the floating state
 * matching its switch mode. Once charged, it sends a seeker spark out in its facing direction to
 * find a Conductor. When one is found, the machine powers it and fills the tiles between them with
 * Arc damage zones. A broken arc or lost charge disconnects it and destroys the arcs, and while
 * connected, actors that bump the machine take Spark damage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class LightningMachine : Gadget
    {
        private delegate void ConductorEventHandler(Conductor foundConductor);

        private Sprite _grayBall;
        private Sprite _activatedBall;
        private Sprite _seekingSprite;
        public readonly Directions Direction;
        private readonly SwitchModes SwitchMode;
        private readonly int ChargeNeededForPower = 2; //less than this e.g. 3, means 3 beats = 1 machine
        /// <summary>
        /// Counts down in ValidateIntention; while it is above 0, neither connecting nor breaking
        /// is attempted.
        /// </summary>
        private int _brokenArcReconnectTimer;
        private int _chargeUpPower;
        private List<Arc> _myArcs = new List<Arc>();
        private SeekerSpark _seekerSpark;
        /// <summary>
        /// Only the first conductor found is kept, until BreakArc clears it.
        /// </summary>
        private Conductor _connectedMachine;
        private bool _circuitFound;

        public LightningMachine(int groupID, SwitchModes switchMode, Directions direction, GadgetStyles style)
            : base(true, false, ClippingModes.ClipsAllBodyTypes, groupID, style)
        {
            this.Body.Name = "LightningMachine";
            this.SwitchMode = switchMode;
            this.Direction = direction;

            _grayBall = GraphicsProvider.CreateSprite(new TileIndex(2, 12));
            _grayBall.Rotation = direction;
            _seekingSprite = GraphicsProvider.CreateSprite(new TileIndex(10, 12, 2, 10));
            _seekingSprite.Rotation = direction;
            _activatedBall = GraphicsProvider.CreateSprite(new TileIndex(4, 12, 4, 5));
            _activatedBall.Rotation = direction;

            // Initial sprite only; UpdateGraphics replaces it from the relay state on each
            // graphics update.
            this.Sprite = SwitchMode == SwitchModes.On ? _grayBall : _seekingSprite;

            var decal = GraphicsProvider.CreateSprite(new TileIndex(5, 11));
            decal.Rotation = direction;
            this.SetDecal(decal);
        }

        protected override void OnBumped(Actor bumpActor, Directions bumpDirection)
        {
            if (_circuitFound)
                bumpActor.TryDamage(new Spark(this));
        }

        /// <summary>
        /// Only floating states are returned, so a locked relay state never matches and counts as
        /// unpowered. An On machine wants ConnectedFloating; any other mode wants
        /// DisconnectedFloating.
        /// </summary>
        private ConnectionStates PoweredConnectionState
        {
            get { return SwitchMode == SwitchModes.On ? ConnectionStates.ConnectedFloating : ConnectionStates.DisconnectedFloating; }
        }

        private ConnectionStates UnpoweredConnectionState
        {
            get { return SwitchMode == SwitchModes.On ? ConnectionStates.DisconnectedFloating : ConnectionStates.ConnectedFloating; }
        }

        public override void SetIntention()
        {
            if (Relay.State == PoweredConnectionState)
            {
                // Charge rises by one per powered call and is capped at ChargeNeededForPower.
                // Collision detection is suspended on the calls where charge climbs, from 0 to 1
                // and from 1 to 2. On the third call charge is reset to 2 and the flag is left
                // alone.
                _chargeUpPower += 1;
                if (_chargeUpPower > ChargeNeededForPower)
                    _chargeUpPower = ChargeNeededForPower;
                else
                    this.Body.SuspendCollisionDetection = true;
            }
            else
            {
                // Any call outside the powered state drops charge to zero, so the whole climb
                // starts over.
                _chargeUpPower = 0; //charge lost
            }
            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            if ((_brokenArcReconnectTimer -= 1) < 0)
                _brokenArcReconnectTimer = 0;
            // With enough charge, the machine resumes the clipper and tries to connect on every
            // call. Without it, the machine breaks any circuit and waits: the timer set to 8
            // counts 7 down to 0 and acts again on the eighth call.
            if (_brokenArcReconnectTimer == 0)
                if (_chargeUpPower >= ChargeNeededForPower)
                {
                    KinematicBody.Clipper.Resume();
                    TryConnectArc();
                }
                else
                {
                    _brokenArcReconnectTimer = 8;
                    BreakArc();
                }
            base.ValidateIntention();
        }

        private void TryConnectArc()
        {
            if (_circuitFound)
                return; //already connected

            // The spark is created once and reused across failed attempts; it is discarded only in
            // the ConductorFound handler.
            if (_seekerSpark == null)
            {
                _seekerSpark = new SeekerSpark(this);
                _seekerSpark.ConductorFound += new ConductorEventHandler(_seekerSpark_ConductorFound);
            }
            _seekerSpark.GoToStartPosition();

            // Runs a clipping pass for the spark's body. If the spark's BeforeClip sees a
            // Conductor, ConductorFound leads on to ConnectCircuit.
            Body.CollisionProvider.IterateForClipping(_seekerSpark.DynamicBody, 100);
        }

        void _seekerSpark_ConductorFound(Conductor foundConductor)
        {
            // The spark is destroyed and released, so the next TryConnectArc builds a fresh one.
            _seekerSpark.Destroy();
            _seekerSpark = null;
            ConnectCircuit(foundConductor);
        }

        private void ConnectCircuit(Conductor opposingMachine)
        {
            if (_connectedMachine == null)
                _connectedMachine = opposingMachine;
            else
                return;

            _circuitFound = true;
            // Tells the conductor that this machine now powers it; BreakArc undoes this with
            // DisconnectPower.
            opposingMachine.ConnectPower(this);
            SoundEffects.ArcConnect.Play();

            // Arcs are built only when the list is empty, so a reconnect after BreakArc gets a
            // fresh set.
            if (_myArcs.Count == 0)
            {
                int arcCount;
                switch (Direction)
                {
                    case Directions.Left:
                        // Counts the 16-pixel tiles between the two bodies and places an arc on
                        // each tile strictly between them. For example, this machine at X 160 and
                        // the conductor at X 96 give 10 - 6 = 4, so arcs go 16, 32 and 48 pixels
                        // to the left. Adjacent machines get no arcs.
                        arcCount = this.Body.PositionPixel.X / 16 - _connectedMachine.Body.PositionPixel.X / 16;
                        for (int i = 1; i < arcCount; i++)
                        {
                            Arc arc = new Arc(this, Direction);
                            arc.WarpToScreenPosition(this.Body.XScreenPixels - i * 16, this.Body.YScreenPixels);
                            WorldService.AddActor(arc);
                            arc.ArcBroken += new EventHandler(arc_ArcBroken);
                            _myArcs.Add(arc);
                        }
                        break;
                    case Directions.Up:
                        arcCount = this.Body.PositionPixel.Y / 16 - _connectedMachine.Body.PositionPixel.Y / 16;
                        for (int i = 1; i < arcCount; i++)
                        {
                            Arc arc = new Arc(this, Direction);
                            arc.WarpToScreenPosition(this.Body.XScreenPixels, this.Body.YScreenPixels - i * 16);
                            WorldService.AddActor(arc);
                            arc.ArcBroken += new EventHandler(arc_ArcBroken);
                            _myArcs.Add(arc);
                        }
                        break;
                    case Directions.Right:
                        arcCount = _connectedMachine.Body.PositionPixel.X / 16 - this.Body.PositionPixel.X / 16;
                        for (int i = 1; i < arcCount; i++)
                        {
                            Arc arc = new Arc(this, Direction);
                            arc.WarpToScreenPosition(this.Body.XScreenPixels + i * 16, this.Body.YScreenPixels);
                            WorldService.AddActor(arc);
                            arc.ArcBroken += new EventHandler(arc_ArcBroken);
                            _myArcs.Add(arc);
                        }
                        break;
                    case Directions.Down:
                        arcCount = _connectedMachine.Body.PositionPixel.Y / 16 - this.Body.PositionPixel.Y / 16;
                        for (int i = 1; i < arcCount; i++)
                        {
                            Arc arc = new Arc(this, Direction);
                            arc.WarpToScreenPosition(this.Body.XScreenPixels, this.Body.YScreenPixels + i * 16);
                            WorldService.AddActor(arc);
                            arc.ArcBroken += new EventHandler(arc_ArcBroken);
                            _myArcs.Add(arc);
                        }
                        break;
                }
            }

            KinematicBody.OnSurfaceStatusChanged();
        }

        void arc_ArcBroken(object sender, EventArgs e)
        {
            BreakArc();
        }

        private void BreakArc()
        {
            // Does nothing when not connected, so repeated calls from ValidateIntention while
            // uncharged are no-ops.
            if (_connectedMachine != null)
            {
                _connectedMachine.DisconnectPower(this);
                _connectedMachine = null;
                _circuitFound = false;
                SoundEffects.ArcDisconnect.Play();

                foreach (var arc in _myArcs)
                {
                    // Removing with a new delegate instance works because delegates compare equal
                    // by target and method.
                    arc.ArcBroken -= new EventHandler(arc_ArcBroken);
                    arc.Destroy();
                }
                _myArcs.Clear();
            }
        }

        public override void UpdateGraphics()
        {
            // Powered and connected shows the activated ball, powered but still searching shows
            // the seeking sprite, and any other relay state shows the gray ball.
            if (Relay.State == PoweredConnectionState)
            {
                if (this._circuitFound)
                    this.Sprite = _activatedBall;
                else
                    this.Sprite = _seekingSprite;
            }
            else
                this.Sprite = _grayBall;
            base.UpdateGraphics();
        }

        private partial class SeekerSpark : DynamicActor
        {
            private readonly LightningMachine HostMachine;
            private readonly Point StartPosition;

            /// <summary>
            /// Builds a small, massless spark that ignores gravity and hooks its body's BeforeClip
            /// to detect conductors. Its start point is 8 pixels from the host's screen position in
            /// the host's facing direction. A direction not handled by the switch leaves it at
            /// (0,0).
            /// </summary>
            public SeekerSpark(LightningMachine hostMachine)
                : base(false, true)
            {
                this.HostMachine = hostMachine;
                this.Sprite = GraphicsProvider.CreateSprite(new TileIndex(2, 13));
                this.Sprite.DrawColor = Color.DarkBlue;
                this.Body.SetDimensions(7, 7);
                this.Body.HasZeroMass = true;
                this.Body.AffectedByGravity = false;
                DynamicBody.BeforeClip += new ClipEventHandler(Body_Clipped);
                Point grayMachine = HostMachine.ScreenPosition;
                switch (HostMachine.Direction)
                {
                    case Directions.Down:
                        StartPosition = new Point(grayMachine.X, grayMachine.Y + 8);
                        break;
                    case Directions.Up:
                        StartPosition = new Point(grayMachine.X, grayMachine.Y - 8);
                        break;
                    case Directions.Left:
                        StartPosition = new Point(grayMachine.X - 8, grayMachine.Y);
                        break;
                    case Directions.Right:
                        StartPosition = new Point(grayMachine.X + 8, grayMachine.Y);
                        break;
                }
                GoToStartPosition();
            }

            public event ConductorEventHandler ConductorFound;

            void Body_Clipped(Body movingBody, Body collidedBody, Directions direction)
            {
                // Only bodies tagged with a Conductor raise the event; other clips are ignored.
                if (collidedBody.Tag is Conductor)
                    ConductorFound.Invoke(collidedBody.Tag as Conductor);
            }

            /// <summary>
            /// Left empty, so the spark forms no movement intention of its own; its position comes
            /// from GoToStartPosition.
            /// </summary>
            public override void SetIntention()
            {
            }
        }

        private partial class Arc : DamageZone
        {
            private readonly Directions Orientation;

            public event EventHandler ArcBroken;

            void DynamicBody_BeforeClip(Body body, KinematicBody wall, Directions bumpDirection)
            {
                // An expired arc raises nothing; otherwise each subscriber, including the owning
                // machine, is told the arc broke.
                if (IsExpired) return;
                if (ArcBroken != null)
                    ArcBroken.Invoke(this, null);
            }
        }
    }
}
