using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace telvelio.shared
{
	/// <summary>
	/// Unix time stamps (seconds since 1970-01-01 UTC), text and task helpers; the extension forms
	/// are called both as Helper.X(value) and as value.X().
	/// </summary>
	internal static class Helper
	{
		/// <summary>
		/// Unix epoch in UTC, the time stamp 0.
		/// </summary>
		public static DateTime ZeroHour { get; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static long UnixTimeStampUtcNow
		{
			get { return DateTimeToUnixTimeStamp(DateTime.UtcNow); }
		}

		public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
		{
			return ZeroHour.AddSeconds(unixTimeStamp);
		}

		public static long DateTimeToUnixTimeStamp(DateTime dateTime)
		{
			return (long)(dateTime.ToUniversalTime() - ZeroHour).TotalSeconds;
		}

		/// <summary>
		/// Texts longer than maxLength are cut at the last space between minLength and maxLength,
		/// else at maxLength, and end with "…".
		/// </summary>
		public static string ShortenString(this string text, int minLength, int maxLength)
		{
			if (text == null || text.Length <= maxLength)
				return text;
			var cut = text.LastIndexOf(' ', maxLength);
			if (cut < minLength)
				cut = maxLength;
			return text.Substring(0, cut).TrimEnd() + "…";
		}

		public static byte[] FromHex(string hex)
		{
			return Convert.FromHexString(hex);
		}

		/// <summary>
		/// Runs the task without awaiting it; its exception is handled instead of left unobserved.
		/// </summary>
		public static void FireAndForget(this Task task)
		{
			task.ContinueWith(t => system.EH.Handle(t.Exception, typeof(Helper)), TaskContinuationOptions.OnlyOnFaulted);
		}

		public static bool IsDirectoryWriteable(this string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return false;
			try
			{
				var file = Path.Combine(path, Path.GetRandomFileName());
				System.IO.File.WriteAllText(file, string.Empty);
				System.IO.File.Delete(file);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the stream from its current position to the end.
		/// </summary>
		public static byte[] ToByteArray(this Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		public static void LoadIntoBuffer(this HttpContent content)
		{
			content.LoadIntoBufferAsync().Wait();
		}

		/// <summary>
		/// Completes with the task's result, or throws TaskCanceledException once the token is
		/// cancelled.
		/// </summary>
		public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken token)
		{
			return task.WaitAsync(token);
		}

		/// <summary>
		/// Completes with the task's result, or throws TimeoutException after the timeout.
		/// </summary>
		public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
		{
			return task.WaitAsync(timeout);
		}
	}
}
