#region Using Statements
using System;
using System.Linq;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework.Input;

using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Input;
#endregion

namespace TelraNix.Bastille
{
	/// <summary>
	/// User settings, read from and written to one XML file. The constructor fills the defaults,
	/// and Load overwrites whatever the file holds.
	/// </summary>
	public class Settings
	{
        /// <summary>
        /// Computed once, on first use of the class, from GameState.SaveFilePath at that moment.
        /// </summary>
        public static readonly string Filename = GameState.SaveFilePath + Constants.SettingsFileName;
        /// <summary>
        /// Contains compares case-sensitively, so a detected code must match one of these exactly,
        /// or English is used.
        /// </summary>
        private static string[] SupportedLanguages = { "en-us", "fr" };

		#region Initialize
		public Settings()
		{
			RestoreToDefault();
		}

		/// <summary>
		/// Returns true only on the first unlock, which is saved at once. Later calls neither save
		/// nor change anything.
		/// </summary>
		public bool TryUnlockBeatenMainCampaign()
		{
			if (HasBeatenMainCampaign) { return false; }
			else
			{
				HasBeatenMainCampaign = true;
				Save();
				return true;
			}
		}
		#endregion

        #region Saving Data
        public String Language { get; set; }
        public bool HasBeatenMainCampaign { get; private set; }
        public string DefaultExportWorldPath { get; set; }
        public string DefaultEditorFilename { get; private set; }
        public string LastSaveFileUsed { get; set; }

        public void SaveDefaultEditorFilename(string filename)
        {
            DefaultEditorFilename = filename;
            Save();
        }

        public ResolutionModes ResolutionMode { get; set; }
        public int MusicVolume { get; set; }
        public int SfxVolume { get; set; }
        public CpuOverloadModes CpuOverloadMode { get; set; }

		/// <summary>
		/// Fill the default settings.
		/// </summary>
		public void RestoreToDefault()
		{
			ResolutionMode = ResolutionModes.FullscreenExpanded;
			MusicVolume = 7;
			SfxVolume = 10;
			CpuOverloadMode = CpuOverloadModes.SkipFrames;

			// Defaults also reset player one's key bindings. The constructor calls this, so
			// PlayerOneController must exist before any Settings is made.
			BastilleGame.PlayerOneController.RestoreKeyBindingsToDefault();

			DefaultExportWorldPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            string detectedLanguage = BastilleGame.DetectNativeLanguageCode();
            if (SupportedLanguages.Contains(detectedLanguage))
            {
                Language = detectedLanguage;
            }
            else
            {
                Language = "en-us";
            }
		}

		public void Save()
		{
			// File.Create replaces the whole file. Exceptions from writing are not caught here.
			using (FileStream tx = File.Create(Filename))
			{
				using (XmlWriter xw = XmlWriter.Create(tx))
				{
					xw.WriteStartElement("Settings");

					xw.WriteStartElement("Display");
					// The enums are stored as numbers, so reordering ResolutionModes or
					// CpuOverloadModes changes what saved files mean.
					xw.WriteAttributeString("Mode", ((int)ResolutionMode).ToString() );
					xw.WriteEndElement();

					xw.WriteStartElement("Audio");
					xw.WriteAttributeString("MusicVolume", MusicVolume.ToString() );
					xw.WriteAttributeString("SfxVolume", SfxVolume.ToString() );
					xw.WriteEndElement();

					xw.WriteStartElement("General");
					xw.WriteAttributeString("CpuOverloadMode", ((int)CpuOverloadMode).ToString() );
					xw.WriteEndElement();

					xw.WriteStartElement("Controls");
					EntityController controller = BastilleGame.PlayerOneController;
					xw.WriteStartElement("Keys");
					// Load reads these eight keys by position, not by name, so their order here
					// must match Load's order. The "TeleportToMouse" element holds the UseHat key.
					xw.WriteElementString("Jump", controller.GetKeyMappedToAction(PlayerActions.Jump).ToString());
					xw.WriteElementString("Dash", controller.GetKeyMappedToAction(PlayerActions.Dash).ToString());
					xw.WriteElementString("SummonMouse", controller.GetKeyMappedToAction(PlayerActions.SummonMouse).ToString());
					xw.WriteElementString("TeleportToMouse", controller.GetKeyMappedToAction(PlayerActions.UseHat).ToString());
					xw.WriteElementString("MoveUp", controller.GetKeyMappedToAction(PlayerActions.MoveUp).ToString());
					xw.WriteElementString("MoveDown", controller.GetKeyMappedToAction(PlayerActions.MoveDown).ToString());
					xw.WriteElementString("MoveLeft", controller.GetKeyMappedToAction(PlayerActions.MoveLeft).ToString());
					xw.WriteElementString("MoveRight", controller.GetKeyMappedToAction(PlayerActions.MoveRight).ToString());
					xw.WriteEndElement();
					xw.WriteEndElement();

					xw.WriteStartElement("Editor");
					xw.WriteElementString("DefaultFilename", this.DefaultEditorFilename);
					xw.WriteEndElement();

					xw.WriteStartElement("Unlocks");
					// Load treats only "1" as beaten.
					xw.WriteElementString("BeatenMainCampaign", HasBeatenMainCampaign ? "1" : "0");
					xw.WriteEndElement();

					xw.WriteStartElement("Localization");
					xw.WriteElementString("Language", Language);
					xw.WriteEndElement();

					xw.WriteEndElement();
					xw.Flush();
				}
			}
		}

		public void Load()
		{
		    // Without a file, the current values, normally the defaults, are kept.
		    if (File.Exists(Filename))
		    {
		        using (FileStream fs = File.OpenRead(Filename))
		        {
		            using (XmlReader red = XmlReader.Create(fs))
		            {
		                // Any error in the file ends reading silently. Values read before the
		                // error stay, and the rest keep their previous values.
		                try
		                {
							//Move the reader to the first "Settings" tag.
							red.ReadToFollowing("Settings");
							// This steps past the opening Settings tag so the loop sees its
							// children.
							red.ReadStartElement("Settings");
							
                            //Skip any "container" nodes from shifting the root
                            //out of the way.
                            red.MoveToContent();

							// The loop ends on the closing Settings tag, since the opening one was
							// already consumed.
							while (red.LocalName != "Settings")
                            {
                                //Only care about elements not text ones
                                if (red.NodeType == XmlNodeType.Element)
                                {
                                    //Read in the contents of each of our custom
                                    //Elements.
                                    switch (red.LocalName)
                                    {
                                        case "Display":
                                            ResolutionMode = (ResolutionModes)Int32.Parse(red["Mode"]);
                                            break;
                                        case "Audio":
                                            MusicVolume = Int32.Parse(red["MusicVolume"]);
                                            SfxVolume = Int32.Parse(red["SfxVolume"]);
                                            break;
                                        case "General":
                                            CpuOverloadMode = (CpuOverloadModes)Int32.Parse(red["CpuOverloadMode"]);
                                            break;
                                        case "Controls":
                                            //Skip the content of <Controls>
                                            red.ReadToFollowing("Keys");
                                            red.Read(); //regular read to move past <Keys>

                                            //Now we can touch up the keys.
                                            Keys key;
                                            EntityController controller = BastilleGame.PlayerOneController;

                                            // Each ReadElementString takes the next key element
                                            // regardless of its name, in Save's order. An unknown
                                            // key name makes Enum.Parse throw, which ends the
                                            // whole load.
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.Jump, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.Dash, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.SummonMouse, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.UseHat, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.MoveUp, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.MoveDown, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.MoveLeft, key);
                                            key = (Keys)Enum.Parse(typeof(Keys), red.ReadElementString());
                                            controller.SetMappedKey(PlayerActions.MoveRight, key);
                                            red.Read(); //Final To read </Controls>
                                            break;
                                        case "Editor":
                                            red.Read(); //regular read to move past <Editor>
                                            this.DefaultEditorFilename = red.ReadElementString();
                                            break;
										case "Unlocks":
											red.ReadToFollowing("BeatenMainCampaign");
											string data = red.ReadElementString();
											// Any value other than "1", including an empty one,
											// leaves the campaign unbeaten.
											this.HasBeatenMainCampaign = data == "1";
											break;
										case "Localization":
											red.ReadToFollowing("Language");
											string language = red.ReadElementString();
											this.Language = language;
											break;
                                    }
                                }
                                // Moves one node on and skips whitespace, so the switch only sees
                                // the next element or the closing Settings tag.
                                red.Read();
                                red.MoveToContent();
							}
						}
						catch (Exception)
						{
						}
		            }
		        }
		    }

			// The song player starts whether the file was missing, read, or failed part way.
			CustomSongPlayer.Instance.Start();
		}
		#endregion
	}
}
