// Stands in for Android's main looper (Android.OS.Looper): the main thread's queue of posted work and timers,
// which the Launcher or a test runs.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// The main thread's queue. Work is posted from any thread and runs on the thread that calls RunPending,
	/// which is also its SynchronizationContext, so awaits on the main thread come back to it.
	/// </summary>
	public sealed class Looper : SynchronizationContext
	{
		public static Looper MainLooper { get; private set; } = new Looper();

		readonly object gate = new object();
		readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
		long seq;
		Thread thread;

		/// <summary>
		/// Makes the calling thread the main thread.
		/// </summary>
		public void Prepare()
		{
			thread = Thread.CurrentThread;
			SetSynchronizationContext(this);
		}

		/// <summary>
		/// A new main queue on the calling thread, as a new process has; work left in the old one never runs.
		/// </summary>
		public static void PrepareMainLooper()
		{
			MainLooper = new Looper();
			MainLooper.Prepare();
		}

		public bool IsCurrentThread => thread == null || thread == Thread.CurrentThread;

		public void Post(Action action) => PostDelayed(action, TimeSpan.Zero);

		public void PostDelayed(Action action, TimeSpan delay)
		{
			lock (gate)
			{
				queue.Add((DateTime.UtcNow + delay, seq++, action));
				Monitor.PulseAll(gate);
			}
		}

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (IsCurrentThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => this;

		/// <summary>
		/// Runs on the calling thread all work that is due now, including work posted meanwhile; returns how
		/// many items ran. The work runs with this queue as its SynchronizationContext, as main-thread work does
		/// on a phone, even when the caller's thread has lost it (a test's Dispose).
		/// </summary>
		public int RunPending()
		{
			if (thread == null)
				Prepare();
			var caller = SynchronizationContext.Current;
			SetSynchronizationContext(this);
			int count = 0;
			Action next;
			try
			{
				while ((next = Take(DateTime.UtcNow)) != null)
				{
					next();
					count++;
				}
			}
			finally
			{
				SetSynchronizationContext(caller);
			}
			return count;
		}

		/// <summary>
		/// Runs the queue for the given time, waiting for work and timers as they come due.
		/// </summary>
		public void Run(TimeSpan span)
		{
			DateTime end = DateTime.UtcNow + span;
			while (true)
			{
				RunPending();
				DateTime now = DateTime.UtcNow;
				if (now >= end)
					return;
				lock (gate)
				{
					DateTime wake = end;
					foreach (var item in queue)
						if (item.due < wake)
							wake = item.due;
					if (wake > now)
						Monitor.Wait(gate, wake - now);
				}
			}
		}

		Action Take(DateTime now)
		{
			lock (gate)
			{
				int best = -1;
				for (int i = 0; i < queue.Count; i++)
				{
					if (queue[i].due <= now && (best < 0 || queue[i].due < queue[best].due || (queue[i].due == queue[best].due && queue[i].seq < queue[best].seq)))
						best = i;
				}
				if (best < 0)
					return null;
				Action action = queue[best].action;
				queue.RemoveAt(best);
				return action;
			}
		}
	}
}
