/*
 * Spawns a steel Block at its own position once per power-on, provided no kinematic body already
 * sits there. _readyToSpawn is armed while unpowered and cleared only by a successful spawn, so an
 * occupied spot is retried every powered frame. Because the flag starts false, a spawner that is
 * powered from the first frame spawns nothing until power drops and returns. The sprite draws
 * white while armed and gray otherwise.
 */
using Microsoft.Xna.Framework;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class BlockSpawner : PoweredActor
    {
        private Sprite UnpoweredDecal;
        private Sprite PoweredDecal;
        private bool _readyToSpawn;

        public BlockSpawner(int groupID)
            : base(BodyTypes.Static, groupID)
        {
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(0, 11));
            Sprite.Layer = SpriteLayers.ActorContainer;
            UnpoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 9));
            PoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 9));
            SetDecal(UnpoweredDecal);
            KinematicBody.KinematicClippingMode = ClippingModes.PassableFromAllDirections;
        }

        private bool TrySpawnBlock()
        {
            // Called with Directions.None; a null result is taken to mean the spot is free.
            var wall = Body.CollisionProvider.GetAdjacentKinematic(KinematicBody, Directions.None);
            if (wall == null)
            {
                var block = new Block(Materials.Steel);
                block.WarpToScreenPosition(Body.PositionPixel);
                WorldService.AddActor(block);
                return true;
            }
            return false;
        }

        public override void SetIntention()
        {
            if (Relay.HasPower)
            {
                SetDecal(PoweredDecal);
                if (_readyToSpawn)
                {
                    var result = TrySpawnBlock();
                    if (result)
                    {
                        // A failed spawn leaves the flag set, so the spawn is tried again next
                        // frame.
                        _readyToSpawn = false;
                    }
                }
            }
            else
            {
                SetDecal(UnpoweredDecal);
                _readyToSpawn = true;
            }
            base.SetIntention();
        }

        public override void UpdateGraphics()
        {
            Sprite.DrawColor = _readyToSpawn ? Color.White : Color.Gray;
            base.UpdateGraphics();
        }
    }
}
