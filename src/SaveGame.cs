/*
 * Reads and writes a character's save slot, the player and shared stashes, and the settings file,
 * all in the BPSaves folder of a storage device. encryptPlayerData_ chooses between encrypted text
 * and plain XML for slots and stashes; settings are always plain XML. A slot file is a Savegame
 * element with date and version around Player.ToXML. CreatePlayerFromXML walks it forward in a
 * fixed element order, and the inventory is then read from the same reader, so writer and reader
 * must keep that order. Errors are mostly caught: loads and saves set StorageDeviceHandling's
 * LoadingErrorAlert or SavingErrorAlert, or return a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Text;

using BpEngine.Utilities;
using Microsoft.Xna.Framework;
using EasyStorage;

using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Screens.Drawers;
using Battlepaths.Sound;
using Battlepaths.Objects;
using Battlepaths.Screens;
using Battlepaths.Util;

namespace Battlepaths
{
    public static class SaveGame
    {
        /// <summary>
        /// Holds the version attribute of the last Savegame element that CreatePlayerFromXML read,
        /// or "1.0" when that element had none. It stays null until a character has been loaded.
        /// </summary>
        private static string savegameVersion_;
        
        public static string SaveGameVersion
        {
            get
            {
                return savegameVersion_;
            }
        }

        // enable/disable player data encryption
        private static bool encryptPlayerData_ = true;

        #region get savegames

        /// <summary>
        /// Collects every name in BPSaves that contains "slot" in any letter case, which leaves out
        /// settings.xml, stash and sharedstash. If the device call throws, LoadingErrorAlert is set
        /// and an empty list is returned.
        /// </summary>
        public static List<string> GetSaveGameList()
        {
            List<string> savegames = new List<string>();

            try
            {
                string[] saveFiles = StorageDeviceHandling.PlayerSaveDevice.GetFiles("BPSaves");

                foreach (string f in saveFiles)
                {
                    if (f.ToLower().Contains("slot"))
                    {
                        savegames.Add(f);
                    }
                }

            }
            catch
            {
                StorageDeviceHandling.LoadingErrorAlert = true;
            }

            return savegames;
        }

        /// <summary>
        /// Turns each save name into its slot number by reading the single character after "Slot",
        /// so "Slot3" gives 3. Only names of that form with a one-digit index work. Convert.ToInt32
        /// throws on any other fifth character, and nothing here catches that.
        /// </summary>
        public static List<int> GetAvailableSlots()
        {
            List<int> availableSlots = new List<int>();
            List<string> fileNames = GetSaveGameList();
            int result;

            foreach (string s in fileNames)
            {
                result = Convert.ToInt32(s.Substring(4, 1));
                availableSlots.Add(result);
            }

            return availableSlots;
        }

        /// <summary>
        /// Picks the reader that matches the format SaveCharacter writes. The int overload passes
        /// the file name to the private string overloads, so slot 2 reads "Slot2".
        /// </summary>
        public static string GetSaveGameInfo(int slotIndex)
        {
            if (encryptPlayerData_)
            {
                return GetEncryptedSaveGameInfo("Slot" + slotIndex.ToString());
            }
            else
            {
                return GetSaveGameInfo("Slot" + slotIndex.ToString());
            }
        }

        #endregion

        #region load

        /// <summary>
        /// Loads the settings first, then the player from the slot file, then lets
        /// Patching.PatchPlayer adjust the loaded player for that slot. Any exception in these
        /// steps sets LoadingErrorAlert and returns null.
        /// </summary>
        public static Player LoadCharacter(int slotIndex)
        {
            // Only the digits; LoadPlayerData and LoadEncryptedPlayerData prepend "Slot"
            // themselves.
            string filename = slotIndex.ToString();
            
            try
            {
                LoadSettings();  // load settings
                
                Player player;

                if (encryptPlayerData_)
                {
                    player = LoadEncryptedPlayerData(filename);                 // load all encrypted data
                }
                else
                {
                    player = LoadPlayerData(filename);                          // load unencrypted data (for debug pruposes)
                }

                Patching.PatchPlayer(player, slotIndex);

                return player;
            }
            catch
            {
                StorageDeviceHandling.LoadingErrorAlert = true;
            }
            
            return null;
        }

        /// <summary>
        /// Reads the attributes that SaveSettings writes and applies them to GameState,
        /// MusicMaster, SfxMaster and BattleInfo. Any exception, a missing file included, is
        /// swallowed, and settings not yet applied keep their current values.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", "settings.xml", delegate(Stream stream)
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.ReadToFollowing("settings");

                        string version = "";
                        // A file without a Version attribute gives an empty SettingVersionString.
                        if (reader.GetAttribute("Version") != null)
                        {
                            version = reader.GetAttribute("Version");
                        }
                        GameState.SettingVersionString = version;

                        // int.Parse throws when Music is missing, which ends the load before any
                        // setting below is applied. Each flag is true only for the exact text
                        // "On", so a missing attribute reads as off.
                        int music = int.Parse(reader.GetAttribute("Music"));
                        bool sfx = (reader.GetAttribute("Sfx") == "On");
                        bool font = (reader.GetAttribute("LargeMessageFont") == "On");
                        bool showMisses = (reader.GetAttribute("ShowMisses") == "On");
                        bool showRequirements = (reader.GetAttribute("ShowRequirements") == "On");
                        bool fullscreen = (reader.GetAttribute("Fullscreen") == "On");
                        string battleInfo = reader.GetAttribute("BattleInfo");

                        // Music holds the volume; a volume above 0 switches music on, and 0 or
                        // less switches it off.
                        MusicMaster.Active = (music > 0);
                        GameState.MusicVolume = music;
                        SfxMaster.Active = sfx;
                        GameState.LargeMessageFont = font;
                        GameState.ShowMisses = showMisses;
                        GameState.ShowRequirements = showRequirements;
                        GameState.FullScreen = fullscreen;

                        // An unknown BattleInfo text leaves GameState.BattleInfoBehaviour as it
                        // was, but that value is still copied to BattleInfo.DrawBehaviour. A
                        // missing attribute changes neither.
                        if (battleInfo != null)
                        {
                            switch (battleInfo)
                            {
                                case "ShowAlways":
                                    GameState.BattleInfoBehaviour = BattleInfoBehaviour.ShowAlways;
                                    break;

                                case "AutoShow":
                                    GameState.BattleInfoBehaviour = BattleInfoBehaviour.AutoShow;
                                    break;

                                case "DontShow":
                                    GameState.BattleInfoBehaviour = BattleInfoBehaviour.DontShow;
                                    break;
                            }

                            BattleInfo.DrawBehaviour = GameState.BattleInfoBehaviour;
                        }

                        // close reader
                        reader.Close();
                    }
                });
            }
            catch
            {

            }
        }

        #region [private] unencrypted player data

        /// <summary>
        /// Builds a Player by reading forward through a slot document: Savegame, Character,
        /// Attributes, Skills, DealtDamage from version 1.45 on, ActivatedTeleporters, quests and
        /// EquippedItems. ReadToFollowing only moves forward, so the elements must appear in that
        /// order. The callers then go on reading the inventory from the same reader.
        /// </summary>
        private static Player CreatePlayerFromXML(XmlReader reader)
        {
            Player p = null;

            string name;
            int exp;
            int gold;
            int treasurekeys;
            bool canswim;
            Boolean resistances = false;
            string focus = "N/A";

            reader.ReadToFollowing("Savegame");
            // A save without a version attribute is treated as "1.0".
            savegameVersion_ = reader.GetAttribute("version");
            if (savegameVersion_ == null)
            {
                savegameVersion_ = "1.0";
            }

            reader.ReadToFollowing("Character");
            name = reader.GetAttribute("name");
            // These attributes are required: int.Parse and bool.Parse throw on a missing value,
            // which fails the whole load.
            exp = int.Parse(reader.GetAttribute("exp"));
            gold = int.Parse(reader.GetAttribute("gold"));
            treasurekeys = int.Parse(reader.GetAttribute("treasurekeys"));
            canswim = bool.Parse(reader.GetAttribute("canswim"));
            try
            {
                // resistances is optional; bool.Parse throws on a missing attribute, and the empty
                // catch keeps false.
                resistances = bool.Parse(reader.GetAttribute("resistances"));
            }
            catch
            { }
            try
            {
                focus = reader.GetAttribute("focus");
            }
            catch
            { }

            p = new Player(1, 1, Sizes.Standard, name, "GoodGuys", new Attributes(), canswim, resistances, focus);

            p.EXP = exp;
            p.ReceiveGold(gold, false, false);
            p.TreasureKeys = treasurekeys;

            reader.ReadToFollowing("Attributes");
            // ReadSubtree starts before the Attributes element itself, which InitFromXML steps
            // over before reading the values inside it. Stats are recalculated from the new base
            // values at once, and again after the equipment is put on.
            p.BaseAttributes.InitFromXML(reader.ReadSubtree());
            p.RecalculateStatsFromBase(false);

            reader.ReadToFollowing("Skills");
            // Read moves from the Skills element to its text, a comma-separated list of ids.
            // Pieces that are not integers, such as the empty piece after a trailing comma, are
            // skipped: "3,7," adds 3 and 7.
            reader.Read();
            string[] skills = reader.Value.Split(',');
            int result;
            foreach (string s in skills)
            {
                if (int.TryParse(s, out result))
                {
                    p.Skills.Add(result);
                }
            }

            // check savegame version number

            if (savegameVersion_.CompareTo("1.45") >= 0)
            {
                // damage statistics
                if (reader.ReadToFollowing("DealtDamage"))
                {
                    // get attributes
                    long swordDmg = long.Parse(reader.GetAttribute("sword"));
                    // All four attributes must be present, since long.Parse throws on a missing
                    // one. The block runs only when the version text compares at or after "1.45".
                    // Compared as strings, "1.5" qualifies because 5 follows 4, and the default
                    // "1.0" does not.
                    long axeDmg = long.Parse(reader.GetAttribute("axe"));
                    long bludgeonDmg = long.Parse(reader.GetAttribute("bludgeon"));
                    long piercingDmg = long.Parse(reader.GetAttribute("piercing"));

                    // set data
                    p.WeaponSpecializer.AddDamage(WeaponCategory.Sword, swordDmg);
                    p.WeaponSpecializer.AddDamage(WeaponCategory.Axe, axeDmg);
                    p.WeaponSpecializer.AddDamage(WeaponCategory.Bludgeon, bludgeonDmg);
                    p.WeaponSpecializer.AddDamage(WeaponCategory.Piercing, piercingDmg);
                }
            }

            reader.ReadToFollowing("ActivatedTeleporters");
            // Teleporter ids use the same comma-separated text form as the skills.
            reader.Read();
            string[] teleporters = reader.Value.Split(',');
            int teleporterid;
            foreach (string s in teleporters)
            {
                if (int.TryParse(s, out teleporterid))
                {
                    p.ActivatedTeleporters.Add(teleporterid);
                }
            }

            reader.ReadToFollowing("quests");
            // The quest manager gets only the quests subtree as its reader.
            p.QuestManager.ImportFromXML(reader.ReadSubtree());

            reader.ReadToFollowing("EquippedItems");
            p.EquipFromXML(reader.ReadSubtree());
            // Recalculating after equipping brings the items' Stats into the player's stats before
            // Heal runs.
            p.RecalculateStatsFromBase(false);
            p.Heal(false);

            // Every load sets SpecialCharge to 100.
            p.SpecialCharge = 100;

            return p;

        }

        /// <summary>
        /// Reads only the save date, the focus attribute and the text of the first Level element
        /// after Character. It joins them as "&lt;date&gt; - Focus on Power, Level 12". Missing
        /// values come out empty; any exception, a missing file included, gives "Corrupted Player
        /// Data".
        /// </summary>
        private static string GetSaveGameInfo(string filename)
        {
            try
            {
                string date = null;
                string level = null;
                string focus = null;

                StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", filename, delegate(Stream stream)
                {
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        reader.ReadToFollowing("Savegame");
                        date = reader.GetAttribute("date");

                        // get character info
                        reader.ReadToFollowing("Character");
                        focus = reader.GetAttribute("focus");
                        reader.ReadToFollowing("Level");
                        reader.Read();
                        level = reader.Value;
                    }
                });

                return date + " - Focus on " + focus + ", Level " + level;
            }
            catch
            {
                return "Corrupted Player Data";
            }
        }

        /// <summary>
        /// Reads the plain XML slot file. CreatePlayerFromXML consumes the character, and
        /// Inventory.ImportFromXML continues on the same reader for the items that follow.
        /// Exceptions are not caught here and reach LoadCharacter.
        /// </summary>
        private static Player LoadPlayerData(string slot)
        {
            string filename = "Slot" + slot;
            Player player = null;
            StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", filename, delegate(Stream stream)
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    player = CreatePlayerFromXML(reader);

                    player.Inventory.ImportFromXML(reader);
                    player.RecalculateStatsFromBase(false);
                }
            });

            return player;
        }

        #endregion

        #region [private] encrypted player data

        /// <summary>
        /// Same steps as LoadPlayerData, except the file is first read whole as text and decrypted
        /// with EncDec. The decrypted text is turned back into bytes so XmlReader can read it as a
        /// stream. Exceptions reach LoadCharacter.
        /// </summary>
        private static Player LoadEncryptedPlayerData(string slot)
        {
            // calc filename
            string filename = "Slot" + slot;

            Player player = null;

            // load encrypted file
            string fileContent = string.Empty;
            // Load hands the file stream to the delegate; fileContent is captured so the text is
            // still available after the device call returns.
            StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", filename, delegate(Stream stream)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    fileContent = reader.ReadToEnd();
                }
            });

            // decrypt
            fileContent = EncDec.Decrypt(fileContent, "SAVEGAME_KEY_PLACEHOLDER");

            // remove " μμ" sequence. This sequence is added to ensure that the xml document is not empty,
            // if the character has no items in the inventory
            fileContent = fileContent.Replace(" μμ", "");

            // create stream out of xml string with decripted data
            Stream decryptedXmlStream = new MemoryStream(Encoding.Default.GetBytes(fileContent));

            using (XmlReader reader = XmlReader.Create(decryptedXmlStream))
            {
                // create new player from xml stream
                player = CreatePlayerFromXML(reader);
                player.Inventory.ImportFromXML(reader);
                player.RecalculateStatsFromBase(false);
            }

            return player;
        }

        /// <summary>
        /// Encrypted counterpart of GetSaveGameInfo: it decrypts the slot file and reads the same
        /// date, focus and Level values. Any exception returns "Corrupted Player Data".
        /// </summary>
        private static string GetEncryptedSaveGameInfo(string filename)
        {
            string date = null;
            string level = null;
            string focus = null;

            try
            {
                // create xml reader out of encrypted file
                // load encrypted file
                string fileContent = string.Empty;
                StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", filename, delegate(Stream stream)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        fileContent = reader.ReadToEnd();
                    }
                });

                // decrypt
                fileContent = EncDec.Decrypt(fileContent, "SAVEGAME_KEY_PLACEHOLDER");

                // remove " μμ" sequence. This sequence is added to ensure that the xml document is not empty,
                // if the character has no items in the inventory
                fileContent = fileContent.Replace(" μμ", "");

                // create stream out of xml string with decripted data
                Stream decryptedXmlStream = new MemoryStream(Encoding.Default.GetBytes(fileContent));

                using (XmlReader reader = XmlReader.Create(decryptedXmlStream))
                {
                    // get character info
                    reader.ReadToFollowing("Savegame");
                    date = reader.GetAttribute("date");
                    reader.ReadToFollowing("Character");
                    focus = reader.GetAttribute("focus");
                    reader.ReadToFollowing("Level");
                    reader.Read();
                    level = reader.Value;
                }
            }
            catch (Exception)
            {
                return "Corrupted Player Data";
            }

            return date + " - Focus on " + focus + ", Level " + level;
        }

        #endregion

        #region stash

        /// <summary>
        /// Always returns an Inventory of Constants.StashSize. A stash that could not be read comes
        /// back holding whatever was imported before the error, often nothing.
        /// </summary>
        public static Inventory LoadStash(StashType type)
        {
            Inventory stash = null;

            // encrypted data
            if (encryptPlayerData_)
            {
                stash = LoadEncryptedStash(type);
            }
            // unencrypted data -- for debug purposes
            else
            {
                stash = LoadUnencryptedStash(type);
            }

            return stash;
        }

        /// <summary>
        /// Plain XML form: PlayerStash uses "stash" on the player device and SharedStash uses
        /// "sharedstash" on the shared device. Any other StashType, and any exception, leave the
        /// stash as created, so a missing file loads as an empty stash.
        /// </summary>
        private static Inventory LoadUnencryptedStash(StashType type)
        {
            string stashFileName = "stash";

            Inventory stash = new Inventory(Constants.StashSize);

            try
            {
                if (type == StashType.PlayerStash)
                {
                    StorageDeviceHandling.PlayerSaveDevice.Load("BPSaves", stashFileName, delegate(Stream stream)
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            stash.ImportFromXML(reader);
                        }
                    });
                }
                else if (type == StashType.SharedStash)
                {
                    StorageDeviceHandling.SharedSaveDevice.Load("BPSaves", "sharedstash", delegate(Stream stream)
                    {
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            stash.ImportFromXML(reader);
                        }
                    });
                }
            }
            catch
            { }

            return stash;
        }

        /// <summary>
        /// Picks the device and file name from the stash type, decrypts the whole file and imports
        /// the items. Other StashType values skip the block and return the empty stash, and errors
        /// are swallowed the same way.
        /// </summary>
        private static Inventory LoadEncryptedStash(StashType type)
        {
            Inventory stash = new Inventory(Constants.StashSize);

            try
            {
                if (type == StashType.PlayerStash || type == StashType.SharedStash)
                {
                    // load encrypted file
                    string fileContent = string.Empty;
                    // The cast gives both branches of the conditional the common type SaveDevice,
                    // which C# needs when the two device properties have different types.
                    SaveDevice device = type == StashType.PlayerStash ? StorageDeviceHandling.PlayerSaveDevice : (SaveDevice)StorageDeviceHandling.SharedSaveDevice;
                    device.Load("BPSaves", type == StashType.PlayerStash ? "stash" : "sharedstash", delegate(Stream stream)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            fileContent = reader.ReadToEnd();
                        }
                    });

                    // decrypt
                    fileContent = EncDec.Decrypt(fileContent, "SAVEGAME_KEY_PLACEHOLDER");

                    // create stream out of xml string with decripted data
                    Stream decryptedXmlStream = new MemoryStream(Encoding.Default.GetBytes(fileContent));

                    using (XmlReader reader = XmlReader.Create(decryptedXmlStream))
                    {
                        stash.ImportFromXML(reader);
                    }
                }
            }
            catch
            { }

            return stash;
        }

        #endregion

        #endregion

        #region save

        /// <summary>
        /// Writes the player stash, then the shared stash, then the character for the current slot,
        /// taken from GameState and PlayerState. Each save catches its own errors and sets
        /// SavingErrorAlert, so a failed stash write does not stop the character from being saved.
        /// </summary>
        public static void SaveCharacterAndStash()
        {
            try
            {
                SaveStash(GameState.StashContent, StashType.PlayerStash);
                SaveStash(GameState.SharedStashContent, StashType.SharedStash);

                SaveCharacter(PlayerState.Player, GameState.GameInfo.SaveGameSlot);
            }
            catch
            {
                StorageDeviceHandling.SavingErrorAlert = true;
            }

        }

        /// <summary>
        /// Writes to "Slot" plus the index, the name that GetSaveGameList and GetAvailableSlots
        /// recognise, in the format encryptPlayerData_ selects. A failure sets SavingErrorAlert
        /// instead of throwing.
        /// </summary>
        public static void SaveCharacter(Player p, int slotIndex)
        {
            string filename = "Slot" + slotIndex.ToString();
            try
            {
                if (encryptPlayerData_)
                {
                    SaveEncryptedPlayerData(filename, p);
                }
                else
                {
                    SavePlayer(filename, p);
                }
            }
            catch
            {
                StorageDeviceHandling.SavingErrorAlert = true;
            }
        }

        /// <summary>
        /// Collects the values first, then writes them as attributes of one settings element in the
        /// form LoadSettings reads back. The volume is written as a number and the flags as "On" or
        /// "Off". BattleInfo is written as the enum name, matching the names LoadSettings switches
        /// on.
        /// </summary>
        public static void SaveSettings()
        {
            try
            {
                string musicSetting = GameState.MusicVolume.ToString();

                string sfxSetting = "On";
                if (!SfxMaster.Active) { sfxSetting = "Off"; }

                string fontSetting = "On";
                if (!GameState.LargeMessageFont) { fontSetting = "Off"; }

                string showMissesSetting = "On";
                if (!GameState.ShowMisses) { showMissesSetting = "Off"; }

                string fullscreen = "On";
                if (!GameState.FullScreen) { fullscreen = "Off"; }

                string showRequirements = "On";
                if (!GameState.ShowRequirements) { showRequirements = "Off"; }

                string battleInfo = GameState.BattleInfoBehaviour.ToString();

                StorageDeviceHandling.PlayerSaveDevice.Save("BPSaves", "settings.xml", delegate(Stream stream)
                    {
                        using (XmlWriter writer = XmlWriter.Create(stream))
                        {
                            writer.WriteStartElement("settings");

                            writer.WriteAttributeString("Version", "1.5");
                            writer.WriteAttributeString("Music", musicSetting);
                            writer.WriteAttributeString("Sfx", sfxSetting);
                            writer.WriteAttributeString("LargeMessageFont", fontSetting);
                            writer.WriteAttributeString("ShowMisses", showMissesSetting);
                            writer.WriteAttributeString("Fullscreen", fullscreen);
                            writer.WriteAttributeString("ShowRequirements", showRequirements);
                            writer.WriteAttributeString("BattleInfo", battleInfo);

                            writer.WriteEndElement();

                            // close writer
                            writer.Close();
                        }
                    });
            }
            catch
            {
                // A failed write is not reported while GameState.GameReset is set.
                if (!GameState.GameReset)
                {
                    StorageDeviceHandling.SavingErrorAlert = true;
                }
            }
        }

        #region [private] unencrypted player data

        /// <summary>
        /// Writes the Savegame element by hand around Player.ToXML, with the date in yyyy-MM-dd
        /// HH:mm:ss form and version 1.5. On load, 1.5 compares at or after 1.45, so DealtDamage is
        /// read back. GetSaveGameInfo shows this date.
        /// </summary>
        private static void SavePlayer(string filename, Player p)
        {
            StorageDeviceHandling.PlayerSaveDevice.Save("BPSaves", filename, delegate(Stream stream)
                {
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        sw.WriteLine("<Savegame date=\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\" version=\"1.5\">");
                        sw.Write(p.ToXML());
                        sw.WriteLine("\n</Savegame>");
                        sw.Flush();
                    }
                });
        }

        #endregion

        #region [private] encrypted player data

        /// <summary>
        /// Builds the same document as SavePlayer in memory, encrypts it as one string and writes
        /// the result as text. LoadEncryptedPlayerData reads it back with ReadToEnd before
        /// decrypting.
        /// </summary>
        private static void SaveEncryptedPlayerData(string filename, Player p)
        {
            StringBuilder xmlData = new StringBuilder();

            // savegame
            xmlData.Append("<Savegame date=\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\" version=\"1.5\">\n");

            xmlData.Append(p.ToXML());

            // close xml serialization
            xmlData.Append("\n</Savegame>");

            // encrypt xml data
            string encData = BpEngine.Utilities.EncDec.Encrypt(xmlData.ToString(), "SAVEGAME_KEY_PLACEHOLDER");

            StorageDeviceHandling.PlayerSaveDevice.Save("BPSaves", filename, delegate(Stream stream)
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(encData);
                    sw.Flush();
                }
            });
        }

        #endregion

        #region private stash

        /// <summary>
        /// Mirror of LoadUnencryptedStash: it uses the same devices and file names and writes
        /// content.ToXML as it is.
        /// </summary>
        private static void SaveUnencryptedStash(Inventory content, StashType type)
        {
            string stashFileName = "stash";
            try
            {
                if (type == StashType.PlayerStash)
                {
                    StorageDeviceHandling.PlayerSaveDevice.Save("BPSaves", stashFileName, delegate(Stream stream)
                        {
                            using (StreamWriter sw = new StreamWriter(stream))
                            {
                                sw.Write(content.ToXML());
                                sw.Flush();
                            }
                        });
                }
                else if (type == StashType.SharedStash)
                {
                    StorageDeviceHandling.SharedSaveDevice.Save("BPSaves", "sharedstash", delegate(Stream stream)
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            sw.Write(content.ToXML());
                            sw.Flush();
                        }
                    });
                }
            }
            catch
            {
                // A stash never loaded this session (the shared one without its device) is no
                // failed write.
                if (content != null)
                    StorageDeviceHandling.SavingErrorAlert = true;
            }
        }

        /// <summary>
        /// Encrypts content.ToXML as one string and writes it to the file LoadEncryptedStash reads
        /// for the same stash type.
        /// </summary>
        private static void SaveEncryptedStash(Inventory content, StashType type)
        {
            try
            {
                if (type == StashType.PlayerStash || type == StashType.SharedStash)
                {
                    // encrypt xml data
                    string encData = BpEngine.Utilities.EncDec.Encrypt(content.ToXML(), "SAVEGAME_KEY_PLACEHOLDER");

                    // save in stash file
                    SaveDevice device = type == StashType.PlayerStash ? StorageDeviceHandling.PlayerSaveDevice : (SaveDevice)StorageDeviceHandling.SharedSaveDevice;
                    device.Save("BPSaves", type == StashType.PlayerStash ? "stash" : "sharedstash", delegate(Stream stream)
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            sw.Write(encData);
                            sw.Flush();
                        }
                    });
                }
            }
            catch
            {
                // A stash never loaded this session (the shared one without its device) is no
                // failed write.
                if (content != null)
                    StorageDeviceHandling.SavingErrorAlert = true;
            }
        }

        /// <summary>
        /// Dispatches on encryptPlayerData_ just as LoadStash does, so a stash is always written in
        /// the form it is later read in.
        /// </summary>
        public static void SaveStash(Inventory content, StashType type)
        {
            // encrypted save game
            if (encryptPlayerData_)
            {
                SaveEncryptedStash(content, type);
            }

            // unencrypted save game -- for debug purpose
            else
            {
                SaveUnencryptedStash(content, type);
            }            
        }

        #endregion

        #endregion

    }
}
