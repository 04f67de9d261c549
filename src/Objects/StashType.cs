/*
 * Names two stash kinds; PlayerStash is zero and so the default value.
 */
namespace Battlepaths.Objects
{
    public enum StashType
    {
        PlayerStash,
        SharedStash,
    }
}
