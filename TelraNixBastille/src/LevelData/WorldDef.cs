/*
 * Keeps a whole world: a fixed array with one RegionDef per region type, a dictionary of rooms by
 * ID, and a dictionary of story texts by tablet instance ID. Regions hold ordered room IDs, and a
 * lookup by region and position goes from the region's ID to the room dictionary. Load builds a
 * fresh world and fills it by scanning the XML for Region, Room and Text elements wherever they
 * sit, and Save writes them back in grouped sections. Both finish by recording the path and
 * deciding from its folder whether this is a system world.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace TelraNix.Bastille.LevelData
{
    /// <summary>
    /// A world: all its regions, always present, and its rooms by ID, with the texts of its story
    /// tablets. Saved as a world file (XML, root element WorldDef).
    /// </summary>
    public class WorldDef : IStoryTextRepository
    {
        /// <summary>
        /// Indexed by the numeric RegionTypes value and filled in the constructor, so every
        /// in-range region exists.
        /// </summary>
        private readonly RegionDef[] _regions = new RegionDef[(int)RegionTypes.TOTAL_COUNT];
        private readonly Dictionary<int, RoomDef> _rooms = new Dictionary<int, RoomDef>();
        private readonly Dictionary<int, string> _storyTexts = new Dictionary<int, string>();

        public WorldDef()
        {
            for (int i = 0; i < _regions.Length; i++)
                _regions[i] = new RegionDef((RegionTypes)i);
            Title = Constants.DefaultUserWorldTitle;
        }

        /// <summary>
        /// The file of the game's own world.
        /// </summary>
        public static string SystemWorldPath
        {
            // The path is joined by plain concatenation, so the folder constant must end with its
            // own separator. It uses the first entry of the system worlds list.
            get { return Constants.SystemWorldsDataPathReadOnly + Constants.SystemWorldsList[0] + Constants.WorldFilenameSuffix; }
        }

        public static WorldDef LoadSystemWorld()
        {
            return Load(SystemWorldPath);
        }

        public static WorldDef CreateNewUserWorld()
        {
            return new WorldDef();
        }

        #region Properties

        public string Title { get; set; }

        public string Author { get; set; }

        /// <summary>
        /// A world that ships with the game (it is loaded from the system worlds folder).
        /// </summary>
        public bool IsSystemWorld { get; private set; }

        public WorldTypes WorldType
        {
            get { return IsSystemWorld ? WorldTypes.System : WorldTypes.Custom; }
        }

        /// <summary>
        /// The file the world was last loaded from or saved to; null for a new world.
        /// </summary>
        public string Filename { get; private set; }

        public bool HasFilename
        {
            get { return Filename != null; }
        }

        public int TotalRoomsInWorld
        {
            // Counts the entries in the regions' room lists, not the rooms in the dictionary.
            get { return _regions.Sum(region => region.Length); }
        }

        public Songs GetFirstSongPlayed()
        {
            // The Intro region's stored song number is cast to the Songs enum.
            return (Songs)GetRegion(RegionTypes.Intro).SongID;
        }

        #endregion

        #region Regions and rooms

        /// <summary>
        /// The region of a type; null for RegionTypes.None.
        /// </summary>
        public RegionDef GetRegion(RegionTypes type)
        {
            // Out-of-range values, negative ones included, return null instead of throwing.
            if (type < 0 || type >= RegionTypes.TOTAL_COUNT)
                return null;
            return _regions[(int)type];
        }

        /// <summary>
        /// Adds a room at a position of a region, giving it a new ID if it has none, and returns its ID.
        /// </summary>
        public int AddRoom(RoomDef room, RegionTypes region, int position)
        {
            // A missing or already-taken ID is replaced with one past the highest in use: with IDs
            // 0, 2 and 7 the room gets 8. The first room of an empty world gets 0, because Max on
            // no keys would throw.
            if (room.ID < 0 || _rooms.ContainsKey(room.ID))
                room.ID = _rooms.Count == 0 ? 0 : _rooms.Keys.Max() + 1;

            // The room is stored before the region lists it.
            _rooms[room.ID] = room;
            GetRegion(region).InsertRoom(room.ID, position);
            return room.ID;
        }

        public void DeleteRoom(int roomID)
        {
            _rooms.Remove(roomID);
            // Each region is asked to drop the ID's entry, since any region may list it.
            foreach (var region in _regions)
                region.RemoveRoomEntryAt(region.GetRoomPosition(roomID));
        }

        /// <summary>
        /// The room with an ID, or null if there is none.
        /// </summary>
        public RoomDef GetRoom(int roomID)
        {
            RoomDef room;
            return _rooms.TryGetValue(roomID, out room) ? room : null;
        }

        /// <summary>
        /// The room at a position of a region, or null past either end of it.
        /// </summary>
        public RoomDef GetRoom(RegionTypes region, int position)
        {
            var regionDef = GetRegion(region);
            // The region turns the position into an ID, and that ID is then looked up as a room.
            return regionDef == null ? null : GetRoom(regionDef.GetRoomAt(position));
        }

        public RoomDef GetRoom(WorldLocation location)
        {
            return GetRoom(location.RegionType, location.RegionPosition);
        }

        #endregion

        #region Story texts

        /// <summary>
        /// The text of the story tablet with an instance ID; null if it has none.
        /// </summary>
        public string GetStoryText(int instanceID)
        {
            string text;
            return _storyTexts.TryGetValue(instanceID, out text) ? text : null;
        }


        public void SetStoryText(int instanceID, string text)
        {
            _storyTexts[instanceID] = text;
        }

        #endregion

        #region World file

        public static WorldDef Load(string path)
        {
            // A relative path that doesn't exist from the working directory is tried against the
            // application's base directory instead.
            if (!Path.IsPathRooted(path) && !File.Exists(path))
                path = Path.Combine(AppContext.BaseDirectory, path);

            // The world starts with every region present and the default title, so regions absent
            // from the file keep their defaults.
            var world = new WorldDef();
            using (var reader = XmlReader.Create(path))
            {
                // Elements are matched by name whatever their nesting; the Regions, Rooms and
                // StoryTexts wrappers fall through the switch.
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    switch (reader.LocalName)
                    {
                        case "WorldDef":
                            world.Title = reader["Title"] ?? "";
                            world.Author = reader["Author"];
                            break;
                        case "Region":
                            var region = world.GetRegion((RegionTypes)Enum.Parse(typeof(RegionTypes), reader["Type"]));
                            region.Name = reader["Name"] ?? "";
                            region.TileSet = (TileSets)Enum.Parse(typeof(TileSets), reader["TileSet"]);
                            region.SongID = int.Parse(reader["SongID"]);
                            // Room IDs are space-separated and appended in order, so "4 9 2" puts
                            // room 9 at position 1.
                            foreach (var id in (reader["Rooms"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                                region.InsertRoom(int.Parse(id), region.Length);
                            break;
                        case "Room":
                            // RoomDef.ReadXml consumes the Room's Thing children, so this loop
                            // never sees them. A later Room with the same ID replaces an earlier
                            // one.
                            var room = RoomDef.ReadXml(reader);
                            world._rooms[room.ID] = room;
                            break;
                        case "Text":
                            int instanceID = int.Parse(reader["InstanceID"]);
                            // ReadString reads the element's text content and moves the reader
                            // past it.
                            world._storyTexts[instanceID] = reader.ReadString();
                            break;
                    }
                }
            }

            world.SetFilename(path);
            return world;
        }

        public void Save(string path)
        {
            var settings = new XmlWriterSettings { Indent = true };
            using (var writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("WorldDef");
                writer.WriteAttributeString("FormatVersion", Constants.CurrentFileFormatVersion.ToString());
                writer.WriteAttributeString("Title", Title);
                if (Author != null)
                    writer.WriteAttributeString("Author", Author);

                writer.WriteStartElement("Regions");
                foreach (var region in _regions)
                {
                    writer.WriteStartElement("Region");
                    writer.WriteAttributeString("Type", region.RegionType.ToString());
                    writer.WriteAttributeString("Name", region.Name);
                    writer.WriteAttributeString("TileSet", region.TileSet.ToString());
                    writer.WriteAttributeString("SongID", region.SongID.ToString());
                    // The IDs are space-separated to match the split in Load.
                    writer.WriteAttributeString("Rooms", string.Join(" ", region.RoomIDs));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Rooms");
                // Rooms are sorted by ID so the file's order doesn't depend on dictionary order.
                foreach (var room in _rooms.Values.OrderBy(room => room.ID))
                    room.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("StoryTexts");
                // Texts are sorted by instance ID for the same reason.
                foreach (var text in _storyTexts.OrderBy(text => text.Key))
                {
                    writer.WriteStartElement("Text");
                    writer.WriteAttributeString("InstanceID", text.Key.ToString());
                    writer.WriteString(text.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            // This is reached only after the write succeeds, so a failed save leaves the old path
            // in place.
            SetFilename(path);
        }

        private void SetFilename(string path)
        {
            Filename = path;
            // A world counts as a system world when its file's folder name equals the last segment
            // of the system worlds folder. Only folder names are compared, not full paths.
            IsSystemWorld = Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(path))) ==
                            Path.GetFileName(Constants.SystemWorldsDataPathReadOnly.TrimEnd('/'));
        }

        #endregion
    }
}
