/*
 * Describes a ticker and its feeds as a packable record, with a subclass that appends user and
 * extended feed lists. Pack and UnPack handle the fields in one fixed order and branch on
 * PackVersion in the same way. At version 0 a byte array sits in slot 7 ahead of the logo, and at
 * version 1 or higher visibility and replacement are added at the end. A field added to one method
 * must go in the same position in the other, or every later field is read at the wrong offset.
 * HasAdultContent flags a ticker by its category or by any feed marked mature.
 */
using System;
using System.Collections.Generic;
using telvelio.system;

namespace telvelio.shared.RPC
{
    class RPCTicker : IPackable
    {
        /// <summary>
        /// Always false here; it is virtual, so subclasses can return another value.
        /// </summary>
        public virtual bool IsWrapper { get { return false; } }

        public virtual long TickerId { get; set; }

        public virtual string Name { get; set; }

        public virtual string Identifier { get; set; }

        public virtual string Description { get; set; }

        public virtual string Url { get; set; }

        public virtual long Timestamp { get; set; }

        public virtual RPCMedia Logo { get; set; }

        public virtual int Subscriptions { get; set; }

        public virtual int Revision { get; set; }

        public virtual RPCTickerCategory Category { get; set; }

        public virtual string Imprint { get; set; }

        public virtual RPCTickerVisibility Visibility { get; set; }

        public virtual long Replacement { get; set; }

        public virtual List<RPCFeed> Feeds { get; set; }

        //--------------------------------------------------------------------------------

        public virtual void Pack(PackWriter writer)
        {
            writer.Write(TickerId); //1
            writer.Write(Name); //2
            writer.Write(Identifier); //3
            writer.Write(Description); //4
            writer.Write(Url); //5
            writer.Write(Timestamp); //6
            // At PackVersion 0 a null byte array is written before the logo, so that version 0
            // readers find the byte array they expect in slot 7.
            if(writer.PackVersion == 0) {
                byte[] logoBytes = null; // dummy for Server < 0.7.4.2586
                 writer.Write(logoBytes); //7
            }
            // The logo is written with WriteEx for every version, so at version 0 slot 7 holds the
            // placeholder followed by the logo.
            writer.WriteEx(Logo); //7
            writer.Write(Subscriptions); //8
            writer.Write(Revision); //9
            //10
            writer.Write(Feeds);
            // Category goes out as a 32-bit integer and Visibility below as a 16-bit one, and
            // UnPack casts both back with the same widths.
            writer.Write((Int32)Category); //11
            writer.Write(Imprint); //12
            // Fields 13 and 14 exist only from PackVersion 1. At version 0 they are neither
            // written nor read, so after unpacking Visibility and Replacement keep their default
            // values.
            if (writer.PackVersion >= 1) {
                writer.Write((Int16)Visibility); //13
                writer.Write(Replacement); //14
            }
        }
        //--------------------------------------------------------------------------------

        public virtual void UnPack(PackReader reader)
        {
            TickerId = reader.ReadInt64(); //1
            Name = reader.ReadString(); //2
            Identifier = reader.ReadString(); //3
            Description = reader.ReadString(); //4
            Url = reader.ReadString(); //5
            Timestamp = reader.ReadInt64(); //6
            // Matches the placeholder that Pack writes at version 0; the bytes are read and thrown
            // away.
            if (reader.PackVersion == 0) {
                // dummy for Server < 0.7.4.2586
                reader.ReadBytes(); //7
            }
            Logo = reader.ReadObjectEx<RPCMedia>(); //7
            Subscriptions = reader.ReadInt32(); //8 
            Revision = reader.ReadInt32(); //9
            Feeds = reader.ReadList<RPCFeed>(true); //10
            Category = (RPCTickerCategory)reader.ReadInt32(); //11
            Imprint = reader.ReadString(); //12
            if (reader.PackVersion >= 1) {
                Visibility = (RPCTickerVisibility)reader.ReadInt16(); //13
                Replacement = reader.ReadInt64(); //14
            }
        }
        //--------------------------------------------------------------------------------

        public static bool HasAdultContent(RPCTicker ticker) {
            try {
                if (ticker.Category == RPCTickerCategory.Adult) {
                    return true;
                }
                foreach (RPCFeed feed in ticker.Feeds) {
                    if (feed.MatureContent) {
                        return true;
                    }
                }
            } catch (Exception e) {
                EH.Handle(e, typeof(RPCTicker));
            }
            return false;
        }
    }
    //--------------------------------------------------------------------------------

    class RPCTickerEx : RPCTicker
    {
        /// <summary>
        /// Packed after all base fields, in front of FeedsEx.
        /// </summary>
        public List<RPCTickerUser> UsersEx;

        public List<RPCFeedEx> FeedsEx;

        //--------------------------------------------------------------------------------

        public override void Pack(PackWriter writer)
        {
            // The base fields must be written first, then UsersEx and then FeedsEx, which is the
            // order UnPack reads them.
            base.Pack(writer);
            writer.Write(UsersEx);
            writer.Write(FeedsEx);
        }
        //--------------------------------------------------------------------------------

        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
            UsersEx = reader.ReadList<RPCTickerUser>(true);
            FeedsEx = reader.ReadList<RPCFeedEx>(true);
        }
        //--------------------------------------------------------------------------------
    }
}
