/*
 * Outcome codes for a bridge sync; None is zero, an unset value's default.
 */
namespace telvelio.bridgeservice
{
    enum BridgeSyncStatusCode
    {
        None,
        Success,
        RequestFailed,
        InvalidData,
        EmptyMessage,
        Timeout,
        Removed,
        Unknown,
        NoResponse,
    }
}
