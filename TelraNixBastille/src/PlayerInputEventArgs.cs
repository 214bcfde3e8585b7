/*
 * Event argument that carries a player's PlayerIndex, fixed at construction.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille
{
    public class PlayerInputEventArgs : EventArgs
    {
        public readonly PlayerIndex PlayerIndex;
        public PlayerInputEventArgs(PlayerIndex index) { PlayerIndex = index; }
    }
}
