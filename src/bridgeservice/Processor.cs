/*
 * Serves as the base for source fetchers: a subclass implements ProcessUrlData, and shared helpers
 * give it an HttpClient carrying the user agent and any added headers, plus title cleanup.
 * TestMode is true when the instance was built without a BridgeManager. TestConfig wraps one
 * config in a fresh UrlData, runs ProcessUrlData on it and returns whatever the subclass left in
 * TestSuccessfull.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using telvelio.system;

namespace telvelio.bridgeservice
{
	abstract class Processor
	{
		protected BridgeManager bridgeManager { get; private set; }
		protected bool TestMode => bridgeManager == null;
		protected bool TestSuccessfull;
		protected Dictionary<string, string> Headers;

		protected void AddHeader(string key, string value)
		{
			// Headers is created on first use and a repeated key overwrites. Headers only reach
			// clients that NewClient creates afterwards.
			if (Headers == null)
				Headers = new Dictionary<string, string>();
			Headers[key] = value;
		}

		public abstract Task ProcessUrlData(UrlData urlData);

		public Processor(BridgeManager bridgeManager)
		{
			this.bridgeManager = bridgeManager;
		}

		/// <summary>
		/// Decodes HTML entities and drops line breaks and tabs; space is never set, so all other
		/// characters are kept.
		/// </summary>
		public static string CleanTitle(string title)
		{
			// HtmlDecode passes null through, so title must not be null or the Length read throws.
			title = WebUtility.HtmlDecode (title);
			var sb = new StringBuilder (title.Length);
			var space = false;
			for (var i = 0; i < title.Length; i++) {
				var c = title [i];
				if (c == '\n') {
					continue;
				}
				if (c == '\t') {
					continue;
				}
				if (c == '\r') {
					continue;
				}
				if (space == false) {
					sb.Append (c);
				}
			}
			return sb.ToString ();
		}

		public virtual string GetUserAgent()
		{
			return "telvelio/1.0";
		}

		protected HttpClient NewClient()
		{
			// If setting the redirect options throws, the error is logged and the handler is used
			// as it is.
			var handler = BridgeManager.NewHttpClientHandler;
			try
			{
				handler.AllowAutoRedirect = true;
				handler.MaxAutomaticRedirections = 3;
			}
			catch (Exception e)
			{
				telvelio.system.EH.Handle(e, GetType());
			}
			var client = new HttpClient(handler);

			client.Timeout = TimeSpan.FromSeconds(5);
			client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", GetUserAgent());
			
			if (Headers != null)
			{
				foreach (var entry in Headers)
				{
					client.DefaultRequestHeaders.TryAddWithoutValidation(entry.Key, entry.Value);
				}
			}
			return client;
		}

		public async Task<bool> TestConfig(BridgeConfig config)
		{
			try
			{
				TestSuccessfull = false;
				var urlData = new UrlData(config.GetUrl());
				urlData.AddSyncItem(new BridgeSyncItem()
				{
					Config = config
				});
				await ProcessUrlData(urlData).ConfigureAwait(false);
				return TestSuccessfull;
			}
			catch (Exception e)
			{
				// Any exception, including one from GetUrl, is logged and reported as a failed
				// test.
				EH.Handle(e, GetType());
			}
			return false;
		}
	}
}
