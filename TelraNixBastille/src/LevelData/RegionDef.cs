using System.Collections.Generic;

namespace TelraNix.Bastille.LevelData
{
    /// <summary>
    /// A region (stage) of a world: its look, its music and the IDs of its rooms in play order.
    /// </summary>
    public class RegionDef
    {
        private readonly List<int> _roomIDs = new List<int>();

        public RegionDef(RegionTypes regionType)
        {
            RegionType = regionType;
            Name = "";
            // New regions have an empty name, so LocalizedName falls back to the region type. The
            // song defaults to Entryway.
            SongID = (int)Songs.Entryway;
        }

        public RegionTypes RegionType { get; private set; }

        /// <summary>
        /// The name the world's author gave the region.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name shown in the game.
        /// </summary>
        public string LocalizedName
        {
            get { return string.IsNullOrEmpty(Name) ? RegionType.ToString() : Name; }
        }

        public TileSets TileSet { get; set; }

        public int SongID { get; set; }

        /// <summary>
        /// Number of rooms in the region.
        /// </summary>
        public int Length
        {
            get { return _roomIDs.Count; }
        }

        internal IEnumerable<int> RoomIDs
        {
            get { return _roomIDs; }
        }

        /// <summary>
        /// The ID of the room at a position, or -1 past either end.
        /// </summary>
        public int GetRoomAt(int position)
        {
            // Positions out of range give -1 rather than throwing, and callers test for a negative
            // ID.
            if (position < 0 || position >= _roomIDs.Count)
                return -1;
            return _roomIDs[position];
        }

        /// <summary>
        /// The position of a room in the region, or -1 if it is not here.
        /// </summary>
        public int GetRoomPosition(int roomID)
        {
            return _roomIDs.IndexOf(roomID);
        }

        public void InsertRoom(int roomID, int position)
        {
            // Positions are clamped, so -3 inserts at the front and any position past the end
            // appends.
            if (position < 0) position = 0;
            if (position > _roomIDs.Count) position = _roomIDs.Count;
            _roomIDs.Insert(position, roomID);
        }

        /// <summary>
        /// Takes the room at a position out of the region and gives its ID, or -1 if there is none.
        /// </summary>
        public int RemoveRoomEntryAt(int position)
        {
            int roomID = GetRoomAt(position);
            // Room IDs are taken to be non-negative. A negative result means there was no room at
            // that position.
            if (roomID >= 0)
                _roomIDs.RemoveAt(position);
            return roomID;
        }

        public bool SwapPositions(int a, int b)
        {
            // If either position is out of range, the order is left unchanged and the method
            // returns false.
            if (GetRoomAt(a) < 0 || GetRoomAt(b) < 0)
                return false;

            int roomID = _roomIDs[a];
            _roomIDs[a] = _roomIDs[b];
            _roomIDs[b] = roomID;
            return true;
        }

        public void NextTileSet()
        {
            // Wraps past the last tileset: JadeTemple (10) + 1 is 11, and 11 mod 11 gives Prison
            // (0).
            TileSet = (TileSets)(((int)TileSet + 1) % (int)TileSets.TOTAL);
        }
    }
}
