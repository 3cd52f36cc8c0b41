// Stand-in for Unity's web requests (UnityEngine.Networking): HttpWebRequest on a background thread,
// for a plain player running the launcher's scripts under Mono; not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private volatile bool done;

        public bool isDone
        {
            get { return done; }
            internal set { done = value; }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public string contentType;

        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; protected set; }

        internal abstract void Receive(byte[] body);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        internal override void Receive(byte[] body)
        {
            data = body;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public string url;
        public string method;
        public int timeout;
        public bool useHttpContinue = true;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        private readonly List<string[]> headers = new List<string[]>();
        private volatile HttpWebRequest running;
        private AsyncOperation operation;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        // No answer at all (refused, timed out, a header refused...).
        public bool isError { get; private set; }

        // The HTTP status, 4xx and 5xx included; 0 without an answer.
        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new[] { name, value });
        }

        public AsyncOperation Send()
        {
            operation = new AsyncOperation();
            new Thread(Exchange) { IsBackground = true }.Start();
            return operation;
        }

        private void Exchange()
        {
            try
            {
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)Request().GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    MemoryStream body = new MemoryStream();
                    response.GetResponseStream().CopyTo(body);
                    downloadHandler?.Receive(body.ToArray());
                    responseCode = (long)response.StatusCode;
                }
            }
            catch (Exception)
            {
                isError = true;
            }
            running = null;
            operation.isDone = true;
        }

        private HttpWebRequest Request()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            running = request;
            request.Method = method;
            request.Timeout = request.ReadWriteTimeout = timeout > 0 ? timeout * 1000 : Timeout.Infinite;
            request.ServicePoint.Expect100Continue = useHttpContinue;
            request.ContentType = uploadHandler?.contentType;
            foreach (string[] header in headers)
            {
                if (string.Equals(header[0], "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.ContentType = header[1];
                }
                else
                {
                    request.Headers[header[0]] = header[1];
                }
            }
            if (uploadHandler?.data != null)
            {
                request.ContentLength = uploadHandler.data.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                }
            }
            return request;
        }

        // An exchange still under way fails as a transport error.
        public void Dispose()
        {
            running?.Abort();
        }
    }
}
