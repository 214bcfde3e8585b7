/*
 * Groups relays that share a GroupID and keeps them all at one power level. Any local state change
 * on a member re-evaluates the circuit. A relay that becomes connected powers every relay up,
 * unless a disconnected relay has remote control disabled. Any other state powers them all down.
 */
using System;
using System.Collections.Generic;
using TelraNix.Bastille.Actors.Kinematics;
using TelraNix.Bastille.Audio;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	/*
	 * A Circuit is a collection of Relay instances sharing the same circuit GroupID.
	 */
	public class Circuit
	{
		private readonly List<Relay> _relays = new List<Relay>();
		public readonly int GroupID;

		public Circuit(int groupID)
		{
			GroupID = groupID;
		}

		public void AddRelay(Relay relay)
		{
			_relays.Add(relay);
			
			relay.ConnectionStateChangedLocally += relay_ConnectionStateChanged;
			
			// Each relay added starts powered down until a later state change powers the circuit.
			relay.PowerDown();
		}

		public void RemoveRelay(Relay relay)
		{
			_relays.Remove(relay);
			relay.ConnectionStateChangedLocally -= relay_ConnectionStateChanged;
		}

		public void PowerUp()
		{
			foreach (Relay relay in _relays)
				relay.PowerOn();
		}

		public void PowerDown()
		{
			foreach (Relay relay in _relays)
				relay.PowerDown();
		}

		private void relay_ConnectionStateChanged(object sender, EventArgs e)
		{
			if ((sender as Relay).State == ConnectionStates.ConnectedFloating ||
			    (sender as Relay).State == ConnectionStates.ConnectedLocked)
			{
				// This check asks whether any relay that stays disconnected refuses remote
				// control. An empty circuit, or one with no such relay, counts as completable.
				if (CircuitCanBeCompleted)
					PowerUp();
				else
				{
					PowerDown();
				}
			}
			else
			{
				PowerDown();
			}
		}

		bool CircuitCanBeBroken
		{
			get
			{
				foreach (Relay relay in _relays)
				{
					if (relay.State == ConnectionStates.ConnectedLocked ||
					    relay.State == ConnectionStates.ConnectedFloating)
					{
						if (relay.DisableRemoteControl)
							return false;
					}
				}
				return true;
			}
		}
		
		bool CircuitCanBeCompleted
		{
			get
			{
				foreach (Relay relay in _relays)
				{
					if (relay.State == ConnectionStates.DisconnectedLocked ||
					    relay.State == ConnectionStates.DisconnectedFloating)
					{
						if (relay.DisableRemoteControl)
							return false;
					}
				}
				return true;
			}
		}

		public void ClearAll()
		{
			// Handlers are detached before the list is cleared, so cleared relays no longer
			// re-evaluate this circuit.
			foreach (Relay relay in _relays)
				relay.ConnectionStateChangedLocally -= relay_ConnectionStateChanged;
			_relays.Clear();
		}
		
		public override string ToString()
		{
			return "Circuit " + GroupID + ", Relays:" + _relays.Count;
		}
	}
}
