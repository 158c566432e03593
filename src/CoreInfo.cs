/*
 * Holds the app-wide settings, the registered device, the signed-in user and session, and the
 * user's personal tickers as static state. A main-thread check guards it instead of locks. Most
 * getters return fresh copies, so callers cannot change the cached objects through them. Signing
 * out through SetUser also empties the personal ticker cache, and a device counts as registered
 * only once its id is positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using telvelio;
using telvelio.shared.RPC;

namespace telvelio
{
	class CoreInfo
	{
		#region Settings

		public static Settings Settings { get; private set; }

		public static void SetSettings(Settings settings)
		{
			Settings = settings;
		}

		#endregion

		#region Device

		/// <summary>
		/// SetDevice replaces this wholesale and may set it to null, which every reader below
		/// treats as unregistered: false, null or 0.
		/// </summary>
		static RPCDeviceEx device = new RPCDeviceEx();

		public static bool IsRegistered
		{
			get
			{
				EnsureMainThread();

				if (device == null)
				{
					return false;
				}
				return (device.DeviceId > 0);
			}
		}

		/// <summary>
		/// Every public member except the Settings accessors and IsPersonalTicker calls this first,
		/// and IsPersonalTicker gets the check through GetPersonalTicker. It throws rather than
		/// locks, so the static fields are only touched from one thread.
		/// </summary>
		static void EnsureMainThread()
		{
			if (!App.IsMainThread)
			{
				throw new Exception("CoreInfo must be called from main thread");
			}
		}

		public static RPCDevice GetDevice()
		{
			EnsureMainThread();

			if (device == null)
			{
				return null;
			}
			// Copies only the id and session, giving requests a device value that cannot alter the
			// cached one.
			return new RPCDevice
			{
				DeviceId = device.DeviceId,
				SessionId = device.SessionId
			};
		}

		public static Int64 GetDeviceId()
		{
			EnsureMainThread();

			if (device == null)
			{
				return 0;
			}
			return device.DeviceId;
		}

		public static RPCDeviceEx GetDeviceEx()
		{
			EnsureMainThread();

			if (device == null)
			{
				return null;
			}
			return new RPCDeviceEx
			{
				DeviceId = device.DeviceId,
				OSVersion = device.OSVersion,
				OS = device.OS,
				AppId = device.AppId,
				PushId = device.PushId,
				SessionId = device.SessionId,
				LastPushIdSentDate = device.LastPushIdSentDate,
				FeatureLevel = device.FeatureLevel
			};
		}

		public static void SetDevice(RPCDeviceEx newDevice)
		{
			EnsureMainThread();

			device = newDevice;
		}

		public static bool HasFeatureLevel(FeatureLevel level)
		{
			EnsureMainThread();

			if (device == null)
			{
				return false;
			}
			// Treats FeatureLevel as a bit mask. With FeatureLevel 5 (bits 1 and 4), level 4 gives
			// 5 & 4 = 4 > 0, which is true, while level 2 gives 0, which is false.
			return ((device.FeatureLevel & ((Int64)(level))) > 0);
		}

		#endregion

		#region User

		static RPCUser user = null;
		static RPCSession userSession = null;

		public static RPCUser GetUser()
		{
			EnsureMainThread();

			if (user == null)
			{
				return null;
			}
			return new RPCUser
			{
				Email = user.Email,
				Name = user.Name,
				UserId = user.UserId
			};
		}

		public static Int64 GetUserId(Int64 fallback = 0)
		{
			EnsureMainThread();

			if (user == null)
			{
				// The fallback is returned only when no user is set; it defaults to 0.
				return fallback;
			}
			return user.UserId;
		}

		public static RPCSession GetUserSession()
		{
			EnsureMainThread();

			if (userSession == null)
			{
				return null;
			}
			return new RPCSession
			{
				Id = userSession.Id,
			};
		}

		public static void SetUser(RPCUser newUser, RPCSession newUserSession)
		{
			EnsureMainThread();

			user = newUser;
			userSession = newUserSession;

			// Signing out, or any missing session, drops the cached personal tickers so they
			// cannot carry over to another account.
			if (user == null || userSession == null)
			{
				personalTickerList.Clear();
			}
		}

		#endregion

		#region PersonalTicker

		/// <summary>
		/// Keyed by TickerId, so adding a ticker whose id is already present replaces the entry.
		/// </summary>
		static Dictionary<long, RPCTickerEx> personalTickerList = new Dictionary<long, RPCTickerEx>();

		public static void SetPersonalTickers(List<RPCTickerEx> list)
		{
			EnsureMainThread();

			// A null list leaves the current entries untouched, whereas an empty list clears them
			// all.
			if (list == null)
			{
				return;
			}

			personalTickerList.Clear();
			foreach (var ticker in list)
			{
				// Goes through AddPersonalTicker, so null entries are skipped and the last ticker
				// wins for a repeated id.
				AddPersonalTicker(ticker);
			}
		}

		public static void AddPersonalTicker(RPCTickerEx ticker)
		{
			EnsureMainThread();

			if (ticker == null)
			{
				return;
			}
			personalTickerList[ticker.TickerId] = ticker;
		}

		public static RPCTickerEx GetPersonalTicker(long tickerid)
		{
			EnsureMainThread();

			RPCTickerEx outticker = null;
			personalTickerList.TryGetValue(tickerid, out outticker);
			return outticker;
		}

		public static bool IsPersonalTicker(long tickerid)
		{
			return (GetPersonalTicker(tickerid) != null);
		}

		public static List<RPCTickerEx> GetPersonalTickerList()
		{
			EnsureMainThread();

			List<RPCTickerEx> list = personalTickerList.Values.ToList();
			// Sorted by Name on each call, since the dictionary itself keeps no order.
			list.Sort((a, b) => a.Name.CompareTo(b.Name));
			return list;
		}

		public static void RemovePersonalTicker(long tickerid)
		{
			EnsureMainThread();

			personalTickerList.Remove(tickerid);
		}

		#endregion
	}
}
