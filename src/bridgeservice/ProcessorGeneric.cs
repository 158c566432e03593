/*
 * Base for bridge processors that fetch one URL on behalf of a group of sync items and turn the
 * entries found there into queued messages. ProcessUrlData downloads the body with CurlDownload or
 * HttpClient and hands 2xx bodies to the subclass's ProcessResponse. On a parse exception or any
 * other status it records an error on every item's status. ProcessItems takes parsed entries and
 * compares their links with the link list each item's status keeps between runs. It converts the
 * chosen entries with ProcessSingleItem and hands all resulting messages to the BridgeManager in
 * one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using telvelio.system;

namespace telvelio.bridgeservice
{
    abstract class Processor<T, C> : Processor where C : BridgeConfig
    {
        public Processor(BridgeManager bridgeManager)
            : base(bridgeManager)
        {
        }

        protected abstract string GetLinkUrl(T item);

        protected abstract Message ProcessSingleItem(T item, C config);

        protected abstract Task ProcessResponse(byte[] response, UrlData urlData);

        protected virtual void ProcessError(byte[] response, UrlData urlData) { }

        protected virtual Uri GetUrl(UrlData urlData)
        {
            return new Uri(urlData.Url);
        }

        public override async Task ProcessUrlData(UrlData urlData)
        {
            var config = urlData.Items.First().Config;

            CurlDownloadResult downloadResult = null;
            if (BridgeManager.UseCurl)
            {
                downloadResult = await new CurlDownload(new Uri(urlData.Url)).Send().ConfigureAwait(false);
            }
            else
            {
                // The 30-second token bounds only the wait for headers, since the body copy below
                // gets no token. A timeout or network failure throws out of this method, while
                // non-2xx statuses are captured as a result.
                using (var client = new HttpClient())
                using (var source = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                using (var response = await client.GetAsync(urlData.Url, HttpCompletionOption.ResponseHeadersRead, source.Token).ConfigureAwait(false))
                using (var networkStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var stream = new System.IO.MemoryStream())
                {
                    await networkStream.CopyToAsync(stream).ConfigureAwait(false);
                    downloadResult = new CurlDownloadResult((int)response.StatusCode, stream.ToArray());
                }
            }

            // Only 2xx goes to ProcessResponse, so a 304 or 404 takes the error branch; a null
            // result counts as NoResponse.
            if (downloadResult != null && downloadResult.StatusCode >= 200 && downloadResult.StatusCode < 300)
            {
                try
                {
                    await ProcessResponse(downloadResult.Data, urlData).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every item of this URL gets InvalidData, whichever part of the response
                    // failed to parse.
                    EH.Handle(ex, GetType(), null, false, false);
                    foreach (var item in urlData.Items)
                    {
                        var status = item.Status;
                        status.ErrorCount++;
                        status.LastError = BridgeSyncStatusCode.InvalidData;
                    }
                }
            }
            else
            {
                // ProcessError gets null data when there was no response at all.
                ProcessError(downloadResult != null ? downloadResult.Data : null, urlData);

                foreach (var item in urlData.Items)
                {
                    var status = item.Status;
                    status.ErrorCount++;

                    if (downloadResult != null)
                    {
                        // The HTTP status is cast straight to the enum: 404 becomes LastError 404
                        // if BridgeSyncStatusCode defines that value, otherwise Unknown.
                        var code = (BridgeSyncStatusCode)downloadResult.StatusCode;
                        if (Enum.IsDefined(typeof(BridgeSyncStatusCode), code))
                        {
                            status.LastError = code;
                        }
                        else
                        {
                            status.LastError = BridgeSyncStatusCode.Unknown;
                        }
                    }
                    else
                    {
                        status.LastError = BridgeSyncStatusCode.NoResponse;
                    }
                }
            }
        }

        protected void ProcessItems(IEnumerable<T> items, UrlData urlData)
        {
            List<BridgeManager.QueueItem> queueItems = new List<BridgeManager.QueueItem>();

            foreach (var item in urlData.Items)
            {
                var status = item.Status;
                C config = item.Config as C;

                if (status.Links == null)
                {
                    status.Links = new List<string>();
                }

                var links = status.Links;
                // An item with no remembered links is on its first run, and later only one message
                // is sent for it.
                var isNew = links.Count == 0;
                var selectList = new List<T>();

                int count = 0;
                int offset = 0;

                // count includes already known entries; known links are skipped, and the loop
                // stops at the 10th entry before storing it. New links are inserted at the front
                // in feed order, and only new entries among the first four are selected. Example:
                // entries A, B, C, D, E with B known give links A, C, D, E, then the old ones, and
                // select A, C, D.
                foreach (var node in items)
                {
                    count++;
                    var linkUrl = GetLinkUrl(node);
                    if (links.Contains(linkUrl))
                    {
                        continue;
                    }

                    if (count >= 10)
                    {
                        break;
                    }

                    links.Insert(offset, linkUrl);
                    offset++;

                    if (count <= 4)
                    {
                        selectList.Add(node);
                    }
                }

                // Keeps the 30 most recently inserted links, dropping from the end where the
                // oldest are.
                while (links.Count > 30)
                {
                    links.RemoveAt(links.Count - 1);
                }

                var lastAccess = status.LastAccess;
                // LastAccess is refreshed for every item, even when nothing new was found.
                status.LastAccess = DateTime.UtcNow;

                // The return leaves the whole method after the first item, so test mode queues
                // nothing. It reports success when that item had a new entry among the first four.
                if (TestMode)
                {
                    TestSuccessfull = selectList.Count > 0;
                    return;
                }

                var timeDiff = status.LastAccess - lastAccess;

                // A gap of more than 60 minutes since the last access is handled like a first run.
                if (!isNew && timeDiff > TimeSpan.FromMinutes(60))
                {
                    isNew = true;
                }

                if (selectList.Count > 0)
                {
                    // After reversing, the last element is the selected entry that came earliest
                    // in items: A, C, D becomes D, C, A, and a first run keeps only A.
                    selectList.Reverse();

                    if (isNew)
                    {
                        var element = selectList.Last();
                        selectList.Clear();
                        selectList.Add(element);
                    }

                    foreach (T node in selectList)
                    {
                        try
                        {
                            var message = ProcessSingleItem(node, config);
                            // A null message throws here and is caught below as InvalidData.
                            if (string.IsNullOrEmpty(message.Text))
                            {
                                status.ErrorCount++;
                                status.LastError = BridgeSyncStatusCode.EmptyMessage;
                            }
                            else
                            {
                                status.SuccessCount++;
                                status.LastStatus = BridgeSyncStatusCode.Success;
                                queueItems.Add(new BridgeManager.QueueItem { Message = message, SyncItem = item });
                            }
                        }
                        catch (Exception ex)
                        {
                            EH.Handle(ex, GetType());
                            status.ErrorCount++;
                            status.LastError = BridgeSyncStatusCode.InvalidData;
                        }
                    }
                }
            }

            // Messages from all items go to the manager in one call, and only when there is at
            // least one.
            if (queueItems.Count > 0)
            {
                bridgeManager.QueueMessages(queueItems);
            }
        }
    }
}
