/*
 * Names what a drop can be; Nothing is zero, so it is the default value.
 */
namespace Battlepaths.Items
{
    public enum DropType
    {
        Nothing,
        NormalItem,
        MagicItem,
        Gold,
        TreasureKey,
        HealingPotion,
        OtherPotion,
        Stone,
    }
}
