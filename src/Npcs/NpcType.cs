/*
 * Names NPC kinds with fixed values zero to three, so reordering members keeps their numbers.
 */
namespace Battlepaths.Npcs
{
    public enum NpcType
    {
        Maid = 0,

        PotionDealer = 1,

        QuestGiver = 2,

        WeaponSmith=3,
    }
}
