/*
 * A door that stays closed while its host room has keys left and opens when none remain.
 */
using TelraNix.Bastille;
using TelraNix.Bastille.Action;

namespace TelraNix.Bastille.Actors
{
	class RoomExit : Door
	{
		public RoomInstance HostRoom;
		public RoomExit()
		{
		}

		public override void SetIntention()
		{
			if(HostRoom != null)
			{
				if (CurrentState != DoorStates.Open)
				{
					if (HostRoom.GetTotalKeysRemaining() == 0)
					{
						// The sounds and burst play only if the door was once locked, so a room
						// that starts with no keys opens quietly.
						if (_wasLocked)
						{
							SoundEffects.DoorOpen.Play();
							SoundEffects.Explosion.Play();
							UnlockBurstOpen();
						}
						CurrentState = DoorStates.Open;
					}
					else
					{
						CurrentState = DoorStates.Closed;
						_wasLocked = true;
					}
				}
			}
			base.SetIntention();
		}
	}
}
