using Battlepaths.Items;
using BpEngine.Constants;
using BpEngine;
using Battlepaths.Util;
using Battlepaths.Creatures.AI;
using Battlepaths.Objects;
using Battlepaths.PlayerClasses;

namespace Battlepaths.Creatures
{
    public enum Sizes
    {
        Standard,
        XL
    };
}
