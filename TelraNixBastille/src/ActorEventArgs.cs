/*
 * Event argument that carries the Actor an event concerns, fixed at construction.
 */
using System;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors;

namespace TelraNix.Bastille
{
    public class ActorEventArgs : EventArgs
    {
        public readonly Actor Actor;
        public ActorEventArgs(Actor actor) { Actor = actor; }
    }
}
