/*
 * Names broad item kinds, numbered from zero in order; Amulet is the default value.
 */
namespace Battlepaths.Items
{
    public enum ItemType
    {
        Amulet,
        Armor,
        SingleUse,
        Unspecific,
        Weapon,
    }
}
