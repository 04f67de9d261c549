/*
 * Names help pages, numbered zero to four in order; Loading is the default.
 */
namespace Battlepaths.Screens.Drawers
{
    public enum HelpPage
    {
        Loading,
        KeyMapping,
        General,
        Effects,
        BattleInfo,
    }
}
