/*
 * Result of login or creation holding the user, the session and the current announcement id. Both
 * objects use WriteEx and ReadObjectEx and the id comes last, in the same order in both
 * directions.
 */
namespace telvelio.shared.RPC
{
     class RPCUserResult : IPackable
    {
        public RPCUser User;

        public RPCSession Session;

        public long CurrentAnnouncementId;

        public RPCUserResult() {
        }
        //--------------------------------------------------------------------------------

        public virtual void Pack(PackWriter writer)
        {
            writer.WriteEx(User);
            writer.WriteEx(Session);
            writer.Write(CurrentAnnouncementId);
        }
        //--------------------------------------------------------------------------------

        public virtual void UnPack(PackReader reader)
        {
            User = reader.ReadObjectEx<RPCUser>();
            Session = reader.ReadObjectEx<RPCSession>();
            reader.Read(out CurrentAnnouncementId);
        }
        //--------------------------------------------------------------------------------
    }
}
