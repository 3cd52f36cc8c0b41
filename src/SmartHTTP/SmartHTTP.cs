/*
 * Wraps a UnityWebRequest as an IEnumerator so a coroutine can step it. GET or POST builds the
 * request with language, version, platform, device and session headers, and MoveNext sends it once
 * and then waits for it to finish. When the send completes, the body is parsed as JSON, and the
 * envelope's "code" picks the success callback, the inner-failure callback or the outer failure
 * callback. SmartHTTPManager holds a pending list and a worker count, and a finished request
 * lowers that count when a manager was set through SetManager.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace SmartHTTP
{
    /// <summary>
    /// Smart HTTP manager
    /// </summary>
    public class SmartHTTPManager
    {
        /// <summary>
        /// Used as the starting capacity of pending_workers.
        /// </summary>
        private static int MAX_CURRENT_WORKING_REQUEST = 5;

        private int current_worker_count;

        public List<SmartHTTP> pending_workers;

        public SmartHTTPManager()
        {
            pending_workers = new List<SmartHTTP>(MAX_CURRENT_WORKING_REQUEST);
        }

        /// <summary>
        /// Call this method when a http request finished.
        ///
        /// IMPORTANT: always call this method in a single SmartHTTP instance otherwise it will end up fucking up the count.
        /// </summary>
        public void DecreaseWorkerCount()
        {
            // MoveNext calls this once for each request that has a manager, right after the
            // response is handled.
            current_worker_count--;
        }

        public void IncreaseWorkerCount()
        {
            current_worker_count++;
        }
    }

    /// <summary>
    /// SmartHTTP wrapper class
    /// </summary>
    public class SmartHTTP : IEnumerator
    {
        // Call back delegate for success processing
        public delegate void SMART_HTTP_ON_SUCC(JsonData data);

        // Call back delegate for fail processing
        public delegate void SMART_HTTP_ON_FAIL(long code);

        private UnityWebRequest request;

        private AsyncOperation operation;

        /// <summary>
        /// Lifecycle: 0 means built but not started, 1 means doWork was called and the request may
        /// be sent, and 2 means the response was handled and the request disposed.
        /// </summary>
        private int status;

        private SMART_HTTP_ON_SUCC on_succ;

        private SMART_HTTP_ON_FAIL on_fail;

        private SMART_HTTP_ON_FAIL on_fail_inner;

        private SmartHTTPManager theManager;

        /// <summary>
        /// When this is set, GET and POST return null instead of a request, so callers must handle
        /// a null result.
        /// </summary>
        public static bool __ENCOUNTER_FATAL_ERROR = false;

        public SmartHTTP(string url, string method, SMART_HTTP_ON_SUCC on_succ, SMART_HTTP_ON_FAIL on_fail,
            SMART_HTTP_ON_FAIL on_fail_inner, string server_token, byte[] body)
        {
            this.status = 0;
            this.request = new UnityWebRequest(url, method);
            // UnityWebRequest.timeout is measured in seconds, so the request is aborted if it has
            // not completed after 30 seconds.
            request.timeout = 30;
            this.operation = null;
            if (method == UnityWebRequest.kHttpVerbPOST)
            {
                UploadHandler uploader = new UploadHandlerRaw(body);
                uploader.contentType = "application/json";
                // Turns off the Expect: 100-continue handshake so the JSON body is sent together
                // with the headers.
                request.useHttpContinue = false;
                request.uploadHandler = uploader;
            }

            // The log prints *** for any non-empty token, so the token value itself never reaches
            // the log.
            string masked_token = string.IsNullOrEmpty(server_token) ? string.Empty : "***";
            // SystemInfo.deviceModel is read inside try blocks; if reading it throws, both the log
            // line and the Platform header fall back to "Unknown".
            try
            {
                Debug.Log("URL：" + url + "\r\nMethod：" + method + "\r\nAuthorization：" + masked_token + "\r\nLanguage：" + LanguageMgr.manager.currentLang
                 + "\r\nVersion：" + Application.version + "\r\nPlatform：" + SystemInfo.deviceModel + "/" + Util.GetPlatformID() + "\r\n");
            }
            catch (Exception)
            {
                Debug.Log("URL：" + url + "\r\nMethod：" + method + "\r\nAuthorization：" + masked_token + "\r\nLanguage：" + LanguageMgr.manager.currentLang
                 + "\r\nVersion：" + Application.version + "\r\nPlatform：Unknown/" + Util.GetPlatformID() + "\r\n");
            }
            request.SetRequestHeader("Language", LanguageMgr.manager.currentLang);
            request.SetRequestHeader("Version", Application.version);
            try
            {
                request.SetRequestHeader("Platform", SystemInfo.deviceModel + "/" + Util.GetPlatformID());
            }
            catch (Exception)
            {
                request.SetRequestHeader("Platform", "Unknown /" + Util.GetPlatformID());
            }
            request.SetRequestHeader("Content-type", "application/json");
            request.SetRequestHeader("DeviceId", Util.GetDeviceUUID());
            request.SetRequestHeader("SessionId", Util.GetSessionUUID());
            request.downloadHandler = new DownloadHandlerBuffer();
            this.on_succ = on_succ;
            // Wrapping the caller's callback lets process_request call on_fail without a null
            // check, because a null callback becomes a no-op. on_fail_inner is kept as given and
            // is checked before each call.
            this.on_fail = (long code) => { if (on_fail != null) on_fail(code); };
            this.on_fail_inner = on_fail_inner;
        }

        public SmartHTTP doWork()
        {
            // Calling doWork again has no effect; only the first call on a fresh request moves
            // status from 0 to 1.
            if (this.status != 0)
            {
                return this;
            }
            this.status = 1;
            return this;
        }

        public void SetManager(SmartHTTPManager man)
        {
            this.theManager = man;
        }

        private void process_request()
        {
            // Transport errors and any HTTP status other than 200 go straight to on_fail with the
            // HTTP code. Before that, the URL, the method and, for POST, the sent body are
            // reported.
            if (this.request.isError || this.request.responseCode != 200)
            {
                Debug.LogError("HTTP responsed with non-200 code or is error, isError : " + this.request.isError + " code: " + this.request.responseCode);
                if (this.request.uploadHandler != null)
                {
                    ErrorReporter.SendReport(this.request.url, this.request.method, "Response is Error or response code is non-200", Encoding.UTF8.GetString(this.request.uploadHandler.data), 1);
                }
                else
                {
                    ErrorReporter.SendReport(this.request.url, this.request.method, "Response is Error or response code is non-200", string.Empty, 1);
                }
                this.on_fail(this.request.responseCode);
                return;
            }

            try
            {
                JsonData req = JsonMapper.ToObject(Encoding.UTF8.GetString(this.request.downloadHandler.data));
                // The envelope's "code" is separate from the HTTP status. For example, HTTP 200
                // with a code of 401 reaches on_fail_inner(401), not on_fail.
                int code = (int)req["code"];
                if (code == 200)
                {
                    if (req.Keys.Contains("data") && this.on_succ != null)
                    {
                        this.on_succ(req["data"]);
                    }
                    else
                    {
                        if (this.on_succ != null)
                        {
                            // When there is no "data" key, success is still signalled, with an
                            // empty string converted implicitly to JsonData.
                            this.on_succ(string.Empty);
                        }
                    }
                }
                else
                {
                    if (this.on_fail_inner != null)
                    {
                        this.on_fail_inner(code);
                    }
                }
            }
            catch (Exception e)
            {
                // Any throw in the try block is reported and turned into on_fail(-1). This
                // includes a body that is not JSON, a missing "code" key, or an exception thrown
                // by on_succ or on_fail_inner.
                Debug.LogError(e);
                if (this.request.uploadHandler != null)
                {
                    ErrorReporter.SendReport(this.request.url, this.request.method, e.StackTrace, Encoding.UTF8.GetString(this.request.uploadHandler.data), 1);
                }
                else
                {
                    ErrorReporter.SendReport(this.request.url, this.request.method, e.StackTrace, string.Empty, 1);
                }
                this.on_fail(-1);
            }
        }

        public void Close()
        {
            if (this.request != null)
            {
                this.request.Dispose();
            }
        }

        public object Current
        {
            get
            {
                return this.request;
            }
        }

        /// <summary>
        /// Left empty: a finished SmartHTTP cannot be run again.
        /// </summary>
        public void Reset()
        { }

        public bool MoveNext()
        {
            // Sending waits for the first MoveNext after doWork, so building a request does not
            // start any network traffic.
            if (this.status == 1 && this.operation == null)
            {
                this.operation = this.request.Send();
            }

            // A status of 0 short-circuits before operation is read, so an unstarted request keeps
            // yielding true without sending.
            if (this.status == 0 || !this.operation.isDone)
            {
                return true;
            }
            else if (this.status == 2)
            {
                return false;
            }

            // Setting status to 2 before handling the response lets later calls return false
            // through the status 2 branch, so the callbacks and the count change happen only once.
            this.status = 2;
            this.process_request();
            if (this.theManager != null)
            {
                this.theManager.DecreaseWorkerCount();
            }
            this.Close();
            return false;
        }

        public static SmartHTTP GET(string url, string server_token, SMART_HTTP_ON_SUCC on_succ, SMART_HTTP_ON_FAIL on_fail, SMART_HTTP_ON_FAIL on_fail_inner = null)
        {
            if (__ENCOUNTER_FATAL_ERROR)
            {
                return null;
            }

            // If no inner handler is given, envelope error codes also go to on_fail, so that one
            // callback receives both HTTP codes and server codes.
            if (on_fail_inner == null)
            {
                on_fail_inner = on_fail;
            }

            return new SmartHTTP(url, UnityWebRequest.kHttpVerbGET, on_succ, on_fail, on_fail_inner,
                server_token, null).doWork();
        }

        public static SmartHTTP POST(string url, string server_token, byte[] body, SMART_HTTP_ON_SUCC on_succ, SMART_HTTP_ON_FAIL on_fail, SMART_HTTP_ON_FAIL on_fail_inner = null)
        {
            if (__ENCOUNTER_FATAL_ERROR)
            {
                return null;
            }

            if (on_fail_inner == null)
            {
                on_fail_inner = on_fail;
            }

            return new SmartHTTP(url, UnityWebRequest.kHttpVerbPOST, on_succ, on_fail, on_fail_inner,
                server_token, body).doWork();
        }
    }
}
