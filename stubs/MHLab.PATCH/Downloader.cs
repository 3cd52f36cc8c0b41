// Stand-in for the MHLab.PATCH patcher library (HTTP downloader): a small working patcher, not the real library.
using System;
using System.IO;
using System.Net;
using System.Threading;
using MHLab.PATCH.Settings;

namespace MHLab.PATCH.Downloader
{
    public class DownloadEventArgs : EventArgs
    {
        public readonly long CurrentFileSize, TotalFileSize;
        public readonly int PercentDone;

        public DownloadEventArgs(long current, long total)
        {
            CurrentFileSize = current;
            TotalFileSize = total;
            PercentDone = total > 0 ? (int)(current * 100 / total) : 0;
        }
    }

    public class FileDownloader
    {
        // One transfer at a time: a cancelled one ends its last write before the next starts.
        static readonly object s_transferLock = new object();

        public event EventHandler<DownloadEventArgs> ProgressChanged;
        public event EventHandler DownloadComplete;
        // A failed transfer, reported once; Download then returns normally.
        public event Action<Exception> OnException;
        // Stops the transfer after its current read, raising no event.
        public volatile bool Cancel;

        internal static HttpWebRequest CreateRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = request.ReadWriteTimeout = 30000;
            if (SettingsManager.ENABLE_FTP)
            {
                request.Credentials = new NetworkCredential(SettingsManager.FTP_USERNAME, SettingsManager.FTP_PASSWORD);
            }
            return request;
        }

        // Fetches url into folder/fileName, resuming from the length already on disk.
        public void Download(string url, string folder, string fileName)
        {
            bool complete;
            try
            {
                Directory.CreateDirectory(folder);
                lock (s_transferLock)
                {
                    complete = !Cancel && Transfer(url, Path.Combine(folder, fileName));
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                if (!Cancel)
                {
                    OnException?.Invoke(ex);
                }
                return;
            }
            if (complete)
            {
                DownloadComplete?.Invoke(this, EventArgs.Empty);
            }
        }

        bool Transfer(string url, string path)
        {
            long current = File.Exists(path) ? new FileInfo(path).Length : 0;
            HttpWebRequest request = CreateRequest(url);
            if (current > 0)
            {
                request.AddRange(current);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // Whole when the file on disk has the remote length, else wrong: dropped.
                long size = Total(ex.Response.Headers["Content-Range"]);
                ex.Response.Close();
                if (size != current)
                {
                    File.Delete(path);
                    throw;
                }
                ProgressChanged?.Invoke(this, new DownloadEventArgs(current, current));
                return true;
            }
            using (response)
            using (Stream input = response.GetResponseStream())
            {
                bool resumed = response.StatusCode == HttpStatusCode.PartialContent;
                long total = resumed ? Total(response.Headers["Content-Range"]) : response.ContentLength;
                current = resumed ? current : 0;
                byte[] buffer = new byte[64 * 1024];
                using (FileStream output = new FileStream(path, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    int read;
                    while (!Cancel && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        current += read;
                        ProgressChanged?.Invoke(this, new DownloadEventArgs(current, Math.Max(total, current)));
                    }
                }
                if (!Cancel && total >= 0 && current != total)
                {
                    throw new WebException("The connection closed at " + current + " of " + total + " bytes", WebExceptionStatus.ConnectionClosed);
                }
                return !Cancel;
            }
        }

        // "bytes 1-2/500" or "bytes */500" -> 500.
        static long Total(string contentRange)
        {
            long total;
            int slash = contentRange == null ? -1 : contentRange.LastIndexOf('/');
            return slash >= 0 && long.TryParse(contentRange.Substring(slash + 1), out total) ? total : -1;
        }
    }
}
