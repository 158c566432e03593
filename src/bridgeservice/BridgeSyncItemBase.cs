/*
 * Common base for bridge sync items: it packs Id, FeedId, SyncType and BridgeType in that order,
 * and subclasses append their own fields after calling the base Pack and UnPack.
 */
using System;
using telvelio.shared;

namespace telvelio.bridgeservice
{
    internal abstract class BridgeSyncItemBase : IPackable
    {
        public long FeedId;
        public long Id;

        public BridgeSyncType SyncType;
        public BridgeType BridgeType;

        protected BridgeSyncItemBase()
        {

        }

        public long Identifier
        {
            get { return FeedId; }
        }
        
        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Id);
            writer.Write(FeedId);
            // Each enum travels as one byte, so UnPack reads two bytes back in this same order.
            writer.Write((Byte)SyncType);
			writer.Write((Byte)BridgeType);
        }

        public virtual void UnPack(PackReader reader)
        {
            reader.Read(out Id);
            reader.Read(out FeedId);
            byte b;
            reader.Read(out b);
            SyncType = (BridgeSyncType)b;
			reader.Read(out b);
            BridgeType = (BridgeType)b;
        }
    }
}
