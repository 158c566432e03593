/*
 * Wraps curl transfers for downloads and multipart posts. CurlDownload and CurlPost each create a
 * Curl instance per call and forward their Uri to it. CurlDownload turns a null reply into a
 * failed result, while CurlPost.ProcessRequest passes Curl.Post's reply through unchanged, null
 * included. CurlDownloadResult and CurlPostResponse carry the curl result code and the returned
 * bytes. Their HasError checks look only at that code and, for downloads, at whether data arrived.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace telvelio.system
{
    public class CurlDownloadResult
    {
        public CurlDownloadResult(int code, byte[] data)
        {
            // The int is cast without a range check, so a code missing from CurlResult is kept as
            // its raw number.
            CurlCode = (CurlResult)code;
            ResponseData = data;
        }

        public CurlResult CurlCode { get; private set; }

        public byte[] ResponseData { get; private set; }

        public bool IsSuccessDownload
        {
            get { return CurlCode == CurlResult.Ok && ResponseData != null; }
        }

        /// <summary>
        /// This is the curl result code read back as a number, not an HTTP status.
        /// </summary>
        public int StatusCode
        {
            get { return (int)CurlCode; }
        }

        public byte[] Data
        {
            get { return ResponseData; }
        }

        public bool HasError()
        {
            return !IsSuccessDownload;
        }
    }

    /// <summary>
    /// Download through Curl; without curl (Curl.Download gives null) the result is a failed one.
    /// </summary>
    public class CurlDownload
    {
        private Uri uri;

        public CurlDownload(Uri uri)
        {
            this.uri = uri;
        }

        public async Task<CurlDownloadResult> Send()
        {
            // Send therefore never yields null; a missing result reads as TimeOut with HasError
            // true.
            return await new Curl().Download(uri).ConfigureAwait(false) ?? new CurlDownloadResult((int)CurlResult.TimeOut, null);
        }
    }

    /// <summary>
    /// One part of a multipart post: a named value, or named data with its file name and type.
    /// </summary>
    public class CurlPostPart
    {
        public string Name, Value, FileName, ContentType;
        public byte[] Data;

        /// <summary>
        /// A data part leaves Value null, and a value part leaves Data, FileName and ContentType
        /// null.
        /// </summary>
        public CurlPostPart(string name, byte[] data, string fileName, string contentType)
        {
            Name = name;
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public CurlPostPart(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class CurlPost : IDisposable
    {
        public const int CURL_MIME_ENCODER_MULTIPART = 1;

        private Uri uri;
        /// <summary>
        /// Holds HttpContent and CurlPostPart objects together in the order they were added.
        /// </summary>
        private List<object> parts = new List<object>();

        public CurlPost()
        {
        }

        public CurlPost(Uri uri, int encoder)
        {
            this.uri = uri;
        }

        public void Add(HttpContent content)
        {
            parts.Add(content);
        }

        public void Add(CurlPostPart part)
        {
            parts.Add(part);
        }

        /// <summary>
        /// Posts through Curl; null when curl is not there.
        /// </summary>
        public Task<CurlPostResponse> ProcessRequest(TimeSpan timeout)
        {
            // The timeout is cut to whole seconds: 2.9 seconds becomes 2, and anything under one
            // second becomes 0.
            return new Curl { TimeOut = (int)timeout.TotalSeconds }.Post(this, uri);
        }

        public string[] Headers
        {
            get
            {
                return null;
            }
        }

        public string ContentFile
        {
            get
            {
                return null;
            }
        }

        public Task<bool> Init(HttpContent content)
        {
            return Task.FromResult(false);
        }

        public bool Valid
        {
            get
            {
                return false;
            }
        }

        public void AddHeader(string header)
        {
            return;
        }

        public void Dispose()
        {
            return;
        }
    }

    public class CurlPostResponse
    {
        public CurlPostResponse(int code, byte[] stdout, byte[] stderr)
        {

        }

        public CurlResult CurlCode { get; private set; }

        public string CurlCodeString
        {
            // Enum.GetName gives null for a value not defined in CurlResult, and that null becomes
            // an empty string here.
            get { return Enum.GetName(typeof(CurlResult), CurlCode) ?? string.Empty; }
        }

        public HttpStatusCode StatusCode { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public byte[] ResponseData { get; private set; }

        public string ResponseDataString
        {
            get
            {
                return null;
            }
        }

        public string ResponseStatuString
        {
            get
            {
                return null;
            }
        }

        public string ContentType
        {
            // Returns null when Headers is null or has no entry under the "Content-Type" key.
            get { return Headers != null && Headers.ContainsKey("Content-Type") ? Headers["Content-Type"] : null; }
        }

        /// <summary>
        /// Looks only at the curl code, so a transfer that completed with an HTTP error status
        /// still reports no error.
        /// </summary>
        public bool HasError()
        {
            return CurlCode != CurlResult.Ok;
        }

        public string GetStatusLine()
        {
            return ResponseStatuString;
        }

        public void ThrowOnCurlError(string text = "CurlPostResult failed")
        {
            if (CurlCode != CurlResult.Ok)
            {
                // The message holds the given text with the code's name on the first line, then
                // the status line, then the response text.
                throw new Exception(string.Format("{0} {1}\n{2}\n{3}", text, Enum.GetName(typeof(CurlResult), CurlCode), ResponseStatuString, ResponseDataString));
            }
        }
    }

    public class Curl
    {
        public static bool Installed { get; private set; }

        static Curl()
        {
            Installed = false;
        }

        /// <summary>
        /// Limits for the transfers of this instance.
        /// </summary>
        public int TimeOut = 5; // seconds
        /// <summary>
        /// 1024 * 1024 bytes, which is 1,048,576.
        /// </summary>
        public int MaxFileSize = 1024 * 1024 * 1; // 1 MByte
        public int MaxRedirects = 3;
        public string UserAgent = string.Empty;

        public Curl()
        {
        }

        public Task<CurlDownloadResult> Download(Uri uri, Dictionary<string, string> headers = null)
        {
            return Task.FromResult((CurlDownloadResult)null);
        }

        public Task<CurlPostResponse> Post(CurlPost postData, Uri uri)
        {
            return Task.FromResult((CurlPostResponse)null);
        }
    }
}
