namespace TelraNix.Bastille.Physics
{
    /// <summary>
    /// Allows implementors to be the consumer of collision events.
    /// </summary>
    public interface ICollisionConsumer
    {
        void HandleCollision(Body collidedBody);
    }

    /// <summary>
    /// Both offsets are in sub-pixels, relative to a local origin.
    /// </summary>
    public interface IOffsetProvider
    {
        int XSubPixelLocal { get; }
        int YSubPixelLocal { get; }
    }
}
