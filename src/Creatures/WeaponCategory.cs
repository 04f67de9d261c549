/*
 * Four weapon kinds plus None; SaveGame restores dealt damage per kind.
 */
using Battlepaths.Items;

namespace Battlepaths.Creatures
{
    public enum WeaponCategory
    {
        None,
        Sword,
        Axe,
        Bludgeon,
        Piercing,
    }
}
