/*
 * Delegate signatures for physics events: bumps, clips against a kinematic wall, grid cell moves
 * and leaving room bounds.
 */
namespace TelraNix.Bastille.Physics
{
    public delegate void BumpEventHandler(Body movingBody, Directions bumpDirection);
    public delegate void ClipEventHandler(Body body, KinematicBody wall, Directions bumpDirection);
    /// <summary>
    /// KinematicBody raises this with the absolute speed, so velocity is never negative here.
    /// </summary>
    public delegate void GridPositionChangedEventHandler(KinematicBody movedBody, Directions moveDirection, int velocity, int acceleration, bool wasPushed);
    public delegate void RoomBoundsEventHandler(Body leavingBody, RoomBoundsState myState, Directions leaveDirection);
}
