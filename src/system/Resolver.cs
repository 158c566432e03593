/*
 * Maps RPC requests and media to addresses and timeouts through one current resolver instance,
 * while concrete subclasses supply the actual rules. Each resolver constructed is added to a
 * static list, and the first one becomes Current unless Activate later switches to another. The
 * static Resolve and RequestTimeOut methods forward to Current, except that community sync
 * requests go straight to the selected community host. Community hosts, the selected index and a
 * media cluster id are per-instance state, and only the cluster id is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.system
{
    /// <summary>
    /// Resolver stehen Methoden für die Auflösung nach URIs zur Verfügung.
    /// Es muss ein globales Resolver-Objekt existieren.
    /// </summary>
    abstract class Resolver
    {
        /// <summary>
        /// Liste der aktuellen Community Hosts
        /// </summary>
        public List<string> CommunityHosts { get; private set; }

        /// <summary>
        /// Index into CommunityHosts used for community sync. It starts at 0 and changes only
        /// through the clamping setter below.
        /// </summary>
        private int communtyHostIndex = 0;

        public int CommuntiyHostIndex {
            set {
                // Values are clamped: with 3 hosts, -2 becomes 0 and 7 becomes 2. With an empty
                // list, any value of 0 or more gives Count - 1, which is -1.
                if (value < 0) {
                    communtyHostIndex = 0;
                } else if(value >= CommunityHosts.Count) {
                    communtyHostIndex = CommunityHosts.Count - 1;
                } else {
                    communtyHostIndex = value;
                }
            }
        }
        //--------------------------------------------------------------------------------

        public Resolver() {
            CommunityHosts = new List<string>();
            // Registration happens in the constructor, so every instance, including one that is
            // never activated, stays referenced by the static list.
            resolverList.Add(this);
            // Only the first resolver created becomes Current on its own; later ones need
            // Activate.
            if (Current == null) {
                Current = this;
            }
        }
        //--------------------------------------------------------------------------------

        public static Resolver Current { get; private set; }

        private ushort clusterId = 0;
        private object lockObject = new object();
        //--------------------------------------------------------------------------------

        public ushort MediaCluserId {
            get
            {
                ushort id = 0;
                // Reads and writes of clusterId both take the same lock object.
                lock (lockObject)
                {
                    id = clusterId;
                }
                return id;
            }
            set {
                lock (lockObject)
                {
                    clusterId = value;
                }
            }
        }
        //--------------------------------------------------------------------------------

        public static string Resolve(RPCRequest request) {
            // Community sync goes to the selected community host and skips the subclass resolver;
            // the host string must end with a slash so that the path can be appended directly.
            if (request.Path == PathInfo.CommunitySync) {
                return Current.CommunityHosts[Current.communtyHostIndex] + request.Path;
            }
            // Every other request goes to ResolveRequest on Current; before any resolver has been
            // constructed, Current is null.
            return Current.ResolveRequest(request);
        }
        //--------------------------------------------------------------------------------

        public static Uri Resolve(RPCMedia media, RPCMediaOptions options = RPCMediaOptions.NONE) {
            // Media URIs come from Current's ResolveMedia with the given options, NONE by default.
            return Current.ResolveMedia(media, options);
        }
        //--------------------------------------------------------------------------------

        /// <summary>
        /// Liefert für einen RPC-Request das passende Timeout
        /// </summary>
        /// <returns>The timeout.</returns>
        /// <param name="request">Request.</param>
        public static TimeSpan RequestTimeOut(RPCRequest request) {
            return Current.ResolveTimeOut(request);
        }
        //--------------------------------------------------------------------------------

        public void Activate() {
            // Makes this instance the target of every later static Resolve and RequestTimeOut
            // call.
            Current = this;
        }
        //--------------------------------------------------------------------------------

        #region Static Media Resolves
        public abstract string ResolveRequest(RPCRequest request);

        public abstract Uri ResolveMedia(RPCMedia media, RPCMediaOptions options = RPCMediaOptions.NONE);

        /// <summary>
        /// RequestTimeOut forwards here, so each subclass decides the timeout per request.
        /// </summary>
        public abstract TimeSpan ResolveTimeOut(RPCRequest request);

        public abstract Uri ResolveTrendUri(CountryCodes countryCode, int timeKey, bool excerpt);

        public abstract Uri ResolveAdUri(CountryCodes countryCode, int adId);
        #endregion Static Media Resolves

        /// <summary>
        /// Holds every resolver constructed; the class adds entries here and never removes them.
        /// </summary>
        private static List<Resolver> resolverList = new List<Resolver>();
    }
}
