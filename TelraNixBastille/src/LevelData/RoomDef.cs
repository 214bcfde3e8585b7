/*
 * Stores a room's things in one grid per layer, where a null cell means empty, and SetThing stores
 * copies so callers can't change the room through an object they keep. ForEachThing walks the
 * non-empty cells in a fixed order (layer, then row, then column), and that walk drives cloning,
 * actor creation and both stored forms. A room travels either as a compact base64 room code,
 * checked field by field when read, or as a Room element inside the world file that WorldDef reads
 * and writes.
 */
using System;
using System.Collections.Generic;
using TelraNix.Bastille.Actors;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.LevelData
{
    /// <summary>
    /// One room: where the goat starts, its default look and music, and the things on its two layers.
    /// </summary>
    public class RoomDef
    {
        private const int LayerCount = 2;

        /// <summary>
        /// Indexed [layer, x, y]. SetThing turns emptiness into null, so ForEachThing and
        /// everything built on it skip such cells.
        /// </summary>
        private ThingDef[,,] _things = new ThingDef[LayerCount, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles];

        public RoomDef()
        {
            // -1 marks a room with no ID yet; WorldDef.AddRoom gives such a room a fresh one.
            ID = -1;
            DefaultSong = Songs.Entryway;
        }

        public int ID { get; set; }

        /// <summary>
        /// The grid cell the goat starts in.
        /// </summary>
        public Point StartPosition { get; set; }

        public TileSets DefaultTileset { get; set; }

        public Songs DefaultSong { get; set; }

        /// <summary>
        /// The thing on a cell; Emptiness where there is none.
        /// </summary>
        public ThingDef GetThing(RoomLayers layer, int x, int y)
        {
            // For an occupied cell this returns the stored instance itself, so changing it changes
            // the room. A null cell yields a new Emptiness on each call.
            return _things[(int)layer, x, y] ?? ThingDef.Emptiness;
        }

        /// <summary>
        /// Puts a copy of the thing on a cell.
        /// </summary>
        public void SetThing(RoomLayers layer, ThingDef thing, int x, int y)
        {
            // Null and Emptiness both clear the cell. Anything else is cloned, so the caller's
            // object stays separate from the room and one ThingDef can be placed on many cells, as
            // BuildEnclosedRoom does.
            _things[(int)layer, x, y] = thing == null || thing.ThingType == ThingTypes.Emptiness ? null : thing.Clone();
        }

        public RoomDef Clone()
        {
            // MemberwiseClone copies ID, start cell and defaults but would share the _things
            // array. The copy therefore gets a new array and its own clone of each thing; without
            // this, edits to one room would show up in the other.
            var room = (RoomDef)MemberwiseClone();
            room._things = new ThingDef[LayerCount, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles];
            ForEachThing((layer, x, y, thing) => room._things[(int)layer, x, y] = thing.Clone());
            return room;
        }

        /// <summary>
        /// A new room with walls all around its border.
        /// </summary>
        public static RoomDef BuildEnclosedRoom()
        {
            var room = new RoomDef();
            var wall = new ThingDef(ThingTypes.Wall);
            for (int x = 0; x < Constants.RoomWidthInTiles; x++)
            {
                // The top and bottom rows take the full width, corners included.
                room.SetThing(RoomLayers.Main, wall, x, 0);
                room.SetThing(RoomLayers.Main, wall, x, Constants.RoomHeightInTiles - 1);
            }
            // The side columns skip the first and last rows, which the loop above already filled.
            // For a W by H room this makes 2W + 2(H - 2) walls.
            for (int y = 1; y < Constants.RoomHeightInTiles - 1; y++)
            {
                room.SetThing(RoomLayers.Main, wall, 0, y);
                room.SetThing(RoomLayers.Main, wall, Constants.RoomWidthInTiles - 1, y);
            }
            // This is the bottom-left cell just inside the walls.
            room.StartPosition = new Point(1, Constants.RoomHeightInTiles - 2);
            return room;
        }

        private void ForEachThing(Action<RoomLayers, int, int, ThingDef> action)
        {
            for (int layer = 0; layer < LayerCount; layer++)
                for (int y = 0; y < Constants.RoomHeightInTiles; y++)
                    for (int x = 0; x < Constants.RoomWidthInTiles; x++)
                    {
                        var thing = _things[layer, x, y];
                        if (thing != null)
                            action((RoomLayers)layer, x, y, thing);
                    }
        }

        /// <summary>
        /// Makes the actors of the room's things, each at its cell.
        /// </summary>
        public void PopulateActorList(List<Actor> actors, bool forEditor)
        {
            // One list is passed for both layers, so main and backdrop actors end up together, in
            // walk order.
            PopulateActorList(actors, actors, forEditor);
        }

        /// <summary>
        /// Makes the actors of the main and backdrop layers' things, each at its cell; for the
        /// editor each actor carries its thing as its Tag.
        /// </summary>
        public void PopulateActorList(List<Actor> mainLayer, List<Actor> backdropLayer, bool forEditor)
        {
            ForEachThing((layer, x, y, thing) =>
            {
                // Types that have no actor yield null and are left out.
                var actor = thing.CreateActor(x, y);
                if (actor == null)
                    return;
                // The tag is the room's own ThingDef, not a copy, so editor changes made through
                // it reach the room.
                if (forEditor)
                    actor.Tag = thing;
                (layer == RoomLayers.Main ? mainLayer : backdropLayer).Add(actor);
            });
        }

        #region Room codes

        /// <summary>
        /// The room as a code that can be shared: version, start cell, tileset, song, thing count,
        /// then each thing's cell, layer, type and properties, in base64.
        /// </summary>
        public string ToBase64()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                // Layout: five header bytes, a little-endian ushort thing count, then for each
                // thing its x, y and layer bytes followed by ThingDef.Write. An empty room is 7
                // bytes, and a lone styled wall adds 3 cell bytes plus 4 thing bytes.
                writer.Write((byte)Constants.CurrentFileFormatVersion);
                writer.Write((byte)StartPosition.X);
                writer.Write((byte)StartPosition.Y);
                writer.Write((byte)DefaultTileset);
                writer.Write((byte)DefaultSong);

                // The count has to come before the things, so a first walk counts and a second
                // writes. Both walks use the same order and the same skip rule, so they agree.
                int count = 0;
                ForEachThing((layer, x, y, thing) => count++);
                writer.Write((ushort)count);
                ForEachThing((layer, x, y, thing) =>
                {
                    writer.Write((byte)x);
                    writer.Write((byte)y);
                    writer.Write((byte)layer);
                    thing.Write(writer);
                });
                writer.Flush();
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The room a code made by ToBase64 holds. Throws FormatException for a malformed code.
        /// </summary>
        public static RoomDef FromBase64(string code)
        {
            // Convert.FromBase64String throws FormatException itself for text that isn't base64.
            // Surrounding whitespace is trimmed first.
            var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(code.Trim())));
            try
            {
                // Only the current version is accepted; older codes are not converted.
                if (reader.ReadByte() != Constants.CurrentFileFormatVersion)
                    throw new FormatException("Unknown room code version");

                var room = new RoomDef();
                room.StartPosition = ReadCell(reader);
                room.DefaultTileset = (TileSets)reader.ReadByte();
                room.DefaultSong = (Songs)reader.ReadByte();

                int count = reader.ReadUInt16();
                for (int i = 0; i < count; i++)
                {
                    Point cell = ReadCell(reader);
                    int layer = reader.ReadByte();
                    if (layer >= LayerCount)
                        throw new FormatException("Unknown layer " + layer);
                    // A later entry for the same cell and layer replaces an earlier one.
                    room._things[layer, cell.X, cell.Y] = ThingDef.Read(reader);
                }

                // Leftover bytes mean the code doesn't fit this layout.
                if (reader.BaseStream.Position != reader.BaseStream.Length)
                    throw new FormatException("Room code is too long");
                return room;
            }
            catch (EndOfStreamException)
            {
                // BinaryReader throws EndOfStreamException when a read runs past the data. That is
                // turned into a FormatException like the other checks, so callers catch one
                // exception type.
                throw new FormatException("Room code is too short");
            }
        }

        private static Point ReadCell(BinaryReader reader)
        {
            int x = reader.ReadByte();
            int y = reader.ReadByte();
            // Byte values are never negative, so only the upper bounds need checking.
            if (x >= Constants.RoomWidthInTiles || y >= Constants.RoomHeightInTiles)
                throw new FormatException("Cell outside the room");
            return new Point(x, y);
        }

        #endregion

        #region World file

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Room");
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("StartX", StartPosition.X.ToString());
            writer.WriteAttributeString("StartY", StartPosition.Y.ToString());
            writer.WriteAttributeString("DefaultTileset", DefaultTileset.ToString());
            writer.WriteAttributeString("DefaultSong", DefaultSong.ToString());
            ForEachThing((layer, x, y, thing) =>
            {
                writer.WriteStartElement("Thing");
                writer.WriteAttributeString("X", x.ToString());
                writer.WriteAttributeString("Y", y.ToString());
                // Main is the default, so only backdrop things carry a Layer attribute; ReadXml
                // treats a missing one as Main.
                if (layer != RoomLayers.Main)
                    writer.WriteAttributeString("Layer", layer.ToString());
                thing.WriteXml(writer);
                writer.WriteEndElement();
            });
            writer.WriteEndElement();
        }

        internal static RoomDef ReadXml(XmlReader reader)
        {
            var room = new RoomDef();
            // The reader must be on the Room start element. int.Parse and Enum.Parse throw on
            // missing or unknown attribute values.
            room.ID = int.Parse(reader["ID"]);
            room.StartPosition = new Point(int.Parse(reader["StartX"]), int.Parse(reader["StartY"]));
            room.DefaultTileset = (TileSets)Enum.Parse(typeof(TileSets), reader["DefaultTileset"]);
            room.DefaultSong = (Songs)Enum.Parse(typeof(Songs), reader["DefaultSong"]);

            // An empty Room element has no end tag, so reading on would consume the sibling nodes
            // that follow it.
            if (reader.IsEmptyElement)
                return room;

            // Thing elements are written empty, so the first end element met is the Room's own,
            // and the reader is left there for the caller.
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "Thing")
                    continue;

                var layer = reader["Layer"] == null ? RoomLayers.Main : (RoomLayers)Enum.Parse(typeof(RoomLayers), reader["Layer"]);
                room._things[(int)layer, int.Parse(reader["X"]), int.Parse(reader["Y"])] = ThingDef.ReadXml(reader);
            }
            return room;
        }

        #endregion
    }
}
