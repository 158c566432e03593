/*
 * Result of a password lost call that carries a user id and a user name, written in that order and
 * read back in the same order through out overloads.
 */
namespace telvelio.shared.RPC
{
     class RPCUserPasswordLostResult : IPackable
    {
        public long UserId;

        public string UserName;

        public RPCUserPasswordLostResult() {
        }
        //--------------------------------------------------------------------------------

        public void Pack(PackWriter writer) {
            writer.Write(UserId);
            writer.Write(UserName);
        }
        //--------------------------------------------------------------------------------

        public void UnPack(PackReader reader) {
            reader.Read(out UserId);
            reader.Read(out UserName);
        }
        //--------------------------------------------------------------------------------
    }
}
