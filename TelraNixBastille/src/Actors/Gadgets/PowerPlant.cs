/*
 * Groups relays into numbered circuits and defines the Relay. A relay's state can be set and
 * locked by its own gadget, or switched on and off from outside while unlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
namespace TelraNix.Bastille.Actors.Gadgets
{
    public class PowerPlant
    {
        private List<Circuit> _circuits = new List<Circuit>();

        public PowerPlant(int circuitCount)
        {
            // The loop runs to circuitCount inclusive, so 3 gives four circuits, numbered 0 to 3.
            for (int i = 0; i <= circuitCount; i++)
                this._circuits.Add(new Circuit(i));
        }

        public void DisconnectAll()
        {
            foreach (var circuit in this._circuits)
                circuit.ClearAll();
        }

        public void ConnectRelay(Relay relay, int groupID)
        {
            // Group numbers outside the list are ignored; for example, a negative group joins no
            // circuit.
            if (groupID < 0 || groupID >= _circuits.Count)
                return;
            this._circuits[groupID].AddRelay(relay);
        }

        public void DisconnectRelay(Relay relay, int groupID)
        {
            if (groupID < 0 || groupID >= _circuits.Count)
                return;
            this._circuits[groupID].RemoveRelay(relay);
        }
    }

    public class Relay
    {
        public Actor HostActor;

        private bool Locked;
        public bool DisableRemoteControl;
        public ConnectionStates State { get; private set; }

        public event EventHandler ConnectionStateChangedLocally;

        /// <summary>
        /// Both connected states count as power, whether locked or floating.
        /// </summary>
        public bool HasPower
        {
            get { return State == ConnectionStates.ConnectedFloating || State == ConnectionStates.ConnectedLocked; }
        }

        public void SetStateLocally(ConnectionStates newState)
        {
            // The lock flag is updated before the no-change check, so repeating the current state
            // still locks or unlocks the relay. The event fires only when the state actually
            // changes.
            if (newState == ConnectionStates.ConnectedLocked || newState == ConnectionStates.DisconnectedLocked)
                this.Locked = true;
            else
                this.Locked = false;

            if (this.State == newState)
                return; //no change

            this.State = newState;
            if (ConnectionStateChangedLocally != null)
                ConnectionStateChangedLocally.Invoke(this, null);
        }

        public void PowerOn()
        {
            // Ignored while locked, and unlike SetStateLocally it raises no
            // ConnectionStateChangedLocally.
            if (this.Locked == false)
                this.State = ConnectionStates.ConnectedFloating;
        }

        public void PowerDown()
        {
            if (this.Locked == false)
                this.State = ConnectionStates.DisconnectedFloating;
        }

        public override string ToString()
        {
            return "Relay for " + HostActor + ", " + State + ", Powered:" + HasPower + ", Locked:" + Locked;
        }
    }
}
