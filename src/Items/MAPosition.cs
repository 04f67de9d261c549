/*
 * Names three placement positions; Prefix is zero and so the default value.
 */
namespace Battlepaths.Items
{
    public enum MAPosition
    {
        Prefix,
        Postfix,
        Additional,
    }
}
