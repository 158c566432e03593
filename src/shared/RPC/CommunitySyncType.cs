/*
 * Community sync kinds: AddUpdate is zero, the default, and Remove one.
 */
namespace telvelio.shared.RPC
{
    enum CommunitySyncType
    {
        AddUpdate,
        Remove
    }
}
