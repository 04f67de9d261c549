/*
 * Names three display choices; ShowAlways is zero, so it is the default value.
 */
namespace Battlepaths.Screens.Drawers
{
    public enum BattleInfoBehaviour
    {
        ShowAlways, AutoShow, DontShow,
    }
}
