/*
 * Names item rarities, numbered zero to seven in declaration order; Common is the default.
 */
namespace Battlepaths.Items
{
    public enum ItemRarity
    {
        Common,
        Enhanced,
        Magic,
        Masterpiece,
        Potion,
        Rare,
        Unique,
        Stone,
    }
}
