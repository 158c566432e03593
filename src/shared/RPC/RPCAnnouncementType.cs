/*
 * Five announcement kinds; NewFeedback is zero, the value of an unset field.
 */
using Newtonsoft.Json;

namespace telvelio.shared.RPC
{
    enum RPCAnnouncementType
    {
        NewFeedback,
        CloudUpdate,
        CloudRemoveDevice,
        FeedbackReply,
        HelpPage
    }
}
