/*
 * Turns an NPC id into the NPC to place on a tile, passing the tile's playfield and position plus
 * the id and flag to its constructor.
 */
using BpEngine;
using Battlepaths.Objects;
using Microsoft.Xna.Framework;

namespace Battlepaths.Npcs
{
    static class NpcCreator
    {
        public static NpcBase CreateNpc(Tile tile, int id, int flag)
        {
            NpcBase res = null;
            // Ids repeat in runs of eight, so 3, 11 and 19 each build a Smith; e.g. id 12 builds
            // an Alchemist.
            switch (id)
            {
                case 1:
                case 2:
                case 9:
                case 10:
                case 17:
                case 18:
                    res = new QuestGiver(tile.Playfield, tile.Position, id, flag);
                    break;
                case 3:
                case 11:
                case 19:
                    res = new Smith(tile.Playfield, tile.Position, id, flag);
                    break;
                case 4:
                case 12:
                case 20:
                    res = new Alchemist(tile.Playfield, tile.Position, id, flag);
                    break;
                case 5:
                case 13:
                case 21:
                    res = new Maid(tile.Playfield, tile.Position, id, flag);
                    break;
                case 6:
                case 14:
                case 22:
                    res = new Cat(tile.Playfield, tile.Position, id, flag);
                    break;
                // Ids 7, 8, 15, 16 and any id outside the listed cases return null, so callers
                // must expect no NPC.
                default:
                    return null;
            }
            return res;
        }
    }
}
