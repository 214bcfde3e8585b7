using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Gadgets
{
    internal partial class LightningMachine
    {
        private partial class SeekerSpark
        {
            /// <summary>
            /// Back in front of the machine, flying straight out of it.
            /// </summary>
            public void GoToStartPosition()
            {
                Body.WarpTo(StartPosition.X, StartPosition.Y);
                // Sends the spark straight out along the facing direction at least this fast.
                // Halting the perpendicular axis keeps its path on a single line.
                Body.SetMinimumVelocity(HostMachine.Direction, 7680);
                Body.Halt(HostMachine.Direction.Rotate90Clockwise().GetAxis());
            }
        }

        private partial class Arc
        {
            /// <summary>
            /// One cell of the electric arc between a machine and its conductor; anything that
            /// clips it breaks it.
            /// </summary>
            public Arc(Actor machine, Directions orientation)
                : base(machine, DamageTypes.Electricity, false)
            {
                PersistentDamage = true;
                Orientation = orientation;
                Sprite = GraphicsProvider.CreateSprite(new TileIndex(4, 13, 4, 5));
                // The arc sprite is turned a quarter turn counterclockwise from the arc's
                // orientation.
                Sprite.Rotation = orientation.Rotate90Counterclockwise();
                SetLifeTime(0);
                Body.AffectedByGravity = false;
                // Any clip against this cell raises ArcBroken, which tears down the whole circuit.
                DynamicBody.BeforeClip += DynamicBody_BeforeClip;
            }
        }
    }
}
