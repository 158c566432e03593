using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
}
