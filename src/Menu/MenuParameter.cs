/*
 * Names the values a menu entry can carry, numbered from zero in declaration order; None comes
 * last at twenty, so a default value is BattleInfo, not None.
 */
namespace Battlepaths.Menu
{
    public enum MenuParameter
    {
        BattleInfo,
        Character,
        CreateCharacter,
        LargeMessageFont,
        LoadCharacter,
        Focus,
        Fullscreen,
        MusicSetting,
        PurchaseFullGame,
        QuitGame,
        QuitToMenu,
        Realm,
        Respawn,
        SaveAndQuit,
        SfxSetting,
        ShowCredits,
        ShowHelp,
        ShowMisses,
        ShowRequirements,
        Slot,
        None
    }
}
