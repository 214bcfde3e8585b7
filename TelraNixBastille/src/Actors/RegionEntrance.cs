/*
 * Each SetIntention syncs the door with the game state unless the door is ForcedOpen. A door whose
 * region has rooms and is complete is sealed. Otherwise a Closed door opens once RegionsCompleted
 * reaches StagesClearedToOpen: with a threshold of 3, the third cleared stage opens it. _wasLocked
 * is only set after the door has been seen Closed, so the sound and burst play only for a door
 * that was locked earlier.
 */
namespace TelraNix.Bastille.Actors
{
    /// <summary>
    /// A door of the hub into a stage: it opens once enough stages are cleared and is sealed
    /// once its own stage is.
    /// </summary>
    class RegionEntrance : Door
    {
        public RegionEntrance(RegionTypes region, int stagesClearedToOpen)
        {
            Body.Name = "RegionEntrance:" + region;
            MyRegion = region;
            StagesClearedToOpen = stagesClearedToOpen;
            CurrentState = DoorStates.Closed;
        }

        public RegionTypes MyRegion { get; private set; }

        public int StagesClearedToOpen { get; private set; }

        public GameState GameState { get; set; }

        public override void SetIntention()
        {
            if (GameState != null && CurrentState != DoorStates.ForcedOpen)
            {
                // A region with no rooms is never sealed.
                if (GameState.MyWorld.GetRegion(MyRegion).Length > 0 && GameState.IsRegionComplete(MyRegion))
                {
                    GameState.SealDoor(MyRegion);
                }
                else if (GameState.GetDoorState(MyRegion) == DoorStates.Closed && GameState.RegionsCompleted >= StagesClearedToOpen)
                {
                    GameState.OpenDoor(MyRegion);
                    if (_wasLocked)
                    {
                        SoundEffects.DoorOpen.Play();
                        UnlockBurstOpen();
                    }
                }

                // The shown state is always read back from the game state, whichever branch ran.
                CurrentState = GameState.GetDoorState(MyRegion);
                if (CurrentState == DoorStates.Closed)
                    _wasLocked = true;
            }
            base.SetIntention();
        }
    }
}
