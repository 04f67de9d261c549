/*
 * Names equipment slots; Unassigned is zero, so a default value means no slot is set.
 */
namespace Battlepaths.Items
{
    public enum EquipableItemSlot
    {
        Unassigned,
        Amulet,
        Body,
        Boots,
        Head,
        Weapon,
    }
}
