/*
 * Lets any method that takes a MenuEntrySelectionCallbackArgs and returns nothing be stored and
 * invoked as one value.
 */
namespace Battlepaths.Menu
{
    public delegate void dMenuEntrySelectionCallback(MenuEntrySelectionCallbackArgs args);
}
