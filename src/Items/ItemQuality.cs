/*
 * Ranks item quality from Normal at zero up to Masterpiece at three, in declaration order.
 */
namespace Battlepaths.Items
{
    public enum ItemQuality
    {
        Normal,
        Enhanced,
        Superior,
        Masterpiece,
    }
}
