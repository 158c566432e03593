/*
 * Collects exceptions in memory and writes them to disk in batches. Handle reduces each exception
 * to its innermost cause, files it under a hash of its summary and stack, and adds a time stamp
 * per occurrence. Flush swaps out the pending map about every ten seconds and writes each entry as
 * JSON under log/raw, a day folder and the subsystem name. Init must run first; before it, Handle
 * only prints the summary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.CompilerServices;
using telvelio.shared;

namespace telvelio.system
{
	static class EH
	{
		static bool init = false;
		static object dataLock = new object();
		static object fileLock = new object();
		static Dictionary<long, ExceptionData> pendingEntries = new Dictionary<long, ExceptionData>();
		static string logPath;
		static string subSystem;

		static async Task Flush()
		{
			Dictionary<long, ExceptionData> exceptionList = null;

			lock (dataLock)
			{
				if (pendingEntries.Count>0)
				{
					// The map is swapped under dataLock and written without it, so Handle can keep
					// adding while files are written.
					exceptionList = pendingEntries;
					pendingEntries = new Dictionary<long, ExceptionData>();
				}
			}


			if (exceptionList != null && exceptionList.Count > 0)
			{
				lock (fileLock)
				{
					foreach (var entry in exceptionList.Values)
					{
						var fileData =entry;

						var utcNow = DateTime.UtcNow;
						// The day folder comes from the write time as zero-padded year, month and
						// day, so month 3 becomes 03.
						var folder = utcNow.Year.ToString("0000")+utcNow.Month.ToString("00")+utcNow.Day.ToString("00");
						string path;
						try
						{
							path = System.IO.Path.Combine(logPath,folder, subSystem);
							Directory.CreateDirectory(path);
						}
						catch (Exception exception)
						{
							Console.WriteLine(exception.ToString());
							continue;
						}

						var filePath =  System.IO.Path.Combine(path,entry.Id + ".json");
						if (File.Exists(filePath))
						{
							try
							{
								// An existing file for the same Id gets the new time stamps
								// appended, so repeats in one day build one record. If reading
								// fails, the pending entry is written alone.
								fileData = File.ReadAllText(filePath).ToObject<ExceptionData>();
								fileData.TimeStamps.AddRange(entry.TimeStamps);
							}
							catch (Exception exception)
							{
								Console.WriteLine(exception.ToString());
							}
						}

						try
						{
							File.WriteAllText(filePath, fileData.ToNiceJson());
						}
						catch (Exception exception)
						{
							Console.WriteLine(exception.ToString());
						}
					}
				}
			}

			await Task.Delay(TimeSpan.FromSeconds(10)).ConfigureAwait (false);
			// After the delay a fresh Flush is started, so writing repeats about every ten seconds
			// once Init has run.
			Task.Run(Flush).FireAndForget();
		}

		public static void Init(string path,string subsystem)
		{
			lock (dataLock)
			{
				// Only the first call proceeds; later calls return at once.
				if (init)
					return;
				init = true;
			}

			// Unhandled exceptions and unobserved task exceptions are also logged and printed to
			// the console.
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => Handle(e.ExceptionObject as Exception, sender != null ? sender.GetType() : typeof(EH), null, true);
			TaskScheduler.UnobservedTaskException += (sender, e) => Handle(e.Exception, sender != null ? sender.GetType() : typeof(EH), null, true);

			logPath = System.IO.Path.Combine(path,"log","raw");
			subSystem = subsystem;

			if (!path.IsDirectoryWriteable())
				throw new Exception("Root path not set or not writeable: "+(string.IsNullOrEmpty(path) ? String.Empty : path));
			Directory.CreateDirectory(logPath);
			if (!logPath.IsDirectoryWriteable())
				throw new Exception("Log path not writeable: " + (string.IsNullOrEmpty(path) ? String.Empty : path));

			Task.Run(Flush);
		}

		public static void HandleNoStack(Exception exception, Type type, string payload = null)
		{
			Handle(exception, type, payload, false, true);
		}

		public static void Handle(Exception exception, Type type, string payload = null, bool consoleOutput = false, bool noStack = false)
		{
			while (exception != null && exception.InnerException != null)
				exception = exception.InnerException;

			if (exception == null)
				return;

			try
			{
				var summary = $"{exception.GetType()}: {exception.Message}";
				if (!string.IsNullOrEmpty(payload))
					summary += ", " + payload;

				var stack = $"({type})\n";
				if (exception.StackTrace != null)
					stack += $"{exception.StackTrace}";

				// Equal summary, payload, type and stack give the same id, so repeats add a time
				// stamp to one entry. With noStack the stack still counts toward the id but is not
				// stored.
				long id = (summary + stack).GetHashCode();

				// Before Init only the summary reaches the console, and nothing is kept.
				if (!init)
				{
					Console.WriteLine(summary);
					return;
				}

				if (consoleOutput)
				{
					Console.WriteLine(summary+stack);
				}

				lock (dataLock)
				{
					ExceptionData fileData;
					if (!pendingEntries.TryGetValue(id, out fileData))
					{
						fileData = new ExceptionData();
						fileData.Id = id;
						fileData.Type = type.ToString();
						fileData.Subsystem = subSystem;
						fileData.Message = summary;
						fileData.Payload = payload;
						if (!noStack) fileData.Stack = stack;
						pendingEntries[id] = fileData;
					}
					fileData.TimeStamps.Add(Helper.UnixTimeStampUtcNow);
				}
			}
			catch (Exception ee)
			{
				Console.WriteLine(ee.ToString());
			}
		}
	}
}
