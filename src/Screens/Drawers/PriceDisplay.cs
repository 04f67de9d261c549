/*
 * Names price display choices; None is zero, so a default value is None.
 */
namespace Battlepaths.Screens.Drawers
{
    public enum PriceDisplay
    {
        None,
        ShowBuyPrice,
        ShowSellPrice,
    }
}
