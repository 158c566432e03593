/*
 * Describes a user's membership in a ticker, with a role string and a token flag, packed as four
 * fields in a fixed order. IsRole accepts only the two role constants.
 */
namespace telvelio.shared.RPC
{
    class RPCTickerUser : IPackable
    {
        public static readonly string AdminRole = "admn";

        public static readonly string WriterRole = "wrtr";

        public long UserId;

        public string Name;

        public string Role;

        public bool HasToken;

        public RPCTickerUser() {
        }
        //--------------------------------------------------------------------------------

        public static bool IsRole(string role) {
            // Exact, case-sensitive match, so null, "" or "Admn" are not roles.
            return role == AdminRole || role == WriterRole;
        }
        //--------------------------------------------------------------------------------

        public virtual void Pack(PackWriter writer) {
            // The order UserId, Name, Role, HasToken must match UnPack.
            writer.Write(UserId);
            writer.Write(Name);
            writer.Write(Role);
            writer.Write(HasToken);
        }
        //--------------------------------------------------------------------------------

        public virtual void UnPack(PackReader reader) {
            UserId = reader.ReadInt64();
            Name = reader.ReadString();
            Role = reader.ReadString();
            HasToken = reader.ReadBoolean();
        }
        //--------------------------------------------------------------------------------
    }
}
