namespace TelraNix.Bastille.Actors.Gadgets
{
    internal abstract partial class PusherBase
    {
        /// <summary>
        /// Immovable but for a push along the way it wants to go: forward with PushForceForward,
        /// back with PushForceRear.
        /// </summary>
        protected virtual void SetPushForces()
        {
            // All sides are reset to immobile first, so forces from a previous direction do not
            // linger. With None, the block stays immobile on every side.
            KinematicBody.ForceCompass.SetAllForces(Constants.ImmobilePushForce);
            if (_desiredDirection == Directions.None)
                return;
            KinematicBody.ForceCompass[_desiredDirection] = PushForceForward;
            KinematicBody.ForceCompass[_desiredDirection.Opposite()] = PushForceRear;
        }
    }
}
