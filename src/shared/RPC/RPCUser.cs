/*
 * Holds a user's id, name, password and email and packs them as four fields in a fixed order. The
 * same record is sent in login, creation and session requests.
 */
namespace telvelio.shared.RPC
{
     class RPCUser : IPackable
    {
        public long UserId;

        public string Name;

        public string Password;

        public string Email;

        public RPCUser() {
        }
        //--------------------------------------------------------------------------------

        public virtual void Pack(PackWriter writer)
        {
            // The order UserId, Name, Password, Email must match UnPack exactly.
            writer.Write(UserId);
            writer.Write(Name);
            writer.Write(Password);
            writer.Write(Email);
        }
        //--------------------------------------------------------------------------------

        public virtual void UnPack(PackReader reader)
        {
            UserId = reader.ReadInt64();
            Name = reader.ReadString();
            Password = reader.ReadString();
            Email = reader.ReadString();
        }
        //--------------------------------------------------------------------------------
    }
}
