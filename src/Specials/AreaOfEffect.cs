/*
 * Names areas of effect, numbered from zero in order; Self is the default value.
 */
namespace Battlepaths.Specials
{
    public enum AreaOfEffect
    {
        Self, Center, CenterAndNeighborhood, Neighborhood, TargetNeighborhood,
    }
}
