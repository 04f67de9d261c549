/*
 * Names placeable object kinds, numbered zero to fourteen in declaration order; inserting a member
 * shifts every later number, and ChallengeTreasure is the default.
 */
namespace Battlepaths.Objects
{
    public enum ObjectType
    {
        ChallengeTreasure,

        Door,

        EntryPoint,

        Teleporter,

        TeleportDestination,

        Lever,

        Checkpoint,

        Shrine,

        LevelChange,

        Torch,

        Chest,

        Treasure,

        Fluid,

        MonsterBlocker,
        
        WormholeTerminal,
    }
}
