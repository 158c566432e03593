/*
 * Sends packed RPC requests to the server and decodes the replies. SendRequest packs the request
 * once and asks Resolver for the URL; for the two internal upload paths it first posts a multipart
 * form through the native CurlPost. Other paths, or a failed native post, go through HttpClient.
 * HandleResponse then decodes JSON or binary bodies into T, and SendRequest reports failures as a
 * new T carrying an RPCError rather than as an exception. Get and Download follow the same order,
 * native first and HttpClient second, and every HttpClient comes from GetClient.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.system
{
    internal class Client
    {
        /// <summary>
        /// Shared by all Client instances. GetClient calls it and falls back to a new HttpClient
        /// when it is null or returns null.
        /// </summary>
        public static Func<HttpClient> NewClient = null;
        /// <summary>
        /// When set, SendRequest writes the request as JSON to debug output. Only then is that text
        /// attached to errors as their Request.
        /// </summary>
        public bool Verbose = false;

        private bool useEncryption = true;

        private RPCRequest request;
        private bool encrypt;
        /// <summary>
        /// Owned by this instance. Post hands its token to SendRequest, where it is passed to the
        /// HttpClient post and body read but not to the native post.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();


        public Client()
        { }

        /// <summary>
        /// A client for one request, sent by Post and stopped by Cancel.
        /// </summary>
        public Client(RPCRequest request, bool encrypt, bool showActivity, CancellationToken token)
        {
            this.request = request;
            this.encrypt = encrypt;
        }

        public Task<T> Post<T>() where T : IRPCResponse, new()
        {
            return SendRequest<T>(request, encrypt, cancelSource.Token);
        }

        public void Cancel()
        {
            cancelSource.Cancel();
        }

        /// <summary>
        /// Decodes the body according to its content type. When both the curl result and the HTTP
        /// response are present, the HTTP response is read: it is fetched only after the curl post
        /// failed. Any other content type gives default(T), which callers treat as no answer.
        /// </summary>
        private async Task<T> HandleResponse<T> (string contentType, CurlPostResponse curlResult, HttpResponseMessage httpResponse, CancellationToken token = default(CancellationToken)) where T : IRPCResponse, new()
        {
            if (contentType == "application/json")
            {
                var responseString = string.Empty;

                if (httpResponse != null)
                    responseString = await httpResponse.Content.ReadAsStringAsync().WithCancellation(token).ConfigureAwait(false);
                    
                else if (curlResult != null)
                    responseString = curlResult.ResponseDataString;


                // An empty JSON body falls through to default(T).
                if (string.IsNullOrEmpty(responseString) == false)
                    return JsonConvert.DeserializeObject<T>(responseString);
            }
            else
                if (contentType == "application/octet-stream")
                {
                    var response = new T();

                    if (httpResponse != null)
                        using (var stream = await httpResponse.Content.ReadAsStreamAsync().WithCancellation(token).ConfigureAwait(false))
                        {
                            using (var reader = new PackReader(stream))
                                response.UnPack(reader);
                        }
                        
                    else if (curlResult != null)
                        using (var stream = new MemoryStream (curlResult.ResponseData))
                        {
                            using (var reader = new PackReader(stream))
                                response.UnPack(reader);
                        }

                    // With neither source present, this still returns a fresh, empty T rather than
                    // null.
                    return response;
                }


            return default(T);
        }

        /// <summary>
        /// Tries the native download first; only on error is HttpClient used. Returns null when the
        /// fallback fails or has no content.
        /// </summary>
        public async Task<byte[]> Download (Uri uri)
        {
            var curlRequest = new CurlDownload (uri);
            var curlResult = await curlRequest.Send().ConfigureAwait(false);
            
            if (curlResult.HasError() == false)
                return curlResult.Data;

            var http = GetClient();
            // ResponseContentRead buffers the whole body before returning, so the byte array is
            // read from memory.
            var response = await http.GetAsync(uri, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);

            if (response != null && response.IsSuccessStatusCode && response.Content != null)
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            return null;
        }

        public async Task<T> Get<T> (Uri uri) where T : IRPCResponse, new()
        {
            var response = new T();

            // Other schemes fail here, before any network work.
            if (uri.Scheme != "http" && uri.Scheme != "https")
               throw new Exception("Only http and https support for now, maybe at a later moment");

            var curlRequest = new CurlDownload(uri);
            var curlResult = await curlRequest.Send().ConfigureAwait(false);

            if (curlResult.HasError() == false)
            {
                // A native result is unpacked with no content type check.
                using (var stream = new MemoryStream (curlResult.Data))
                {
                    using (var reader = new PackReader(stream))
                        response.UnPack(reader);
                }

                return response;
            }

            var http = GetClient();
            // Only the headers are awaited here; the body is streamed into PackReader below.
            var httpResponse = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

            if (httpResponse.Content == null)
                throw JsonQueryException.GetHttpException((int)httpResponse.StatusCode, null, true);
                   
            // The fallback accepts only binary replies. Anything else becomes an exception built
            // from the status code.
            if (httpResponse.Content.Headers.ContentType.MediaType != "application/octet-stream")
                throw JsonQueryException.GetHttpException((int)httpResponse.StatusCode, null, true);


            using (var responseStream = await httpResponse.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new PackReader(responseStream))
                response.UnPack(reader);

            return response;
        }

        private HttpClient GetClient()
        {
            HttpClient http = null;

            if (NewClient != null)
                http = NewClient.Invoke();

            if (http == null)
                http = new HttpClient();

            // Each call adds the User-Agent header to whatever client it returns, including one
            // from NewClient.
            http.DefaultRequestHeaders.Add("User-Agent", "telvelio MK1");
            
            return http;
        }

        public async Task<T> SendRequest<T> (RPCRequest rpcRequest, bool encrypt = false, CancellationToken token = new CancellationToken()) where T : IRPCResponse, new()
        {
            byte[] packed = null;
            T response = default(T);
            string requestString = null;

            // One RPCError collects the failure from whichever stage fails. It reaches the caller
            // only once it is set on a new T.
            var rpcError = new RPCError();

            // With no network, the request is not sent and an empty T with no error is returned.
            if (!NetSys.IsReachable())
            {
                return new T();
            }

            if (Verbose)
            {
                requestString = Json.ToNiceJson(rpcRequest);

                System.Diagnostics.Debug.WriteLine(requestString);
            }


            // Packed once with ApiVersion. The same bytes feed both the native multipart post and
            // the HttpClient fallback.
            packed = Packable.Pack(rpcRequest, RPCVersion.ApiVersion);
            var content = new ByteArrayContent(packed);

            content.Headers.Add("Content-Type", "application/octet-stream");

            Uri uri = null;
            var curlRequest = default(CurlPost);

            try
            {
                var path = rpcRequest.Path;

                // Only these two paths use the native multipart post. The packed request goes in
                // as content, followed by file, mime-type, file-name and md5 parts taken from
                // Attachment. LoadIntoBuffer buffers the content in memory before CurlPost takes
                // it.
                if (path == PathInfo.UploadMediaInternal || path == PathInfo.UploadSaveImageInternal)
                {
                    content.LoadIntoBuffer();

                    uri = new Uri(Resolver.Resolve(rpcRequest));
                    curlRequest = new CurlPost (uri, CurlPost.CURL_MIME_ENCODER_MULTIPART);
                    curlRequest.Add (content);


                    curlRequest.Add(new CurlPostPart ("file", rpcRequest.Attachment.Data, "mediaupload_file", rpcRequest.Attachment.ContentType));
                    curlRequest.Add (new CurlPostPart ("mime-type", rpcRequest.Attachment.ContentType));
                    curlRequest.Add (new CurlPostPart ("file-name", rpcRequest.Attachment.FileName));
                    curlRequest.Add (new CurlPostPart ("md5", rpcRequest.Attachment.MD5));
                }
                else
                    uri = new Uri(Resolver.Resolve(rpcRequest));
            }
            catch (Exception ex)
            {
                // A failure to resolve the URL or set up the multipart post returns response,
                // which is still default(T) at this point.
                rpcError.SetException(ex.Message, JsonQueryErrorTypes.cnnr, Exceptions.CannotResolveRequest, requestString);
                return response;
            }

            var curlResponse = default(CurlPostResponse);

            // The native post runs with the resolver's timeout for this request but without the
            // cancellation token.
            if (curlRequest != default(CurlPost))
                curlResponse = await curlRequest.ProcessRequest(Resolver.RequestTimeOut(rpcRequest)).ConfigureAwait(false);


            HttpResponseMessage httpResponse = null;
            
            try
            {
                // HttpClient is used when no native post was made or the native post reported an
                // error. It posts the same content to the same URI.
                if (curlResponse == null || curlResponse.HasError() == true)
                {
                    using (var http = GetClient())
                    {
                        try
                        {
                            // The post is wrapped with the caller's token and the resolver's
                            // timeout. A TaskCanceledException and a TimeoutException both end as
                            // request_aborted with code 12.
                            httpResponse = await http.PostAsync(uri, content).WithCancellation(token).WithTimeout(Resolver.RequestTimeOut(rpcRequest)).ConfigureAwait(false);
                        }
                        catch (TaskCanceledException ex)
                        {
                            EH.Handle (ex, typeof(Client), GetExceptionPayload(rpcRequest));

                            rpcError.ErrorType = "request_aborted";
                            rpcError.Code = 12;
                            rpcError.Comment = "request aborted " + uri.ToString();
                            rpcError.Request = requestString;
                            rpcError.Payload = GetExceptionPayload(rpcRequest);

                            httpResponse = null;
                        }
                        catch (MaintenanceModeException ex)
                        {
                            // Maintenance mode is recorded as shdnd with the exception message
                            // and, unlike the two aborts, is not logged.
                            rpcError.ErrorType = JsonQueryErrorTypes.shdnd;
                            rpcError.Code = Exceptions.MaintenanceMode;
                            rpcError.Comment = ex.Message;
                            rpcError.Request = requestString;
                            rpcError.Payload = GetExceptionPayload(rpcRequest);

                            httpResponse = null;
                        }
                        catch (TimeoutException ex)
                        {
                            EH.Handle (ex, typeof(Client), GetExceptionPayload(rpcRequest));

                            // No T is built here. For example, a non-upload request that times out
                            // leaves httpResponse and curlResponse null, so contentType stays
                            // null. HandleResponse then returns default(T), and the null check
                            // below wraps this abort error in a new T.
                            rpcError.ErrorType = "request_aborted";
                            rpcError.Code = 12;
                            rpcError.Comment = "request aborted " + uri.ToString();
                            rpcError.Request = requestString;
                            rpcError.Payload = GetExceptionPayload(rpcRequest);

                            httpResponse = null;
                        }
                        catch (HttpRequestException ex)
                        {
                            rpcError.ErrorType = JsonQueryErrorTypes.nrrsp;
                            rpcError.Code = Exceptions.CannotReceiveAnswer;
                            rpcError.Comment = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                            rpcError.Request = requestString;
                            rpcError.Payload = GetExceptionPayload(rpcRequest);

                            // A T carrying the error is built at once, but httpResponse stays
                            // null, so this T is replaced below: by the decoded native body if one
                            // decodes, otherwise by a new T given rpcError.
                            response = new T();
                            response.SetError(rpcError);
                        }
                        catch (Exception ex)
                        {
                            rpcError.ErrorType = JsonQueryErrorTypes.nrrsp;
                            rpcError.Code = Exceptions.CannotReceiveAnswer;
                            rpcError.Comment = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                            rpcError.Request = requestString;
                            rpcError.Payload = GetExceptionPayload(rpcRequest);

                            response = new T();
                            response.SetError(rpcError);
                        }
                    }
                }

                string contentType = null;
                // The content type comes from the HTTP reply when there is one, else from the
                // native reply. With neither it stays null and HandleResponse returns default(T).
                if (httpResponse != null)
                {
                    if (httpResponse.Content.Headers.ContentType != null)
                        contentType = httpResponse.Content.Headers.ContentType.MediaType;

                    // A 503 without a content type is treated as text/html, which HandleResponse
                    // does not decode, so it ends as a no-answer error with the reason phrase.
                    if (contentType == null && httpResponse.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                        contentType = "text/html";
                }
                else
                    if (curlResponse != null)
                        contentType = curlResponse.ContentType;
                
                try
                {
                    response = await HandleResponse<T> (contentType, curlResponse, httpResponse, token).ConfigureAwait(false);


                    // A null result means an unknown content type or empty JSON, and it is turned
                    // into a no-answer error with the status line or reason phrase. If neither the
                    // native nor the HTTP response exists, rpcError already holds the post's own error.
                    if (response == null)
                    {
                        if (httpResponse == null && curlResponse != null)
                        {
                            rpcError.SetException (
                                curlResponse.GetStatusLine(),
                                JsonQueryErrorTypes.nrrsp,
                                Exceptions.CannotReceiveAnswer,
                                requestString
                            );
                        }
                        else if (httpResponse != null)
                        {
                            rpcError.SetException(
                                httpResponse.ReasonPhrase,
                                JsonQueryErrorTypes.nrrsp,
                                Exceptions.CannotReceiveAnswer,
                                requestString
                            );
                        }

                        response = new T();
                        response.SetError(rpcError);

                        return response;
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation while reading the body returns default(T), so the caller gets
                    // no response object and no error.
                    if (ex is TaskCanceledException)
                        return default(T);
                    
                    // Any other decoding failure, such as malformed JSON or a truncated binary
                    // body, becomes a badr error on a new T.
                    rpcError.SetException (ex, JsonQueryErrorTypes.badr);
                    
                    response = new T();
                    response.SetError(rpcError);
                    return response;
                }
            }
            finally
            {          
                // The content is disposed on every path out of this try, after both the native
                // post and the HTTP post have used it.
                if (content != null)
                    content.Dispose();
            }

            // A decoded response is returned as the server sent it. Any error inside it came from
            // the body itself.
            return response;
        }

        private static string GetExceptionPayload(RPCRequest rpcRequest)
        {
            var path = rpcRequest.Path;

            // These five paths give a null payload. Every other request is serialized to JSON for
            // the error record and for EH.Handle.
            if (path == PathInfo.SyncPostMessages ||
                path == PathInfo.UploadMediaInternal ||
                path == PathInfo.UploadSaveImageInternal ||
                path == PathInfo.SyncData ||
                path == PathInfo.UploadServerStatus)
                return null;

            return Json.ToNiceJson(rpcRequest);
        }
    }
}
