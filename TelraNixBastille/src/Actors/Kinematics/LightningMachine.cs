/*
 * A powered emitter that, once charged, sends a SeekerSpark forward until it hits a Conductor. It
 * then links to that conductor, fills the gap with Arc damage zones and shocks creatures that bump
 * it. SetIntention builds _chargeUpPower while the relay is in this machine's active state.
 * ValidateIntention either tries to connect or breaks the link and starts an 8-call reconnect
 * delay. _connectedMachine, _circuitFound and _myArcs are set together by ConnectCircuit and
 * ShowArc and cleared together by BreakArc and HideArc, and a clipped Arc also triggers BreakArc.
 */
using TelraNix.Engine;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace TelraNix.Bastille.Actors.Kinematics
{
    internal class LightningMachine : PoweredActor
    {
        /// <summary>
        /// Arc actors drawn between this machine and _connectedMachine; empty while no circuit is
        /// shown.
        /// </summary>
        List<Arc> _myArcs = new List<Arc>();
        private Sprite _grayBall;
        private Sprite _activatedBall;
        private Sprite _seekingSprite;

        public readonly Directions Direction;
        private readonly SwitchModes SwitchMode;
        /// <summary>
        /// Counts down in ValidateIntention. While it is nonzero, no connection attempt or break
        /// happens there.
        /// </summary>
        private int _brokenArcReconnectTimer;

        // Logically, charge should never exceed ChargeNeededForPower, and charge will stop increasing when it has reached ChargeNeededForPower
        // However, to make sure the player has a brief moment to see the sparks, we will allow one more charge to be added after it has reached 
        // ChargeNeededForPower, as this will cause the sparks to appear one more little movement in the direction they are shooting than
        // they would if they were only allowed to appear when the charge increases rather than when the lightning machine updates
        private readonly int ChargeNeededForPower = 2;
        /// <summary>
        /// Stays between 0 and ChargeNeededForPower after each SetIntention and drops to 0 whenever
        /// the relay leaves the active state.
        /// </summary>
        private int _chargeUpPower;

        public LightningMachine(int groupID, SwitchModes switchMode, Directions direction, PoweredActorStyles style)
            : base(BodyTypes.RectangleFourWayStatic, groupID, style)
        {
            Body.Name = "LightningMachine";

            SwitchMode = switchMode;
            Direction = direction;

            _grayBall = GraphicsProvider.CreateSprite(new TileIndex(2, 12));
            _grayBall.Rotation = direction;

            _seekingSprite = GraphicsProvider.CreateSprite(new TileIndex(10, 12, 2, 10));
            _seekingSprite.Rotation = direction;

            _activatedBall = GraphicsProvider.CreateSprite(new TileIndex(4, 12, 4, 5));
            _activatedBall.Rotation = direction;

            Sprite = SwitchMode == SwitchModes.On ? _grayBall : _seekingSprite;

            Sprite decal = GraphicsProvider.CreateSprite(new TileIndex(5, 11));
            decal.Rotation = direction;
            SetDecal(decal);

            KinematicBody.Bumped += new CollisionEventHandler(KinematicBody_Bumped);
        }

        /// <summary>
        /// Shocks only while a circuit is connected, and only when the bumping body's Tag is a
        /// Creature.
        /// </summary>
        void KinematicBody_Bumped(Body movingBody, Body collidedBody, Directions direction)
        {
            if (_circuitFound && collidedBody.Tag is Creature)
            {
                (collidedBody.Tag as Creature).Damage(DamageTypes.Shock);
            }
        }

        /// <summary>
        /// The relay state that counts as active: ConnectingPower for SwitchModes.On and
        /// NoConnection for any other mode, so machines that are not On run while the relay is
        /// unpowered.
        /// </summary>
        private ConnectionStates PoweredConnectionState
        {
            get
            {
                if(SwitchMode == SwitchModes.On)
                    return ConnectionStates.ConnectingPower;
                return ConnectionStates.NoConnection;
            }
        }

        private ConnectionStates UnpoweredConnectionState
        {
            get
            {
                if (SwitchMode == SwitchModes.On)
                    return ConnectionStates.NoConnection;
                return ConnectionStates.ConnectingPower;
            }
        }

        #region LightningMachine Mechanics
        public override void SetIntention()
        {
            // Power only builds up over multiple turns, to present the player with the impression
            // that arcs are shooting out rapidly, one at a time
            if (Relay.State == PoweredConnectionState)
            {
                _chargeUpPower++;
                // Trace: 0→1 and 1→2 set DoNotClipDynamics. The next active call makes 3, which is
                // cut back to 2 without touching the flag.
                if (_chargeUpPower > ChargeNeededForPower)
                {
                    // Clipping off here because we don't want lightning arcs to spontaneously form
                    // when blocks are pushed in front of the lightning machine
                    _chargeUpPower = ChargeNeededForPower;
                }
                else
                    Body.DoNotClipDynamics = true;
            }
            else
            {
                _chargeUpPower = 0;
            }

            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            // When the timer reaches 0, a full charge re-enables dynamic clipping and attempts a
            // connection on each call. Anything less breaks the link and blocks the next check for
            // 8 calls. A break raised by an Arc goes straight to BreakArc and does not start this
            // delay.
            if (--_brokenArcReconnectTimer < 0)
                _brokenArcReconnectTimer = 0;

            if (_brokenArcReconnectTimer == 0)
            {
                if (_chargeUpPower >= ChargeNeededForPower)
                {
                    Body.DoNotClipDynamics = false;
                    TryConnectArc();
                }
                else
                {
                    _brokenArcReconnectTimer = 8;
                    BreakArc();
                }
            }

            base.ValidateIntention();
        }

        SeekerSpark _seekerSpark;

        private Conductor _connectedMachine;
        private bool _circuitFound;
        /// <summary>
        /// Reuses one SeekerSpark across calls until it finds a conductor. Each attempt warps the
        /// spark back to its start and runs the collision provider's intersection pass on its body,
        /// passing 100. A hit raises ConductorFound during that pass, which destroys the spark and
        /// connects the circuit.
        /// </summary>
        private void TryConnectArc()
        {
            if (_circuitFound)
                return;

            if (_seekerSpark == null)
            {
                _seekerSpark = new SeekerSpark(this);
                _seekerSpark.ConductorFound += new ConductorEventHandler(_seekerSpark_ConductorFound);
            }

            _seekerSpark.GoToStartPosition();
            Body.CollisionProvider.IterateForIntersections(_seekerSpark.DynamicBody, 100);
        }

        /// <summary>
        /// The spark is destroyed and dropped before connecting, so the first TryConnectArc after a
        /// later break builds a fresh one.
        /// </summary>
        void _seekerSpark_ConductorFound(Conductor foundConductor)
        {
            _seekerSpark.Destroy();
            _seekerSpark = null;
            ConnectCircuit(foundConductor);
        }

        private void ConnectCircuit(Conductor opposingMachine)
        {
            // Ignores a conductor reported while already linked, so the first conductor found is
            // kept.
            if (_connectedMachine != null)
                return;

            _connectedMachine = opposingMachine;

            _circuitFound = true;
            // Registers this machine with the conductor; BreakArc undoes this through
            // DisconnectPower.
            opposingMachine.ConnectPower(this);
            ShowArc();
        }

        private void ShowArc()
        {
            // The connect sound plays even when arcs already exist and the method returns early.
            SoundEffects.ArcConnect.Play();

            // Won't double make arcs if we're talking to multiple machines
            if (_myArcs.Count != 0)
                return;

            // Each case counts whole 16-pixel tiles between the two machines along Direction and
            // fills the tiles strictly between them. Example facing Right at X 32 with the
            // conductor at X 96: 96/16 - 32/16 = 4, so i runs from 1 to 3 and arcs land 16, 32 and
            // 48 pixels to the right. A count of 1 or less, as with adjacent machines or a
            // conductor behind, yields no arcs.
            int numberOfArcs = 0;

            switch (Direction)
            {
                case Directions.Left:
                    numberOfArcs = (Body.PositionPixel.X / 16) -
                        (_connectedMachine.Body.PositionPixel.X / 16);
                    for (int i = 1; i < numberOfArcs; i++)
                    {
                        Arc arc = new Arc(this, Direction);
                        arc.WarpToScreenPosition(Body.XScreenPixels - (i * 16), Body.YScreenPixels);
                        WorldService.AddActor(arc);

                        // Each arc reports a clip through arc_ArcBroken, which tears down the
                        // whole circuit.
                        arc.ArcBroken += new System.EventHandler(arc_ArcBroken);
                        _myArcs.Add(arc);
                    }
                    break;

                case Directions.Up:
                    numberOfArcs = (Body.PositionPixel.Y / 16) -
                        (_connectedMachine.Body.PositionPixel.Y / 16);
                    for (int i = 1; i < numberOfArcs; i++)
                    {
                        Arc arc = new Arc(this, Direction);
                        arc.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels - (i * 16));
                        WorldService.AddActor(arc);

                        arc.ArcBroken += new System.EventHandler(arc_ArcBroken);
                        _myArcs.Add(arc);
                    }
                    break;

                case Directions.Right:
                    numberOfArcs = (_connectedMachine.Body.PositionPixel.X / 16) -
                        (Body.PositionPixel.X / 16);
                    for (int i = 1; i < numberOfArcs; i++)
                    {
                        Arc arc = new Arc(this, Direction);
                        arc.WarpToScreenPosition(Body.XScreenPixels + (i * 16), Body.YScreenPixels);
                        WorldService.AddActor(arc);

                        arc.ArcBroken += new System.EventHandler(arc_ArcBroken);
                        _myArcs.Add(arc);
                    }
                    break;

                case Directions.Down:
                    numberOfArcs = (_connectedMachine.Body.PositionPixel.Y / 16) -
                        (Body.PositionPixel.Y / 16);
                    for (int i = 1; i < numberOfArcs; i++)
                    {
                        Arc arc = new Arc(this, Direction);
                        arc.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels + (i * 16));
                        WorldService.AddActor(arc);

                        arc.ArcBroken += new System.EventHandler(arc_ArcBroken);
                        _myArcs.Add(arc);
                    }
                    break;
            }
        }

        void arc_ArcBroken(object sender, System.EventArgs e)
        {
            BreakArc();
        }

        private void BreakArc()
        {
            // Does nothing when not linked, so repeated breaks from several arcs or from
            // ValidateIntention are ignored.
            if (_connectedMachine == null)
                return;

            _connectedMachine.DisconnectPower(this);
            _connectedMachine = null;

            _circuitFound = false;
            HideArc();
        }

        private void HideArc()
        {
            SoundEffects.ArcDisconnect.Play();

            foreach (Arc a in _myArcs)
            {
                // Unsubscribes before destroying, so the destroyed arc no longer reaches
                // arc_ArcBroken.
                a.ArcBroken -= arc_ArcBroken;
                a.Destroy();
            }

            _myArcs.Clear();
        }
        #endregion
        public override void UpdateGraphics()
        {
            // Active and linked shows _activatedBall, active but still searching shows
            // _seekingSprite, and inactive shows _grayBall.
            if (Relay.State == PoweredConnectionState)
            {
                if (_circuitFound)
                    Sprite = _activatedBall;
                else
                    Sprite = _seekingSprite;
            }
            else
                Sprite = _grayBall;

            base.UpdateGraphics();
        }

        delegate void ConductorEventHandler(Conductor foundConductor);
        /// <summary>
        /// Probe body started one tile ahead of the host toward its Direction. It has zero mass, no
        /// gravity and ignores intersections, and its empty SetIntention leaves its motion to the
        /// velocity set in GoToStartPosition, which the host's intersection pass acts on.
        /// </summary>
        private class SeekerSpark : DynamicActor
        {
            readonly LightningMachine HostMachine;
            public event ConductorEventHandler ConductorFound;
            readonly Point StartPosition;

            public SeekerSpark(LightningMachine hostMachine)
            {
                HostMachine = hostMachine;

                Sprite = GraphicsProvider.CreateSprite(new TileIndex(2, 13));
                Sprite.DrawColor = Color.DarkBlue;

                Body.IgnoreIntersections = true;
                Body.HasZeroMass = true;
                Body.AffectedByGravity = false;

                DynamicBody.BeforeClip += new BodyEventHandler(Body_Clipped);

                Point position = HostMachine.ScreenPosition;
                switch (HostMachine.Direction)
                {
                    case Directions.Down:
                        // The start point is one 16-pixel tile in front of the host's screen
                        // position.
                        StartPosition = new Point(position.X, position.Y + 16);
                        break;

                    case Directions.Up:
                        StartPosition = new Point(position.X, position.Y - 16);
                        break;

                    case Directions.Left:
                        StartPosition = new Point(position.X - 16, position.Y);
                        break;

                    case Directions.Right:
                        StartPosition = new Point(position.X + 16, position.Y);
                        break;
                }

                GoToStartPosition();
            }

            public void GoToStartPosition()
            {
                Body.WarpTo(StartPosition.X, StartPosition.Y);
                // Sets a minimum velocity along Direction and halts the perpendicular axis, so the
                // probe moves in a straight line from its start point.
                Body.SetMinimumVelocity(HostMachine.Direction, 7680);
                Body.Halt((HostMachine.Direction.Rotate90Clockwise()).GetAxis());
            }

            void Body_Clipped(Body movingBody, Body collidedBody, Directions direction)
            {
                // Relies on the host subscribing to ConductorFound right after it creates the
                // spark.
                if (collidedBody.Tag is Conductor)
                    ConductorFound(collidedBody.Tag as Conductor);
            }

            public override void SetIntention() { }
        }

        /// <summary>
        /// Persistent Shock damage zone covering one tile of the link, drawn a quarter turn
        /// counterclockwise from the link direction. A body clipping into it raises ArcBroken
        /// unless the arc has already expired.
        /// </summary>
        private class Arc : DamageZone
        {
            public event System.EventHandler ArcBroken;
            readonly Directions Orientation;

            public Arc(Actor machine, Directions orientation)
                : base(machine, DamageTypes.Shock, false)
            {
                PersistentDamage = true;

                Orientation = orientation;
                Sprite = GraphicsProvider.CreateSprite(new TileIndex(4, 13, 4, 5));
                Sprite.Rotation = orientation.Rotate90Counterclockwise();
                SetLifeTime(0);

                Body.AffectedByGravity = false;

                DynamicBody.BeforeClip += new BodyEventHandler(DynamicBody_BeforeClip);
            }

            void DynamicBody_BeforeClip(DynamicBody body, KinematicBody wall, Directions bumpDirection)
            {
                // An expired arc no longer reports breaks.
                if (IsExpired)
                    return;

                if (ArcBroken != null)
                    ArcBroken(this, null);
            }
        }
    }
}
