/*
 * Names attribute choices; None is zero, so an unset value reads as None.
 */
namespace Battlepaths.Specials
{
    public enum AffectingAttribute
    {
        None, Strength, Endurance, Dexterity, Speed,
    }
}
