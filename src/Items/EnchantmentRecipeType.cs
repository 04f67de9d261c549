/*
 * Names enchantment recipe kinds, numbered from zero in declaration order; None is zero, so an
 * unset value reads as None.
 */
namespace Battlepaths.Items
{
    public enum EnchantmentRecipeType
    {
        None,
        Disease,
        Irritation,
        Poison,
        Slow,
        Sleep,
        Weaken,
        Accuracy,
        Charge,
        Haste,
        Regeneration,
    }
}
