/*
 * Names quest kinds, numbered from zero; Elimination is the default value.
 */
namespace Battlepaths.Questing
{
    public enum QuestType
    {
        Elimination,
        GroupElimination,
        Visit,
    }
}
