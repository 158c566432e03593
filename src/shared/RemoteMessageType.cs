/*
 * Remote message kinds: Push is zero, followed by two Push variants.
 */
namespace telvelio.shared
{
    enum RemoteMessageType
    {
        Push,
        PushTest,
        PushBackgroundSync,
        
    }
}
