using Battlepaths.Screens;
using Battlepaths.Screens.Drawers;
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Util;
using Battlepaths.Sound;

namespace Battlepaths.Creatures
{
    public enum AttributeIncrease
    {
        None,
        Strength,
        Endurance,
        Dexterity,
        Speed,
        Willpower,
    }

    public enum AttributeFocus
    {
        Power,
        Agility,
        Damage,
        Mind,
        Balanced,
        Unfocused
    }

}
