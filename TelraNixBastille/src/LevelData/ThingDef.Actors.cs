/*
 * Turns a placed thing into the live actor for its type, handing over whichever of its properties
 * that actor takes, and moves the actor to the thing's grid cell. The private factory is a single
 * switch on ThingType. Types with no case, such as Emptiness, ElevatorSpacer or EmptyRail, produce
 * null, and callers skip them. Several thing types share one actor class and differ only by a
 * constructor argument.
 */
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Gadgets;
using TelraNix.Bastille.Actors.Kinematics;

namespace TelraNix.Bastille.LevelData
{
    public partial class ThingDef
    {
        /// <summary>
        /// The actor this thing becomes in a room, placed at its grid cell; null for empty cells
        /// and things that have no actor.
        /// </summary>
        public Actor CreateActor(int gridX, int gridY)
        {
            Actor actor = CreateActor();
            // Null is returned unplaced, so callers must check for it.
            if (actor != null)
                actor.WarpToRoomGridPosition(gridX, gridY);
            return actor;
        }

        private Actor CreateActor()
        {
            // The same StyleIndex serves as a wall or decoration index and, once cast here, as a
            // gadget style.
            var style = (GadgetStyles)StyleIndex;
            switch (ThingType)
            {
                case ThingTypes.Wall: return new Wall(Material.Stone, StyleIndex, 0);
                // These wall types ignore StyleIndex and use fixed style indexes of their own.
                case ThingTypes.WoodWall: return new Wall(Material.Wood, 4, 0);
                case ThingTypes.BoneWall: return new Wall(Material.Stone, 5, 0);
                case ThingTypes.IceWall: return new Wall(Material.Ice, 6, 0);
                case ThingTypes.HalfWall: return new HalfWall(Direction);
                case ThingTypes.ForegroundDecoration: return new Decoration(StyleIndex, true);
                case ThingTypes.BackgroundDecoration: return new Decoration(StyleIndex, false);
                case ThingTypes.Shroud: return new Shroud(style);

                case ThingTypes.StoneBlock: return new Block(Material.Stone);
                case ThingTypes.WoodCrate: return new Block(Material.Wood);
                case ThingTypes.TntBlock: return new Block(Material.TNT);
                case ThingTypes.IceBlock: return new IceBlock();
                case ThingTypes.PlasmaBlock: return new PlasmaBlock();
                case ThingTypes.TntWheel: return new TntWheel();

                case ThingTypes.StraightRail:
                    // NorthSouth, Up and Down give a vertical rail; every other direction gives a
                    // horizontal one.
                    return new StraightRail(Direction == Directions.NorthSouth || Direction == Directions.Up || Direction == Directions.Down
                                                ? MovementAxis.Vertical : MovementAxis.Horizontal);
                case ThingTypes.CrossRail: return new CrossRail();
                case ThingTypes.ElbowRail: return new ElbowRail(ElbowOrientation(Direction));
                case ThingTypes.TerminalRail: return new TerminalRail(Direction);

                case ThingTypes.DummyConductor: return new Conductor(Direction, style);
                case ThingTypes.LightningMachine: return new LightningMachine(GroupID, SwitchMode, Direction, style);
                case ThingTypes.Gargoyle: return new Gargoyle(GroupID, Direction, SwitchMode, MoveSpeed, style);
                case ThingTypes.BuzzSaw: return new BuzzSaw(ActiveRotation);
                // This is the same actor as BuzzSaw, with the rotation reversed.
                case ThingTypes.BuzzSawReversed: return new BuzzSaw(ActiveRotation.Opposite());
                case ThingTypes.ConveyorBelt:
                case ThingTypes.PerpetualConveyorBelt:
                case ThingTypes.ReversingConveyorBelt:
                    // The three belt kinds differ only through InactiveRotation, which each type
                    // derives from ActiveRotation.
                    return new ConveyorBelt(GroupID, ActiveRotation, InactiveRotation, MoveSpeed, style);
                case ThingTypes.MovingBlock: return new GearBlock(GroupID, Direction, MoveSpeed, style);
                case ThingTypes.ShroudedMovingBlock: return new CagedMovingBlock(GroupID, Direction, MoveSpeed, style);
                case ThingTypes.TrapDoor: return new TrapDoor(GroupID, SwitchMode, Direction, style);
                case ThingTypes.Elevator:
                case ThingTypes.WeakElevator:
                case ThingTypes.BouncingElevator:
                    // Only WeakElevator sets the flag; BouncingElevator builds the same actor as
                    // Elevator.
                    return new StoppingElevator(GroupID, Direction, MoveSpeed, SwitchMode,
                                                ThingType == ThingTypes.WeakElevator, style);
                // The last argument is false for a reusable switch and true for the single-use
                // plate.
                case ThingTypes.FloorSwitch: return new FloorSwitchToggle(GroupID, SwitchMode, Direction, style, false);
                case ThingTypes.PressurePlateSingleUse: return new FloorSwitchToggle(GroupID, SwitchMode, Direction, style, true);
                case ThingTypes.PressurePlateSpringloaded: return new FloorSwitchSpring(GroupID, SwitchMode, Direction, style);
                case ThingTypes.BlockBackgroundSensor: return new BlockSensor(GroupID, SwitchMode, style, MoveSpeed);
                case ThingTypes.SkullSensor: return new SkullSensor(GroupID, SwitchMode, style);

                case ThingTypes.RoomExit: return new RoomExit();
                case ThingTypes.RegionEntrance: return new RegionEntrance(RegionType, StyleIndex);
                case ThingTypes.StoryTablet: return new StoryTablet(InstanceID);
                case ThingTypes.Sheep: return new SleepingSheep(StyleIndex);
                case ThingTypes.SheepTablet: return new SheepTablet(InstanceID, false);
                case ThingTypes.SheepTabletAlwaysShown: return new SheepTablet(InstanceID, true);
                case ThingTypes.RescuedSheep: return new RescuedSheep(StyleIndex);
                case ThingTypes.MousePickup: return new MousePickup(InstanceID, false);
                // This passes the numeric value of the thing type.
                case ThingTypes.TeleportationItem: return new MagicHat((int)ThingType);
                case ThingTypes.PickupGem: return new PickupKey();
                // Left stays left; any other direction faces right.
                case ThingTypes.Guard: return new Reaper(Direction == Directions.Left ? Directions.Left : Directions.Right);

                default:
                    return null;
            }
        }

        // The palette names an elbow by the two sides it joins; the rail by the side it turns up to.
        private static Directions ElbowOrientation(Directions direction)
        {
            // Only the four two-side names are translated; any other value passes through
            // unchanged.
            switch (direction)
            {
                case Directions.WestNorth: return Directions.Up;
                case Directions.EastSouth: return Directions.Down;
                case Directions.SouthWest: return Directions.Left;
                case Directions.NorthEast: return Directions.Right;
                default: return direction;
            }
        }
    }
}
