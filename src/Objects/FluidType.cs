/*
 * Names fluid kinds, numbered zero to four in declaration order; Lava is the default.
 */
namespace Battlepaths.Objects
{
    public enum FluidType
    {
        Lava,
        SwampyWater,
        Water,
        UnpassableWater,
        UnpassableSwamp,
    }
}
