/*
 * Holds one placed thing's type and a small set of integer and enum properties, with a static
 * table naming which properties each type uses. That table drives the rest: HasProperty, the
 * editor's HasPropertiesToEdit, the backdrop check and the list of saved properties. GetValue and
 * SetValue translate between a property name and its backing field. Both the XML attributes and
 * the compact binary form go through them, in the order the table lists. Properties a type doesn't
 * use keep their constructor defaults and are neither saved nor read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TelraNix.Bastille.LevelData
{
    /// <summary>
    /// One thing placed on a cell of a room: its type and the byte-sized properties its type has.
    /// </summary>
    public partial class ThingDef
    {
        #region Property table

        /// <summary>
        /// This is the shared empty result for types missing from the table, so property lookups
        /// never give null.
        /// </summary>
        private static readonly ThingProperties[] NoProperties = new ThingProperties[0];

        private static readonly Dictionary<ThingTypes, ThingProperties[]> PropertyTable = BuildPropertyTable();

        /// <summary>
        /// Several types share one array instance. The order within each array sets the order in
        /// which properties are saved. IsRail and IsBackdropThing are markers that hold no value.
        /// </summary>
        private static Dictionary<ThingTypes, ThingProperties[]> BuildPropertyTable()
        {
            var styled = new[] { ThingProperties.StyleIndex };
            var switches = new[] { ThingProperties.GroupID, ThingProperties.SwitchMode, ThingProperties.Direction, ThingProperties.StyleIndex };
            var movers = new[] { ThingProperties.GroupID, ThingProperties.Direction, ThingProperties.MoveSpeed, ThingProperties.StyleIndex };
            var elevators = new[] { ThingProperties.GroupID, ThingProperties.Direction, ThingProperties.MoveSpeed, ThingProperties.SwitchMode, ThingProperties.StyleIndex };
            var belts = new[] { ThingProperties.GroupID, ThingProperties.Rotation, ThingProperties.MoveSpeed, ThingProperties.StyleIndex };
            var sensors = new[] { ThingProperties.GroupID, ThingProperties.SwitchMode, ThingProperties.MoveSpeed, ThingProperties.StyleIndex, ThingProperties.IsBackdropThing };
            var rails = new[] { ThingProperties.Direction, ThingProperties.IsRail, ThingProperties.IsBackdropThing };
            var tablets = new[] { ThingProperties.InstanceID };

            // Types absent from this table, Emptiness among them, have no properties at all.
            return new Dictionary<ThingTypes, ThingProperties[]>
            {
                { ThingTypes.Wall, styled },
                { ThingTypes.ForegroundDecoration, styled },
                { ThingTypes.BackgroundDecoration, new[] { ThingProperties.StyleIndex, ThingProperties.IsBackdropThing } },
                { ThingTypes.ElevatorSpacer, styled },
                { ThingTypes.Sheep, styled },
                { ThingTypes.RescuedSheep, styled },
                { ThingTypes.HalfWall, new[] { ThingProperties.Direction } },
                { ThingTypes.Guard, new[] { ThingProperties.Direction } },
                { ThingTypes.StraightRail, rails },
                { ThingTypes.ElbowRail, rails },
                { ThingTypes.TerminalRail, rails },
                { ThingTypes.CrossRail, new[] { ThingProperties.IsRail, ThingProperties.IsBackdropThing } },
                { ThingTypes.EmptyRail, new[] { ThingProperties.IsRail, ThingProperties.IsBackdropThing } },
                { ThingTypes.Gargoyle, new[] { ThingProperties.GroupID, ThingProperties.Direction, ThingProperties.SwitchMode, ThingProperties.MoveSpeed } },
                { ThingTypes.LightningMachine, switches },
                { ThingTypes.DummyConductor, switches },
                { ThingTypes.TrapDoor, switches },
                { ThingTypes.FloorSwitch, switches },
                { ThingTypes.PressurePlateSpringloaded, switches },
                { ThingTypes.PressurePlateSingleUse, switches },
                { ThingTypes.MovingBlock, movers },
                { ThingTypes.ShroudedMovingBlock, movers },
                { ThingTypes.Elevator, elevators },
                { ThingTypes.WeakElevator, elevators },
                { ThingTypes.BouncingElevator, elevators },
                { ThingTypes.ConveyorBelt, belts },
                { ThingTypes.PerpetualConveyorBelt, belts },
                { ThingTypes.ReversingConveyorBelt, belts },
                { ThingTypes.BlockBackgroundSensor, sensors },
                { ThingTypes.BlockBumpSensor_Legacy, sensors },
                { ThingTypes.SkullSensor, new[] { ThingProperties.GroupID, ThingProperties.SwitchMode, ThingProperties.StyleIndex } },
                { ThingTypes.BuzzSaw, new[] { ThingProperties.Rotation, ThingProperties.GroupID } },
                { ThingTypes.BuzzSawReversed, new[] { ThingProperties.Rotation, ThingProperties.GroupID } },
                { ThingTypes.RegionEntrance, new[] { ThingProperties.RegionType, ThingProperties.StyleIndex } },
                { ThingTypes.StoryTablet, tablets },
                { ThingTypes.SheepTablet, tablets },
                { ThingTypes.SheepTabletAlwaysShown, tablets },
                { ThingTypes.MousePickup, tablets },
            };
        }

        #endregion

        #region Names

        /// <summary>
        /// This is empty until ReinitializeThingTypeNames runs; until then GetName falls back to
        /// the enum name.
        /// </summary>
        private static Dictionary<ThingTypes, string> _thingTypeNames = new Dictionary<ThingTypes, string>();

        /// <summary>
        /// Rebuilds the names of the thing types in the current language.
        /// </summary>
        public static void ReinitializeThingTypeNames()
        {
            // The names are filled into a new dictionary and swapped in with one reference
            // assignment, so a reader sees either the old map or the complete new one. Each name
            // here is the type's enum name.
            var names = new Dictionary<ThingTypes, string>();
            foreach (ThingTypes type in Enum.GetValues(typeof(ThingTypes)))
                names[type] = type.ToString();
            _thingTypeNames = names;
        }

        public string GetName()
        {
            string name;
            return _thingTypeNames.TryGetValue(ThingType, out name) ? name : ThingType.ToString();
        }

        #endregion

        #region Construction

        /// <summary>
        /// These defaults, plus zero for GroupID, StyleIndex and InstanceID, are what Read and
        /// ReadXml keep for any property the input leaves out.
        /// </summary>
        public ThingDef(ThingTypes type)
        {
            ThingType = type;
            Direction = Directions.Down;
            ActiveRotation = RotationDirections.Clockwise;
            MoveSpeed = MoveSpeeds.Normal;
            SwitchMode = SwitchModes.On;
            RegionType = RegionTypes.Stage1;
        }

        public ThingDef(ThingTypes type, int styleIndex)
            : this(type)
        {
            StyleIndex = styleIndex;
        }

        public ThingDef(ThingTypes type, Directions direction)
            : this(type)
        {
            Direction = direction;
        }

        /// <summary>
        /// An empty cell.
        /// </summary>
        public static ThingDef Emptiness
        {
            // A new instance is made on every get, so one caller's changes never reach another.
            get { return new ThingDef(ThingTypes.Emptiness); }
        }

        public ThingDef Clone()
        {
            // All instance state sits in value-typed properties, so the memberwise copy shares
            // nothing with the original.
            return (ThingDef)MemberwiseClone();
        }

        #endregion

        #region Properties

        public ThingTypes ThingType { get; private set; }

        public Directions Direction { get; set; }

        public RotationDirections ActiveRotation { get; set; }

        /// <summary>
        /// The way a belt turns when unpowered: a plain belt coasts, a perpetual one keeps turning
        /// and a reversing one turns the other way.
        /// </summary>
        public RotationDirections InactiveRotation
        {
            get
            {
                // This is derived, not stored, so it is never saved. For example, a reversing belt
                // with ActiveRotation Clockwise returns Clockwise.Opposite(), and any type that
                // isn't a perpetual or reversing belt returns None.
                switch (ThingType)
                {
                    case ThingTypes.PerpetualConveyorBelt:
                        return ActiveRotation;
                    case ThingTypes.ReversingConveyorBelt:
                        return ActiveRotation.Opposite();
                    default:
                        return RotationDirections.None;
                }
            }
        }

        public MoveSpeeds MoveSpeed { get; set; }

        public int GroupID { get; set; }

        /// <summary>
        /// This is set only through ToggleSwitchMode, or by SetValue while reading.
        /// </summary>
        public SwitchModes SwitchMode { get; private set; }

        public RegionTypes RegionType { get; set; }

        public int StyleIndex { get; set; }

        public int InstanceID { get; set; }

        public int MaxStyleAllowed
        {
            get
            {
                // Gives the upper bound for StyleIndex: the last stage value for region entrances,
                // 3 for walls and decorations, and the hidden gadget style for everything else.
                switch (ThingType)
                {
                    case ThingTypes.RegionEntrance:
                        return (int)RegionTypes.Stage8;
                    case ThingTypes.Wall:
                    case ThingTypes.ForegroundDecoration:
                    case ThingTypes.BackgroundDecoration:
                        return 3;
                    default:
                        return (int)GadgetStyles.Hidden;
                }
            }
        }

        public void ToggleSwitchMode()
        {
            // Steps the numeric value by one modulo 3, so 0 goes to 1, 1 to 2, and 2 back to 0.
            SwitchMode = (SwitchModes)(((int)SwitchMode + 1) % 3);
        }

        public bool HasProperty(ThingProperties property)
        {
            // Does a linear search of the type's short list from the table.
            return Array.IndexOf(Properties, property) >= 0;
        }

        public bool HasPropertiesToEdit
        {
            get
            {
                foreach (var property in Properties)
                {
                    // The two marker properties carry no value, so on their own they don't make a
                    // thing editable. A CrossRail, which has only markers, returns false.
                    if (property != ThingProperties.IsRail && property != ThingProperties.IsBackdropThing)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Whether the thing goes on the room's backdrop layer.
        /// </summary>
        public bool IsBackgroundThing
        {
            // Backdrop placement follows from the type alone, through the table.
            get { return HasProperty(ThingProperties.IsBackdropThing); }
        }

        private ThingProperties[] Properties
        {
            get
            {
                ThingProperties[] properties;
                // The lookup runs on every access, so it always matches the current ThingType.
                return PropertyTable.TryGetValue(ThingType, out properties) ? properties : NoProperties;
            }
        }

        #endregion

        #region Reading and writing

        private int GetValue(ThingProperties property)
        {
            // Marker properties, and any property with no case here, read as 0.
            switch (property)
            {
                case ThingProperties.Direction: return (int)Direction;
                case ThingProperties.MoveSpeed: return (int)MoveSpeed;
                case ThingProperties.Rotation: return (int)ActiveRotation;
                case ThingProperties.GroupID: return GroupID;
                case ThingProperties.SwitchMode: return (int)SwitchMode;
                case ThingProperties.RegionType: return (int)RegionType;
                case ThingProperties.StyleIndex: return StyleIndex;
                case ThingProperties.InstanceID: return InstanceID;
                default: return 0;
            }
        }

        private void SetValue(ThingProperties property, int value)
        {
            // Marker properties have no case and are ignored.
            switch (property)
            {
                case ThingProperties.Direction: Direction = (Directions)value; break;
                case ThingProperties.MoveSpeed: MoveSpeed = (MoveSpeeds)value; break;
                case ThingProperties.Rotation: ActiveRotation = (RotationDirections)value; break;
                case ThingProperties.GroupID: GroupID = value; break;
                case ThingProperties.SwitchMode: SwitchMode = (SwitchModes)value; break;
                case ThingProperties.RegionType: RegionType = (RegionTypes)value; break;
                case ThingProperties.StyleIndex: StyleIndex = value; break;
                case ThingProperties.InstanceID: InstanceID = value; break;
            }
        }

        private IEnumerable<ThingProperties> StoredProperties
        {
            get
            {
                // Gives the same list as Properties without the two markers, in table order; these
                // are exactly the properties that get saved and read.
                foreach (var property in Properties)
                {
                    if (property != ThingProperties.IsRail && property != ThingProperties.IsBackdropThing)
                        yield return property;
                }
            }
        }

        /// <summary>
        /// Writes the type and each property the type has as attributes, by name.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            // Attribute names are the property enum names and the values are decimal numbers, e.g.
            // Type=Wall with StyleIndex=2.
            writer.WriteAttributeString("Type", ThingType.ToString());
            foreach (var property in StoredProperties)
                writer.WriteAttributeString(property.ToString(), GetValue(property).ToString());
        }

        internal static ThingDef ReadXml(XmlReader reader)
        {
            // Enum.Parse throws on an unknown type name, and int.Parse throws on a non-numeric
            // value. Attributes for properties the type lacks are ignored, and missing ones keep
            // the constructor defaults.
            var thing = new ThingDef((ThingTypes)Enum.Parse(typeof(ThingTypes), reader["Type"]));
            foreach (var property in thing.StoredProperties)
            {
                string value = reader[property.ToString()];
                if (value != null)
                    thing.SetValue(property, int.Parse(value));
            }
            return thing;
        }

        /// <summary>
        /// Writes the type and its properties as bytes: type, count, then (property, value) pairs.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            // Example: a Wall with StyleIndex 2 writes four bytes: its type, the count 1, the
            // StyleIndex property and 2.
            writer.Write((byte)ThingType);
            // The properties are copied into a list so the count can be written before the pairs.
            var properties = new List<ThingProperties>(StoredProperties);
            writer.Write((byte)properties.Count);
            foreach (var property in properties)
            {
                writer.Write((byte)property);
                // Each value is cast to a byte, which keeps only its low eight bits.
                writer.Write((byte)GetValue(property));
            }
        }

        internal static ThingDef Read(BinaryReader reader)
        {
            // The type byte is checked before use, since any byte casts to the enum without error.
            var type = (ThingTypes)reader.ReadByte();
            if (!Enum.IsDefined(typeof(ThingTypes), type))
                throw new FormatException("Unknown thing type " + (int)type);

            var thing = new ThingDef(type);
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                var property = (ThingProperties)reader.ReadByte();
                int value = reader.ReadByte();
                // A property not in the type's table is rejected. Marker properties pass this
                // check, but SetValue ignores them.
                if (!thing.HasProperty(property))
                    throw new FormatException(type + " has no property " + property);
                // A later pair for the same property overwrites an earlier one.
                thing.SetValue(property, value);
            }
            return thing;
        }

        #endregion
    }
}
