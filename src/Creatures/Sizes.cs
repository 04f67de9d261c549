/*
 * Lists the two creature sizes; SaveGame creates loaded players as Standard.
 */
using Battlepaths.Items;
using BpEngine;
using Battlepaths.Util;
using Battlepaths.Objects;

namespace Battlepaths.Creatures
{
    public enum Sizes
    {
        Standard,
        XL
    };
}
