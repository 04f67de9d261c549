/*
 * Names target kinds Ground, Creature and All; Ground is zero and so the default.
 */
namespace Battlepaths.Specials
{
    public enum ValidTarget
    {
        Ground, Creature, All,
    }
}
