/*
 * Builds and walks the game's menu tree. One of the Start methods has to be called first, because
 * every other member reads the current menu. A selection or Back turns a target menu id into a
 * freshly built GameMenu through CreateMenu, and the caller gets back that menu's entry strings.
 * Selected entries record their values in the shared Parameters dictionary, which resets when the
 * main or death menu starts. The in-game and death menus also store what their confirmation menu
 * will offer, and the confirmation menu reads those fields when it is built.
 */
using System.Collections.Generic;

namespace Battlepaths.Menu
{
    public class GameMenuNavigation
    {
        /// <summary>
        /// Attached to every slot entry in the load and slot-selection menus, so the main-menu
        /// caller is notified when a slot is picked.
        /// </summary>
        private dMenuEntrySelectionCallback slotSelectionCallback_;
        private bool canSave_;
        /// <summary>
        /// Maps each parameter to the value of the last entry selected for it. Entries write into
        /// it through their GameMenu's parent.
        /// </summary>
        private Dictionary<MenuParameter, string> parameters_ = new Dictionary<MenuParameter, string>();
        /// <summary>
        /// The confirm fields are written by CreateInGameMenu and CreateDeadMenu and read by
        /// CreateConfirmationMenu. The confirmation menu therefore sends "No" back to whichever of
        /// those two menus was built most recently.
        /// </summary>
        private int confirmNoNextMenuId_;
        private string confirmNoMessage_;
        private MenuParameter confirmNoParameter_;
        private string confirmYesMessage_;
        private MenuParameter confirmYesParameter_;
        private GameMenu currentMenu_;

        public string CurrentTitle()
        {
            return currentMenu_.Title;
        } 
        
        public List<string> GetMenuEntries()
        {
            return currentMenu_.GetEntriesAsStringList();
        }
        
        public Dictionary<MenuParameter, string> Parameters
        {
            get
            {
                return parameters_;
            }
        }

        public void StartDeadMenu()
        {
            ResetMenuParameters();
            currentMenu_ = CreateDeadMenu();
        }

        /// <summary>
        /// Unlike the other Start methods, this one keeps the existing Parameters. The fromId of 0
        /// makes sure CreateMenu builds the menu instead of returning the current one.
        /// </summary>
        public void StartIngameMenu(bool canSave)
        {
            canSave_ = canSave;
            currentMenu_ = CreateMenu(MenuIds.INGAME_MENU, 0);
        }

        public void StartMainMenu(dMenuEntrySelectionCallback slotSelectionCallback)
        {
            ResetMenuParameters();
            currentMenu_ = CreateMainMenu();
            slotSelectionCallback_ = slotSelectionCallback;
        } 
        
        /// <summary>
        /// Lookups match the full current caption, suffix included, such as "Sound Effects On".
        /// Only the first match is used.
        /// </summary>
        public MenuParameter GetEntryParameter(string caption)
        {
            foreach (GameMenuEntry entry in currentMenu_.Entries)
            {
                if (entry.Caption == caption)
                {
                    return entry.Parameter;
                }
            }
            
            return MenuParameter.None;
        }

        public string GetEntryDescription(string caption)
        {
            foreach (GameMenuEntry entry in currentMenu_.Entries)
            {
                if (entry.Caption == caption)
                {
                    return entry.Description;
                }
            }
            
            // An unknown caption yields an empty description, while IsEntryDeactivated throws for
            // the same input.
            return "";
        }
        
        public bool IsEntryDeactivated(string caption)
        {
            foreach (GameMenuEntry entry in currentMenu_.Entries)
            {
                if (entry.Caption == caption)
                {
                    return entry.Deactivated;
                }
            }
            
            throw new System.Exception("Requested menu entry does not exist.");
        }
        
        /// <summary>
        /// Returns the entries of the menu the selection leads to. changed is true only when a
        /// different menu was entered. Re-selecting an entry whose next id is the current menu, as
        /// the settings entries do, returns the same menu instance with refreshed captions.
        /// </summary>
        public List<string> SelectEntry(string caption, out bool changed)
        {
            List<string> entries = new List<string>();
            changed = false;
            
            int id = currentMenu_.SelectEntry(caption);
            
            // When GameMenu.SelectEntry reports -1, the current menu stays and its entries are
            // returned unchanged.
            if (id == -1)
            {
                return currentMenu_.GetEntriesAsStringList();
            }
            
            GameMenu newMenu = CreateMenu(id, currentMenu_.Id);

            // Action entries use next id 0, which has no case in CreateMenu. For them the result
            // is null, the current menu is kept, and the returned list is empty.
            if (newMenu != null)
            {
                if (id != currentMenu_.Id)
                {
                    changed = true;
                }
                
                currentMenu_ = newMenu;
            
                entries = currentMenu_.GetEntriesAsStringList();
            }
            
            return entries;
        }
        
        public List<string> SelectBack()
        {
            List<string> entries = new List<string>();
            
            // Leaving any non-settings menu discards the collected choices. Inside the settings
            // menus they persist, so changed settings survive going back.
            if (!currentMenu_.IsSettingsMenu)
            {                
                Parameters.Clear();
            }
            
            // The death menu's back id is its own id, so Back from it returns the same menu. A
            // back id of 0 gives an empty list and leaves the menu unchanged.
            GameMenu newMenu = CreateMenu(currentMenu_.BackId, currentMenu_.Id);

            if (newMenu != null)
            {
                currentMenu_ = newMenu;
                entries = currentMenu_.GetEntriesAsStringList();
            }
            
            return entries;
        }
        
        private GameMenu CreateMenu(int id, int fromId)
        {
            // Returning the live instance keeps the state an entry has just changed. Rebuilding
            // would reset toggles to GameState values.
            if (id == fromId)
            {
                return currentMenu_;
            }
            
            switch (id)
            {
                case MenuIds.AUDIO_MENU:
                    return CreateAudioMenu();
                case MenuIds.MAIN_MENU:
                    return CreateMainMenu();
                case MenuIds.NEW_CHARACTER_MENU:
                    return CreateNewCharacterMenu();
                case MenuIds.LOAD_CHARACTER_MENU:
                    return CreateLoadCharacterMenu();
                case MenuIds.SLOT_SELECTION_MENU:
                    return CreateSlotSelectionMenu();
                case MenuIds.REALM_SELECTION_MENU:
                    return CreateRealmSelectionMenu();
                case MenuIds.INGAME_MENU:
                    return CreateInGameMenu(canSave_);
                case MenuIds.CONFIRMATION_MENU:
                    // The originating menu id becomes the confirmation menu's back id.
                    return CreateConfirmationMenu(fromId);
                case MenuIds.DEAD_MENU:
                    return CreateDeadMenu();
                case MenuIds.SETTINGS_MENU:
                    return CreateSettingsMenu();
                case MenuIds.GAME_SETTINGS_MENU:
                    return CreateGameSettingsMenu();
            }
            
            return null;
        }
        
        private GameMenu CreateMainMenu()
        {
            int numAvailableSlots = 0;
            
            // In trial mode the save slots are never queried, and Load Character is always shown
            // deactivated.
            if (!GameState.TrialMode)
            {
                List<int> slots = SaveGame.GetAvailableSlots();            
                numAvailableSlots = slots.Count;
            }
            
            GameMenu menu = new GameMenu("Main Menu", MenuIds.MAIN_MENU, 0, false, this);

            menu.AddGameMenuEntry(new GameMenuEntry("Create New Character", MenuIds.NEW_CHARACTER_MENU, MenuParameter.CreateCharacter, ""));
            if (GameState.TrialMode)
            {
                // Deactivated entries point back at the main menu.
                menu.AddGameMenuEntry(new GameMenuEntry("Load Character", "Not in Trial Mode", MenuIds.MAIN_MENU, MenuParameter.LoadCharacter, "", true));
            }
            else
            {
                if (numAvailableSlots == 0)
                {
                    menu.AddGameMenuEntry(new GameMenuEntry("Load Character", "No Savegame Data", MenuIds.MAIN_MENU, MenuParameter.LoadCharacter, "", true));
                }
                
                else if (numAvailableSlots > 0 && !GameState.TrialMode )
                {
                    menu.AddGameMenuEntry(new GameMenuEntry("Load Character", MenuIds.LOAD_CHARACTER_MENU, MenuParameter.LoadCharacter, ""));
                }
            }
            
            // Next id 0 means these entries do not navigate; they only set their parameter.
            menu.AddGameMenuEntry(new GameMenuEntry("Show Credits", 0, MenuParameter.ShowCredits, ""));
            menu.AddGameMenuEntry(new GameMenuEntry("Quit Game", 0, MenuParameter.QuitGame, ""));
            
            return menu;
        }

        private GameMenu CreateNewCharacterMenu()
        {
            GameMenu menu = new GameMenu("Attribute Distribution", MenuIds.NEW_CHARACTER_MENU, MenuIds.MAIN_MENU, false, this);

            menu.AddGameMenuEntry(new GameMenuEntry("Power", "Initially focus on Strength and Endurance", MenuIds.SLOT_SELECTION_MENU, MenuParameter.Focus, "Power", null));
            menu.AddGameMenuEntry(new GameMenuEntry("Agility", "Initially focus on Speed and Dexterity", MenuIds.SLOT_SELECTION_MENU, MenuParameter.Focus, "Agility", null));
            menu.AddGameMenuEntry(new GameMenuEntry("Damage", "Initially focus on Strength and Dexterity", MenuIds.SLOT_SELECTION_MENU, MenuParameter.Focus, "Damage", null));
            menu.AddGameMenuEntry(new GameMenuEntry("Mind", "Initially focus on Willpower", MenuIds.SLOT_SELECTION_MENU, MenuParameter.Focus, "Mind", null));
            menu.AddGameMenuEntry(new GameMenuEntry("Balanced", "Equally distribute attribute points", MenuIds.SLOT_SELECTION_MENU, MenuParameter.Focus, "Balanced", null));
            
            return menu;
        }
        
        private GameMenu CreateLoadCharacterMenu()
        {
            List<int> slots = SaveGame.GetAvailableSlots();
            
            string description;
            
            GameMenu menu = new GameMenu("Load Character", MenuIds.LOAD_CHARACTER_MENU, MenuIds.MAIN_MENU, false, this);
            
            foreach (int slot in slots)
            {
                description = SaveGame.GetSaveGameInfo(slot);
                
                // A corrupted slot stays listed but deactivated. It still carries the callback.
                if (description.Contains("Corrupted"))
                {
                    GameMenuEntry e = new GameMenuEntry("Slot " + slot, description, MenuIds.REALM_SELECTION_MENU, MenuParameter.Slot, "" + slot, true);
                    e.CallbackFunction = slotSelectionCallback_;
                    menu.AddGameMenuEntry(e);
                }

                else
                {
                    GameMenuEntry e = new GameMenuEntry("Slot " + slot, description, MenuIds.REALM_SELECTION_MENU, MenuParameter.Slot, "" + slot, slotSelectionCallback_);
                    menu.AddGameMenuEntry(e);
                }

            }
            
            
            return menu;
        }
        
        private GameMenu CreateSlotSelectionMenu()
        {            
            List<int> slots = SaveGame.GetAvailableSlots();
            
            int usedSlotCount = slots.Count;
            
            GameMenu menu = new GameMenu("Select Savegame Slot", MenuIds.SLOT_SELECTION_MENU, MenuIds.MAIN_MENU, false, this);
            
            // There are always five slots, numbered 1 to 5. Each is offered either as an overwrite
            // with its save info or as a free slot.
            for (int slot = 1; slot <= 5; slot++)
            {
                // Occupied slot
                if (usedSlotCount > 0 && SaveGame.GetAvailableSlots().Contains(slot))
                {
                    string description = SaveGame.GetSaveGameInfo(slot);
                    GameMenuEntry e = new GameMenuEntry("Overwrite Slot " + slot, description, MenuIds.REALM_SELECTION_MENU, MenuParameter.Slot, "" + slot, slotSelectionCallback_);
                    menu.AddGameMenuEntry(e);
                }
                
                // Free slot
                else
                {
                    GameMenuEntry e = new GameMenuEntry("Free Slot " + slot, MenuIds.REALM_SELECTION_MENU, MenuParameter.Slot, "" + slot);
                    e.CallbackFunction = slotSelectionCallback_;
                    menu.AddGameMenuEntry(e);
                }
            }
            
            return menu;
        }

        private GameMenu CreateRealmSelectionMenu()
        {
            GameMenu menu = new GameMenu("Select Realm", MenuIds.REALM_SELECTION_MENU, MenuIds.MAIN_MENU, false, this);

            // If reading the player, its quests or the realm list throws, the method returns null.
            // SelectEntry then stays on the current menu and returns an empty list.
            try
            {
                int level = PlayerState.Player.Attributes.Level;
                List<Realm> realms = PlayfieldArchive.GetRealmList();
                
                foreach (Realm r in realms)
                {
                    // Selectable realm
                    bool questDone = PlayerState.Player.QuestManager.IsSeriesCompleted(r.RequiredQuestSeries);
                    // A realm is selectable only when the player meets its level and has completed
                    // its quest series. When both fail, the level message wins. For example, with
                    // a required level of 10, player level 8 and the quest unfinished, the entry
                    // reads "Must be Level 10 or higher".
                    if (r.RequiredLevel <= level && questDone != false)
                    {
                        menu.AddGameMenuEntry(new GameMenuEntry(r.Name, 0, MenuParameter.Realm, r.Name));
                    }
                    
                    // Not yet level-upped for this realm
                    else if (r.RequiredLevel > level)
                    {
                        string requirements = "Must be Level " + r.RequiredLevel + " or higher to enter this realm";
                        menu.AddGameMenuEntry(new GameMenuEntry(r.Name, requirements, 0, MenuParameter.Realm, r.Name, true));
                    }
                    
                    // Requires a certain quest
                    else if (!questDone)
                    {
                        string requirements = "You must complete a specific quest to enter this realm";
                        menu.AddGameMenuEntry(new GameMenuEntry(r.Name, requirements, 0, MenuParameter.Realm, r.Name, true));                    
                    }
                }
            }
            
            catch
            {
                return null;
            }
            
            return menu;
        }
        
        private GameMenu CreateInGameMenu(bool canSave)
        {
            GameMenu menu = new GameMenu("Options", MenuIds.INGAME_MENU, 0, true, this);
            
            menu.AddGameMenuEntry(new GameMenuEntry("Show Help", 0, MenuParameter.ShowHelp, ""));
            menu.AddGameMenuEntry(new GameMenuEntry("Settings", MenuIds.SETTINGS_MENU, MenuParameter.None, ""));
            
            if (canSave)
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Save and Quit", 0, MenuParameter.SaveAndQuit, ""));
            }
            
            else
            {
                // When saving is not allowed the entry is still shown, deactivated with the reason
                // as its description.
                menu.AddGameMenuEntry(new GameMenuEntry("Save and Quit", "Can't save when hostiles are around", 0, MenuParameter.SaveAndQuit, "", true));
            }
            
            menu.AddGameMenuEntry(new GameMenuEntry("Quit Without Saving", MenuIds.CONFIRMATION_MENU, MenuParameter.None, ""));

            // Prepares the confirmation reached through "Quit Without Saving". "No" returns to
            // this menu, and "Yes" sets QuitToMenu.
            confirmNoNextMenuId_ = MenuIds.INGAME_MENU;
            confirmNoMessage_ = "";
            confirmYesMessage_ = "All gained experience and gold will be lost";
            confirmNoParameter_ = MenuParameter.None;
            confirmYesParameter_ = MenuParameter.QuitToMenu;
            
            return menu;
        }
        
        private GameMenu CreateConfirmationMenu(int fromId)
        {
            GameMenu menu = new GameMenu("Are You Sure?", MenuIds.CONFIRMATION_MENU, fromId, true, this);
            
            // "No" navigates to the stored menu id. "Yes" uses next id 0, so it only sets the
            // stored parameter.
            menu.AddGameMenuEntry(new GameMenuEntry("No", confirmNoMessage_, confirmNoNextMenuId_, confirmNoParameter_, "", null));
            menu.AddGameMenuEntry(new GameMenuEntry("Yes", confirmYesMessage_, 0, confirmYesParameter_, "", false));
                
            return menu;
        }
        
        private GameMenu CreateDeadMenu()
        {
            // Back from here resolves to this same menu, so the player cannot leave it with Back.
            GameMenu menu = new GameMenu("You died", MenuIds.DEAD_MENU, MenuIds.DEAD_MENU, false, this);
            
            menu.AddGameMenuEntry(new GameMenuEntry("Respawn", 0, MenuParameter.Respawn, ""));
            menu.AddGameMenuEntry(new GameMenuEntry("Save and Quit", 0, MenuParameter.SaveAndQuit, ""));
            menu.AddGameMenuEntry(new GameMenuEntry("Quit Without Saving", MenuIds.CONFIRMATION_MENU, MenuParameter.None, ""));
        
            confirmNoNextMenuId_ = MenuIds.DEAD_MENU;
            confirmNoMessage_ = "";
            confirmYesMessage_ = "All gained experience and gold will be lost";
            confirmNoParameter_ = MenuParameter.None;
            confirmYesParameter_ = MenuParameter.QuitToMenu;
            
            return menu;
        }
        
        private GameMenu CreateSettingsMenu()
        {
            GameMenu menu = new GameMenu("Settings", MenuIds.SETTINGS_MENU, MenuIds.INGAME_MENU, true, this);
        
            menu.AddGameMenuEntry(new GameMenuEntry("Audio Settings", MenuIds.AUDIO_MENU));
            menu.AddGameMenuEntry(new GameMenuEntry("Game Settings", MenuIds.GAME_SETTINGS_MENU));
            
            return menu;
        }
        
        private GameMenu CreateAudioMenu()
        {
            string musicVolume = "" + GameState.MusicVolume;
            GameMenu menu = new GameMenu("Settings", MenuIds.AUDIO_MENU, MenuIds.SETTINGS_MENU, true, this);
        
            // The constructor's MakeCaption runs before IsPercentage is set. That is why the flag
            // and value are set afterwards and the caption is rebuilt, for example "Music Volume
            // 70%".
            GameMenuEntry musicEntry = new GameMenuEntry("Music Volume", "", MenuIds.AUDIO_MENU, MenuParameter.MusicSetting, musicVolume, false);
            musicEntry.IsPercentage = true;
            musicEntry.PercentageValue = GameState.MusicVolume;
            musicEntry.MakeCaption();

            menu.AddGameMenuEntry(musicEntry);

            
            if (Battlepaths.Sound.SfxMaster.Active)
            {
                // Toggle entries start from the current engine or GameState flag, so the suffix
                // shows the active setting.
                menu.AddGameMenuEntry(new GameMenuEntry("Sound Effects", "", MenuIds.AUDIO_MENU, MenuParameter.SfxSetting, "On", false, true, true));
            }
            
            else
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Sound Effects", "", MenuIds.AUDIO_MENU, MenuParameter.SfxSetting, "Off", false, true, false));
            }
            
            return menu;
        }
        
        private GameMenu CreateGameSettingsMenu()
        {
            GameMenu menu = new GameMenu("Game Settings", MenuIds.GAME_SETTINGS_MENU, MenuIds.SETTINGS_MENU, true, this);
        
            // The order of these values must match the integer values of BattleInfoBehaviour. The
            // same cast picks the text and sets CurrentValueIndex. For example, 1 shows "Auto",
            // and two selections move it to "Off" and then "On".
            string[] values = new string[] { "On", "Auto", "Off" };
            string current = values[(int)GameState.BattleInfoBehaviour];
            
            GameMenuEntry infoEntry = new GameMenuEntry("Battle Info", "How the battle info panel should behave", MenuIds.GAME_SETTINGS_MENU, MenuParameter.BattleInfo, current, false, false, false);
            infoEntry.IsValueSet = true;
            infoEntry.Values = values;
            infoEntry.CurrentValueIndex = (int)GameState.BattleInfoBehaviour;            
            // The caption is set by hand because the constructor ran with IsValueSet false. It
            // gives the same text MakeCaption would.
            infoEntry.Caption = "Battle Info " + current;
            menu.AddGameMenuEntry(infoEntry);
            
            if (GameState.LargeMessageFont)
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Big Message Font", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.LargeMessageFont, "On", false, true, true));            
            }
            
            else
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Big Message Font", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.LargeMessageFont, "Off", false, true, false));            
            }
            
            if (GameState.ShowMisses)
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Show Misses", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.ShowMisses, "On", false, true, true));      
            }
            
            else
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Show Misses", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.ShowMisses, "Off", false, true, false));      
            }

            if (GameState.ShowRequirements)
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Show Met Reqs.", "Whether item requirements should always be shown", MenuIds.GAME_SETTINGS_MENU, MenuParameter.ShowRequirements, "On", false, true, true));      
            }
            
            else
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Show Met Reqs.", "Whether item requirements should always be shown", MenuIds.GAME_SETTINGS_MENU, MenuParameter.ShowRequirements, "Off", false, true, false));      
            }

            if (GameState.FullScreen)
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Fullscreen", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.Fullscreen, "On", false, true, true));      
            }

            else
            {
                menu.AddGameMenuEntry(new GameMenuEntry("Fullscreen", "", MenuIds.GAME_SETTINGS_MENU, MenuParameter.Fullscreen, "Off", false, true, false));      
            }

            return menu;
        }
        
        private void ResetMenuParameters()
        {
            // This replaces the dictionary rather than clearing it, so a reference obtained
            // earlier from Parameters keeps the old contents.
            parameters_ = new Dictionary<MenuParameter, string>();
        }
    }
}
