/*
 * Generic interface exposing one read-only Item of type I.
 */
namespace telvelio
{
    interface IGenericListViewItem<I>
    {
        I Item { get; }
    }
}
