#region Using Statements
#endregion

namespace TelraNix.Bastille
{
    public class WorldLocation : System.Xml.Serialization.IXmlSerializable
    {
        public override string ToString()
        {
            // Joins the region type name with the room index and display position.
            return RegionType + ", RegionPosition: " + RegionPosition + ", RoomPosition: " + RoomPosition;
        }

        /// <summary>
        /// Marks an unset RoomPosition; the constructor assigns it, so a new instance does not hold
        /// (0,0).
        /// </summary>
        public static readonly Microsoft.Xna.Framework.Point EmptyPoint = new Microsoft.Xna.Framework.Point(-100, -100);

        public RegionTypes RegionType;
        public int RegionPosition;  //Which index the current room occupies
        /// <summary>
        /// RegionPosition is the room's index in its region, while RoomPosition is a Point for
        /// where that room is displayed.
        /// </summary>
        public Microsoft.Xna.Framework.Point RoomPosition;  //Where the current room is displayed

        public WorldLocation()
        {
            // Starts with no region and no room position, while RegionPosition keeps its default
            // of 0.
            RegionType = RegionTypes.None;
            RoomPosition = WorldLocation.EmptyPoint;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new System.NotSupportedException("Need to replace code that restores region position");
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("WorldLocation");
            writer.WriteAttributeString("Region", ((int)this.RegionType).ToString());
            throw new System.NotSupportedException("Replace region position here");
        }
    }
}
