/*
 * Models a static conductor that turns deadly once lightning power has settled through it.
 * Lightning machines call ConnectPower and DisconnectPower, which share a list of connected
 * machines and a short power-on countdown. SetIntention runs the countdown each step and marks the
 * circuit found when it reaches zero. Creatures that bump the conductor take electricity damage
 * only while the circuit is found, and UpdateGraphics swaps the sprite to match.
 */
using System.Collections.Generic;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics {
    /// <summary>
    /// Conducts lightning power between lightning rods.
    /// </summary>
    internal class Conductor : PoweredActor {
        public Conductor(int groupID, SwitchModes switchMode, Directions direction, PoweredActorStyles style)
            : base(BodyTypes.StaticBody, groupID) {
            Body.Name = "Conductor";
            SwitchMode = switchMode;
            Direction = direction;

            _disconnectedSprite = GraphicsProvider.CreateSprite(new TileIndex(1, 12));
            _connectedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 13, 4, 5));
            Sprite = _disconnectedSprite;
            
            Sprite decal = GraphicsProvider.CreateSprite(new TileIndex(0, 12));
            decal.Rotation = direction;
            SetDecal(decal);
            
            // Any style other than NormalPowerOn greys out the direction decal.
            if(style != PoweredActorStyles.NormalPowerOn) {
                Decal.DrawColor = Microsoft.Xna.Framework.Color.Gray;
            }

            KinematicBody.Bumped += new CollisionEventHandler(KinematicBody_Bumped);
        }

        /// <summary>
        /// Kill anyone who comes in contact with the power.
        /// </summary>
        void KinematicBody_Bumped(Body movingBody, Body collidedBody, Directions direction) {
            if(_circuitFound && (collidedBody.Tag is Creature)) {
                (collidedBody.Tag as Creature).Damage(DamageTypes.Electricity);
            }
        }

        /// <summary>
        /// Make connection.
        /// </summary>
        public void ConnectPower(LightningMachine machine) {
            // The list keeps duplicates, so a machine connected twice needs two disconnects before
            // the conductor drops its power.
            _connectedMachines.Add(machine);
            _powerOnTimer = _powerOnTime;
            // Dynamic bodies pass through while power is still settling. Clipping returns when the
            // countdown ends or when the last machine disconnects.
            this.Body.DoNotClipDynamics = true;
        }

        /// <summary>
        /// Break connection.
        /// </summary>
        public void DisconnectPower(LightningMachine machine) {
            _connectedMachines.Remove(machine);
            // Only the last disconnect resets the circuit. While any machine remains, the found
            // state and the countdown are left as they are.
            if(_connectedMachines.Count == 0) {
                _circuitFound = false;
                _powerOnTimer = 0;
                this.Body.DoNotClipDynamics = false;
            }
        }

        /// <summary>
        /// Provokes a power change.
        /// </summary>
        public override void SetIntention() {
            // With _powerOnTime at 2, the circuit is found on the second SetIntention after
            // ConnectPower: the timer goes from 2 to 1, then from 1 to 0. A timer already at zero
            // does nothing, so a found circuit stays found until it is disconnected.
            if(_powerOnTimer > 0) {
                _powerOnTimer--;
                if(_powerOnTimer == 0) {
                    _circuitFound = true;
                    Body.DoNotClipDynamics = false;
                }
            }

            base.SetIntention();
        }

        /// <summary>
        /// Update the sprite based on power.
        /// </summary>
        public override void UpdateGraphics() {
            if(_circuitFound) {
                Sprite = _connectedSprite;
            } else {
                Sprite = _disconnectedSprite;
            }
            base.UpdateGraphics();
        }

        private readonly int _powerOnTime = 2;
        private Sprite _disconnectedSprite;
        private Sprite _connectedSprite;
        private int _powerOnTimer;
        private bool _circuitFound;
        private List<LightningMachine> _connectedMachines = new List<LightningMachine>();
        private readonly Directions Direction;
        private readonly SwitchModes SwitchMode;
    }
}
