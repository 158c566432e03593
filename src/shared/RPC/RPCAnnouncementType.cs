using Newtonsoft.Json;
using telvelio.shared.Magic;
using telvelio.services;

namespace telvelio.shared.RPC
{
    /// <summary>
    /// Kinds of announcement the server sends.
    /// </summary>
    enum RPCAnnouncementType
    {
        NewFeedback,
        CloudUpdate,
        CloudRemoveDevice        
    }
}
