namespace Battlepaths.Menu
{
    /// <summary>
    /// Ids of the menus GameMenuNavigation builds. Zero is left out: it means "no next menu".
    /// </summary>
    public static class MenuIds
    {
        public const int MAIN_MENU = 1;
        public const int NEW_CHARACTER_MENU = 2;
        public const int LOAD_CHARACTER_MENU = 3;
        public const int SLOT_SELECTION_MENU = 4;
        public const int REALM_SELECTION_MENU = 5;
        public const int INGAME_MENU = 6;
        public const int CONFIRMATION_MENU = 7;
        public const int DEAD_MENU = 8;
        public const int SETTINGS_MENU = 9;
        public const int AUDIO_MENU = 10;
        public const int GAME_SETTINGS_MENU = 11;
    }
}
