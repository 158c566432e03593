/*
 * Caches items by Id in pages bucketed by UTC time, with the newest page at index 0. InsertItem
 * opens a new front page whenever the current bucket key differs and drops the oldest pages beyond
 * MaxLookupPages. GetItem moves a hit from an older page to the front, so an item that keeps being
 * looked up survives. lookUpLock guards the page list, but the page dictionaries are concurrent
 * and are also read and written outside the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace telvelio.shared
{
	internal class LookupTableItem
	{
		protected LookupTableItem(long id)
		{
			Id = id;
		}

		public long Id { get; protected set; }
	}

	internal class LookupTable<T> where T : LookupTableItem
	{
		public int MaxLookupPages = 3;
		public int PageLifeSpan = 8; //Hours

		class LookupPage
		{
			public LookupPage(int lifeSpan)
			{
				TimeKey = CalculateTimeKey(lifeSpan);
				Items = new ConcurrentDictionary<long, T>();
			}

			public int TimeKey { get; private set; }
			public ConcurrentDictionary<long, T> Items { get; private set; }


			public static int CalculateTimeKey(int lifeSpan)
			{
				var time = DateTime.UtcNow;
				// Rounds the hour down to the start of its bucket. At hour 13 with lifeSpan 8, 13
				// / 8 is 1, so the bucket hour is 8, and every call from 08:00 to 15:59 UTC gets
				// the same key. A lifeSpan of zero throws DivideByZeroException.
				int hour = (time.Hour / lifeSpan) * lifeSpan;

				return (time.Year * 1000000) + (time.Month * 10000) + (time.Day * 100) + hour;
			}
		}

		List<LookupPage> pagesList = new List<LookupPage>();
		object lookUpLock = new object();


		public LookupTable()
		{


		}

		public T GetItem(long id)
		{
			T item = default(T);

			LookupPage[] snapshot;

			lock (lookUpLock)
			{

				if (pagesList.Count > 0)
				{
					var page = pagesList[0];

					if (page.Items.TryGetValue(id, out item))
					{
						return item;
					}
				}

				// Older pages are scanned from this copy without the lock. A hit is moved into
				// snapshot[0], the front page at the moment of copying.
				snapshot = pagesList.ToArray();
			}

			//Skip first.

			for (int i = 1; i < snapshot.Length; i++)
			{
				var page = snapshot[i];

				if (page.Items.TryGetValue(id, out item))
				{
					if (i != 0)
					{
						page.Items.TryRemove(id, out _);

						snapshot[0].Items.AddOrUpdate(id, item,
												(dictid, dictinfo) => { return item; });

					}

					break;
				}
			}

			return item;
		}

		public void InsertItem(T item)
		{

			LookupPage page = null;

			lock (lookUpLock)
			{

				if (pagesList.Count == 0)
				{
					pagesList.Add(new LookupPage(PageLifeSpan));
				}

				page = pagesList[0];

				// A changed bucket key starts a new front page. Older pages keep their items only
				// until the trim below removes them.
				if (page.TimeKey != LookupPage.CalculateTimeKey(PageLifeSpan))
				{
					pagesList.Insert(0, new LookupPage(PageLifeSpan));
					page = pagesList[0];
				}

				while (pagesList.Count > MaxLookupPages)
				{
					var lastPage = pagesList[pagesList.Count - 1];
					lastPage.Items.Clear();
					pagesList.RemoveAt(pagesList.Count - 1);
				}

			}

			page.Items.AddOrUpdate(item.Id, item,
										(dictid, dictinfo) => { return item; });

		}

		public void ClearItem(long id)
		{
			LookupPage[] snapshot;
			lock (lookUpLock)
			{
				snapshot = pagesList.ToArray();
			}

			foreach (var page in snapshot)
			{
				page.Items.TryRemove(id, out _);
			}
		}



	}
}
