/*
 * Turns a numeric object id and flag from map data into a new map object placed on the given
 * playfield and position. Ids 1 to 22 and 24 each map to one class. Some ids share a class and
 * differ only by one argument: three chest ids, five fluid types and two teleporter variants.
 * Every other id, including 23, yields null.
 */
using System.Linq;

namespace Battlepaths.Objects
{
	/// <summary>
	/// This class takes data from the map format and constructs objects from it.
	/// </summary>
	public static class ObjectCreator
	{
		/// <summary>
		/// The flag is passed through unchanged to every constructor.
		/// </summary>
		public static ObjectBase CreateObject(int id, int flag, Playfield playfield, IntTupel position)
		{
			if (id == 1)
			{
				return new Door(flag, playfield, position);
			}
			else if (id == 2)
			{
				// Ids 2 and 21 both build a Teleporter and differ only in the boolean first
				// argument.
				return new Teleporter(false, flag, playfield, position);
			}
			else if (id == 3)
			{
				return new TeleportDestination(flag, playfield, position);
			}
			else if (id == 4)
			{
				return new Lever(flag, playfield, position);
			}
			else if (id == 5)
			{
				return new Obelisk(flag, playfield, position);
			}
			else if (id == 6)
			{
				return new Torch(flag, playfield, position);
			}
			else if (id == 7)
			{
				return new LevelChange(flag, playfield, position);
			}
			else if (id == 8)
			{
				return new EntryPoint(flag, playfield, position);
			}
			else if (id == 9)
			{
				// Ids 9, 10 and 17 all build a Chest. Only the first argument differs, with the
				// values 7, 5 and 6.
				return new Chest(7, flag, playfield, position);
			}
			else if (id == 10)
			{
				return new Chest(5, flag, playfield, position);
			}
			else if (id == 11)
			{
				// Ids 11, 16, 18, 19 and 20 all build a Fluid, each with a different FluidType.
				return new Fluid(flag, playfield, position, FluidType.Water);
			}
			else if (id == 12)
			{
				return new Sign(flag, playfield, position);
			}
			else if (id == 13)
			{
				return new CrystalIngot(flag, playfield, position);
			}
			else if (id == 14)
			{
				return new Stash(flag, playfield, position, StashType.PlayerStash);
			}
			else if (id == 15)
			{
				return new MonsterBlocker(flag, playfield, position);
			}
			else if (id == 16)
			{
				return new Fluid(flag, playfield, position, FluidType.Lava);
			}
			else if (id == 17)
			{
				return new Chest(6, flag, playfield, position);
			}
			else if (id == 18)
			{
				return new Fluid(flag, playfield, position, FluidType.SwampyWater);
			}
			else if (id == 19)
			{
				return new Fluid(flag, playfield, position, FluidType.UnpassableWater);
			}
			else if (id == 20)
			{
				return new Fluid(flag, playfield, position, FluidType.UnpassableSwamp);
			}
			else if (id == 21)
			{
				return new Teleporter(true, flag, playfield, position);
			}
			else if (id == 22)
			{
				return new WormholeTerminal(flag, playfield, position);
			}
			else if (id == 24)
			{
				return new MysteriousDoor(flag, playfield, position);
			}
			else
			{
				// An unknown id produces null rather than an exception.
				return null;
			}
		}
	}
}
