/*
 * Bridge sync operations: Add is zero, the default, and Remove one.
 */
namespace telvelio.bridgeservice
{
    enum BridgeSyncType
    {
        Add,
        Remove,
    }
}
