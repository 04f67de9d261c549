/*
 * Names two possible targets, Creature at zero and Item at one, so Creature is the default.
 */
namespace Battlepaths.Items
{
    public enum MATarget
    {
        Creature,
        Item,
    }
}
