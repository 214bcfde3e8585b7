/*
 * Tracks one save slot's progress through a world as XML. It stores rooms cleared and door state
 * for each of 11 regions, plus total play time and deaths. Load deserializes with XmlSerializer,
 * which calls ReadXml. SaveGame writes WriteXml output to Filename. Save names follow world name,
 * ".s." or ".c.", slot 1–4, a dot and the suffix, all under SaveFilePath. CreateNew picks the
 * first unused slot. States from Load or CreateNew have no world attached, so MyWorld must be
 * assigned before calling anything that reads it (WorldType, SetRegionComplete, IsRegionComplete,
 * RegionsCompleted, HasReachedFinalRoom).
 */
#region Using Statements
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using TelraNix.Bastille.LevelData;
#endregion

namespace TelraNix.Bastille
{
	public class GameState : IXmlSerializable
	{
		#region Basic Setup
		/// <summary>
		/// Rudimentary state data that I serialize to XML to track game progress.
		/// </summary>
		public GameState()
		{
		}

		/// <summary>
		/// The normal constructor used to create a game state entry.
		/// </summary>
		public GameState(WorldDef world, int saveSlotID)
		{
			// Filename stays null here, because only Load and CreateNew set it, so SaveGame
			// returns false for a state built this way. Assigning MyWorld also recomputes
			// TotalRoomsInWorld.
			SaveSlotID = saveSlotID;
			MyWorld = world;
		}
		#endregion

		#region Saving & Loading
		public int SaveSlotID { get; set; }
		public static readonly string SaveFilePath;
		
		/// <summary>
		/// Getting things ready.
		/// </summary>
		static GameState()
		{
			// Runs once before the type is first used, so the folder exists before any save is
			// checked or written.
			SaveFilePath = BastilleGame.MyApplicationFolder + "Saved Games" + Path.DirectorySeparatorChar;
			if (!Directory.Exists(SaveFilePath))
			{
				Directory.CreateDirectory(SaveFilePath);
			}
		}

		public System.Xml.Schema.XmlSchema GetSchema( )
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Do-while handles the node the reader starts on (the GameState element) before
			// advancing. It then visits every following node until Read returns false. Nodes with
			// other names are ignored.
			do
			{
				String name = reader.LocalName;
				switch (name)
				{
					case "GameState":
                        if (reader["HatMode"] != null)
                        {
                            // A missing attribute, or any value except "infinite", leaves
                            // InfiniteHatMode unchanged (false by default).
                            if (reader["HatMode"] == "infinite") { InfiniteHatMode = true; }
                        }
						break;

					case "RegionProgress":
                        reader.ReadToFollowing("Region");
						// When no further Region sibling exists, ReadToNextSibling moves the
						// reader off Region elements, which ends this loop.
						while (reader.LocalName == "Region")
						{
							int regionID = Int32.Parse(reader["ID"]);
							// IDs of 11 and above are ignored, because the arrays hold 11 entries.
							if (regionID < 11)
							{
								int roomProgress = Int32.Parse(reader["RoomsCleared"]);
                                if (reader["DoorSealed"] != null)
                                {
                                    // Parses the state name that WriteXml produced with ToString,
                                    // such as "Sealed".
                                    DoorStates doorState = (DoorStates)Enum.Parse(typeof(DoorStates), reader["DoorSealed"]);
                                    DoorsSealed[regionID] = doorState;
                                }

                                if (reader["TotalRoomsInWorld"] != null)
                                {
                                    // Every Region repeats the same total, so the last one read
                                    // wins.
                                    TotalRoomsInWorld = Int32.Parse(reader["TotalRoomsInWorld"]);
                                }
								// Assigned directly, unlike SetRegionProgress, so a saved value
								// can lower the stored progress.
								RegionProgress[regionID] = roomProgress;
							}
							reader.ReadToNextSibling("Region");
						}
						break;
						
					case "Statistics":
						reader.ReadToFollowing("TotalTime");
						int hours = Int32.Parse(reader["Hours"]);
						int minutes = Int32.Parse(reader["Minutes"]);
						int seconds = Int32.Parse(reader["Seconds"]);

						// Hours may exceed 23 because WriteXml writes whole TotalHours. For
						// example, 26, 5, 9 becomes 1 day 2:05:09.
						_totalTime = new TimeSpan(hours, minutes, seconds);
						reader.ReadToFollowing("TotalDeaths");
						// Reads the element's text and moves the reader past its end tag.
						_totalDeathCount = Int32.Parse(reader.ReadElementContentAsString());
						break;

					default:
						break;
				}
			} while (reader.Read());
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("GameState");
            writer.WriteAttributeString("HatMode", InfiniteHatMode ? "infinite" : "none");

			writer.WriteStartElement("RegionProgress");
			// Writes one Region element for each array entry, with IDs 0 to 10.
			for (int i = 0; i < RegionProgress.Length; i++)
			{
				writer.WriteStartElement("Region");
				writer.WriteAttributeString("ID", i.ToString());
				writer.WriteAttributeString("RoomsCleared", RegionProgress[i].ToString());
                writer.WriteAttributeString("DoorSealed", DoorsSealed[i].ToString());
                writer.WriteAttributeString("TotalRoomsInWorld", TotalRoomsInWorld.ToString());
				writer.WriteEndElement();
			}

			writer.WriteEndElement();	//Close RegionProgress

			writer.WriteStartElement("Statistics");
			writer.WriteStartElement("TotalTime");
			// Uses TotalHours rather than Hours so that days are folded in. For example, 1 day 2
			// hours is written as 26.
			writer.WriteAttributeString("Hours", ((int)_totalTime.TotalHours).ToString());
			writer.WriteAttributeString("Minutes", _totalTime.Minutes.ToString());
			writer.WriteAttributeString("Seconds", _totalTime.Seconds.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("TotalDeaths");
			writer.WriteString(_totalDeathCount.ToString());
			writer.WriteEndElement();
			// Closes Statistics.
			writer.WriteEndElement();

			// WriteXml emits the root itself, which is why SaveGame wraps it only in a document
			// start and end.
			writer.WriteEndElement();	//Close GameState
		}
		#endregion

		private WorldDef _myWorld;
		public WorldDef MyWorld
		{
			get { return _myWorld; }
			set
			{
				_myWorld = value;
				if (_myWorld != null)
				{
					int roomCounter = 0;
					// Sums the room counts of the regions with indices 0 to 10. For example,
					// regions of 3 and 5 rooms plus nine empty ones give 8.
					for (int i = 0; i < 11; i++)
					{
						RegionDef region = _myWorld.GetRegion( (RegionTypes)i );
						roomCounter += region.Length;
					}
					TotalRoomsInWorld = roomCounter;
				}
			}
		}

		/// <summary>
		/// Needs MyWorld to be assigned first.
		/// </summary>
		public WorldTypes WorldType { get { return MyWorld.WorldType; } }

        public bool InfiniteHatMode;

		private TimeSpan _totalTime;
		private int _totalDeathCount;
		public TimeSpan TotalTime { get { return _totalTime; } }
		public int TotalDeathCount { get { return _totalDeathCount; } }
		public int TotalRoomsInWorld { get; private set; }

		/// <summary>
		/// The upper bounds that AddTime and AddPlayerDeath clamp to.
		/// </summary>
		private readonly TimeSpan MaxTime = new TimeSpan(99, 59, 59);
		private readonly int MaxTotalDeathCount = 99999;
		private readonly int[] RegionProgress = new int[11];
        private DoorStates[] DoorsSealed = new DoorStates[11];

		public void AddTime(TimeSpan time)
		{
			_totalTime += time;
			// Clamps the total. For example, 99:59:50 plus 20 seconds stays at 99:59:59.
			if (_totalTime > MaxTime) { _totalTime = MaxTime; }
		}

		public void MarkAllRegionsComplete()
		{
			for (int i = 0; i < RegionProgress.Length; i++)
			{
				SetRegionComplete((RegionTypes)i);
			}
		}

		public void Reset()
		{
			_totalDeathCount = 0;
			// Clears only the statistics; region progress and door states are kept.
			_totalTime = new TimeSpan(0);
		}

		/// <summary>
		/// Has there been any part of this saved game with time played?
		/// </summary>
		public bool HasStats { get { return _totalTime > TimeSpan.Zero; } }

		public void AddPlayerDeath()
		{
			_totalDeathCount++;
			if (_totalDeathCount > MaxTotalDeathCount)
			{
				_totalDeathCount = MaxTotalDeathCount;
			}
		}

        public string TotalTimeString
        {
            get
            {
                // Hours are unpadded; minutes and seconds take two digits. For example, 26 h 5 m 9
                // s gives "26:05:09".
                string text = ((int)_totalTime.TotalHours).ToString("0");

                text += ":" + _totalTime.Minutes.ToString("00");
                text += ":" + _totalTime.Seconds.ToString("00");

                return text;
            }
        }

        public DoorStates GetDoorState(RegionTypes regionType)
        {
            //A closed first door counts as open.
            if (regionType == RegionTypes.Intro && DoorsSealed[0] == DoorStates.Closed)
            {
                return DoorStates.Open;
            }

            // Unset entries default to Closed, the first DoorStates value, until OpenDoor or
            // SealDoor changes them.
            return DoorsSealed[(int)regionType];
        }

        public void OpenDoor(RegionTypes regionType)
        {
            DoorsSealed[(int)regionType] = DoorStates.Open;
        }

        public void SealDoor(RegionTypes regionType)
        {
            DoorsSealed[(int)regionType] = DoorStates.Sealed;
        }

		public void SetRegionProgress(RegionTypes regionType, int roomNumber)
		{
			// Progress only grows. For example, with 4 stored, setting 2 keeps 4.
			if (roomNumber > RegionProgress[(int)regionType])
			{
				RegionProgress[(int)regionType] = roomNumber;
			}
		}

		public int GetRegionProgress(RegionTypes regionType)
		{
			return RegionProgress[(int)regionType];
		}

		public void SetRegionComplete(RegionTypes regionType)
		{
			// Overwrites the entry with the region's full length, whatever it held before.
			RegionProgress[(int)regionType] = MyWorld.GetRegion(regionType).Length;
			DebugHud.Log("Setting region complete: " + regionType);
		}
		
		public bool IsRegionComplete(RegionTypes regionType)
		{
			// Complete means exact equality. An empty region with progress 0 therefore counts as
			// complete, which is why RegionsCompleted also checks Length > 0.
			return RegionProgress[(int)regionType] == MyWorld.GetRegion(regionType).Length;
		}

		public int RegionsCompleted
		{
			get
			{
				int regionCounter = 0;
				for (int i = 0; i < RegionProgress.Length; i++)
				{
                    //First and Final regions don't count for progress
                    if (i == (int)RegionTypes.Intro || i == (int)RegionTypes.FinalStage) { continue; }

                    // Counts only non-empty regions other than Intro and FinalStage. It reads
                    // _myWorld directly.
                    if (_myWorld.GetRegion((RegionTypes)i).Length > 0 &&
                        IsRegionComplete((RegionTypes)i))
					{
						regionCounter++;
					}
				}
				return regionCounter;
			}
		}

		public int RoomsCompleted
		{
			get
			{
				int roomCounter = 0;
				for (int i = 0; i < RegionProgress.Length; i++)
				{
					// Sums the cleared counts of all 11 regions.
					roomCounter += RegionProgress[i];
				}
				return roomCounter;
			}
		}

		/// <summary>
		/// Turns true once every room is cleared. MarkAllRegionsComplete causes this, provided
		/// TotalRoomsInWorld was computed for the same world.
		/// </summary>
		public bool IsInReplayMode { get { return RoomsCompleted == TotalRoomsInWorld; } }

		/// <summary>
		/// Rather basic checking. Make sure the name is right and the 
		/// WorldType is equal.
		/// </summary>
		/// <param name="filename">The full path of the file.</param>
		/// <param name="worldType">The world type we're loading.</param>
		public static bool IsValidSaveForWorld(String filename, String worldName, WorldTypes worldType)
		{
			String name = Path.GetFileName(filename);
			try
			{
				// Treats the last 9 characters as the tail; a name shorter than that throws and
				// lands in the catch. Splitting a tail like ".s.2." plus a four-character suffix
				// on '.' gives an empty entry 0, then the type letter, the slot, and the suffix.
				string trimmedName = name.Substring(0, name.Length -9);

				string suffix = name.Substring(name.Length - 9, 9);
				string[] suffixParts = suffix.Split('.');
				//Check the world names are equal
				if (trimmedName != worldName)				{ return false; }
				//Check for story / custom.
				if ((suffixParts[1] == "s" && worldType != WorldTypes.System) ||
					(suffixParts[1] == "c" && worldType != WorldTypes.Custom))
				{
					return false;
				}
				//Check for a valid ID (1-4)
				int value = Int32.Parse(suffixParts[2]);
				// Slots must be 1 to 4; a non-numeric slot throws and yields false.
				if (value <= 0 || value > 4) { return false; }

				//Check the suffix
				if (suffixParts[3] != Constants.SaveFileSuffix) { return false; }
			}
			catch (Exception)
			{
				//Something didn't work.
				return false;
			}

			return true;
		}

		public static string CreateSaveFileNameForWorld(string worldFilename, WorldTypes worldType, int saveID)
		{
			FileInfo fi = new FileInfo(worldFilename);
			string fileNameWithoutPathOrExtension = Path.GetFileNameWithoutExtension(fi.Name);

			// For example, world file Castle.xml, System, slot 2 gives SaveFilePath +
			// "Castle.s.2." + the suffix.
			return SaveFilePath + fileNameWithoutPathOrExtension + (worldType == WorldTypes.System ? ".s." : ".c.") + saveID + "." + Constants.SaveFileSuffix;
		}

		public static int GetSaveFileID(string filename)
		{
			// Takes the single character six places from the end. This is the slot digit when the
			// name ends in slot, dot and a four-character suffix, so only one-digit slots parse.
			string trunc = filename.Substring(filename.Length - 6, 1);
			return Int32.Parse(trunc);
		}

		public String Filename { get; private set; }

		public static GameState Load(String filename)
		{
            GameState loadedGame ;
            try
            {
                using (Stream fileStream = File.OpenRead(filename))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(GameState));
                    object data = ser.Deserialize(fileStream);
                    // Any failure, including a missing file, bad XML or a null cast result,
                    // returns null. MyWorld is not set here, so TotalRoomsInWorld comes from the
                    // file.
                    loadedGame = data as GameState;
                    loadedGame.Filename = filename;
                    loadedGame.SaveSlotID = GetSaveFileID(Path.GetFileName(filename));
                }
            }
            catch (Exception)
            {
                return null;
            }
			return loadedGame;
		}

		public static GameState CreateNew(string worldName, WorldTypes worldType)
		{
			// Tries slots 1 to 4 and takes the first whose file does not exist. If all four exist,
			// it returns null.
			for (int i = 1; i <= 4; i++)
			{
				String filename = CreateSaveFileNameForWorld(worldName,	worldType, i);
				bool test = File.Exists(filename);

				if (!test)
				{
					GameState state = new GameState();
					state.SaveSlotID = i;
					state.Filename = filename;
					return state;
				}
			}

			return null;
		}

		public bool SaveGame()
		{
            DebugHud.Log("Attempting Autosave...");
			// A state without a filename returns false without touching the disk.
			if (String.IsNullOrEmpty(Filename)) { return false; }

			bool success = false;
			try
			{
				// FileMode.Create truncates an existing save.
				using (FileStream fs = new FileStream(Filename, FileMode.Create))
				{
					using (XmlWriter w = XmlWriter.Create(fs))
					{
						// WriteXml writes only elements, so the document start and end are added
						// around it here.
						w.WriteStartDocument();
						this.WriteXml(w);
						w.WriteEndDocument();
					}
				}
				OnSaveSuccessful(Filename);
				success = true;
			}
			catch (Exception e)
			{
				// Any exception from opening or writing ends up here and makes SaveGame return
				// false.
				OnSaveFailed(e);
				success = false;
			}
			return success;
		}

		public void OnSaveFailed(Exception e)
		{
			
		}

		public void OnSaveSuccessful(string filename)
		{
            DebugHud.Log("Save succeeded.");
		}
		
		/// <summary>
		/// True when progress is one less than the final region's length. For example, length 5 and
		/// progress 4.
		/// </summary>
		public bool HasReachedFinalRoom { get { return GetRegionProgress(RegionTypes.FinalStage) == MyWorld.GetRegion(RegionTypes.FinalStage).Length - 1; } }
	}
}
