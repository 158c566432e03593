/*
 * Routes published values to handlers registered for the exact static type T, using one static
 * dictionary shared by every caller. Subscribe and SubscribeTask wrap a handler with its owner
 * object. PublishAsync walks the list for typeof(T) in registration order and awaits each async
 * handler before calling the next. Unsubscribe drops entries by owner. Because the key is
 * typeof(T) and not the runtime type, publishing a derived object through a base-typed call
 * reaches only base-type subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telvelio
{
	public static class PubSub
	{
		private static Dictionary<Type, List<GenericCallerInfo>> lookup = new Dictionary<Type, List<GenericCallerInfo>>();

		private class CallerInfo<T> : GenericCallerInfo
		{
			public CallerInfo(Func<T, Task> function, Action<T> action, Object target)
				: base(target)
			{
				this.function = function;
				this.action = action;
			}

			/// <summary>
			/// The subscribe methods set exactly one of the two delegates, so this flag decides
			/// whether PublishAsync calls CallAsync or Call.
			/// </summary>
			public override bool IsAsync { get { return this.function != null; } }

			public override Task CallAsync(object data)
			{
				return this.function((T) data);
			}

			public override void Call(object data)
			{
				this.action((T) data);
			}

			Func<T, Task> function;
			Action<T> action;
		}

		abstract class GenericCallerInfo
		{
			public GenericCallerInfo(Object target)
			{
				Target = target;
			}

			public abstract bool IsAsync { get; }
			public abstract Task CallAsync(object data);
			public abstract void Call(Object data);
			public Object Target { get; private set; }
		}

		public static void SubscribeTask<T>(Object target, Func<T, Task> function)
		{
			Type key = typeof(T);
			if(!lookup.ContainsKey(key))
			{
				lookup[key] = new List<GenericCallerInfo>();
			}
			var callInfo = new CallerInfo<T>(function, null, target);
			lookup[key].Add(callInfo);
		}

		public static void SubscribeTaskAsync<T>(Object target, Func<T, Task> function)
		{
			SubscribeTask<T>(target, function);
		}

		public static void Subscribe<T>(Object target, Action<T> action)
		{
			Type key = typeof(T);
			if (!lookup.ContainsKey(key))
			{
				lookup[key] = new List<GenericCallerInfo>();
			}
			var callInfo = new CallerInfo<T>(null, action, target);
			lookup[key].Add(callInfo);
		}

		public static void SubscribeSync<T>(Object target, Action<T> action)
		{
			Subscribe<T>(target, action);
		}

		public static void Unsubscribe<T>(Object target)
		{
			Type key = typeof(T);
			if(lookup.ContainsKey(key))
			{
				var subscriberList = lookup[key];
				// The match is reference equality on the owner, so every handler registered with
				// that target for this T is removed at once, duplicates included.
				subscriberList.RemoveAll(a => a.Target == target);
			}
		}

		public static async Task PublishAsync<T>(T data)
		{
			Type key = typeof(T);
			if (lookup.ContainsKey(key))
			{
				var subscriberList = lookup[key];
				// Count is read again on every pass, so a handler subscribed during a publish is
				// also reached in the same loop.
				for (int i = 0; i < subscriberList.Count; ++i)
				{
					var callee = subscriberList[i];
					if(callee.IsAsync)
					{
						await callee.CallAsync(data);
					}
					else
					{
						callee.Call(data);
					}
				}
			}
		}
	}
}
