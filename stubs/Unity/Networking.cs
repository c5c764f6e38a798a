// Stand-in for Unity's WWWForm and UnityEngine.Networking's UnityWebRequest (engine not rebuilt; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, byte[] data, string fileName, string mimeType)> _fields = new();
        private bool _multipart;

        public void AddField(string fieldName, string value) => _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _multipart = true;
            _fields.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        // urlencoded (UTF-8) while there is no binary data, multipart/form-data once there is.
        internal byte[] Encode(out string contentType)
        {
            var body = new MemoryStream();
            void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            if (!_multipart)
            {
                contentType = "application/x-www-form-urlencoded";
                for (int i = 0; i < _fields.Count; i++)
                    Write((i > 0 ? "&" : "") + Escape(Encoding.UTF8.GetBytes(_fields[i].name)) + "=" + Escape(_fields[i].data));
                return body.ToArray();
            }
            string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            foreach (var f in _fields)
            {
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Quote(f.name) + "\"");
                Write(f.fileName != null ? "; filename=\"" + Quote(f.fileName) + "\"\r\nContent-Type: " + f.mimeType + "\r\n\r\n" : "\r\n\r\n");
                body.Write(f.data, 0, f.data.Length);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            return body.ToArray();
        }

        private static string Quote(string s) => s.Replace("\"", "%22").Replace("\r", "%0D").Replace("\n", "%0A");

        private static string Escape(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                char c = (char)b;
                if (c < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' || c == '~'))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }

        internal void Finish() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly string _url;
        private readonly WWWForm _form;
        private UnityWebRequestAsyncOperation _operation;
        private volatile HttpWebRequest _http;
        private volatile bool _disposed;

        private UnityWebRequest(string url, WWWForm form)
        {
            _url = url;
            _form = form;
        }

        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => _operation != null && _operation.isDone;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest(url, form);

        // Starts the real POST on a worker thread; the operation is done on the main thread once it has finished.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent");
            _operation = new UnityWebRequestAsyncOperation();
            byte[] body = (_form ?? new WWWForm()).Encode(out string contentType);
            ThreadPool.QueueUserWorkItem(_ => Run(body, contentType));
            return _operation;
        }

        private void Run(byte[] body, string contentType)
        {
            Result r;
            string err = null;
            long code = 0;
            byte[] data = new byte[0];
            try
            {
                // The request keeps HttpWebRequest's default 100-second Timeout, so a slow server
                // ends as ConnectionError with "Request timeout". Unity's UnityWebRequest has no
                // timeout unless one is set.
                var http = (HttpWebRequest)WebRequest.Create(_url);
                http.Method = "POST";
                http.ContentType = contentType;
                http.ContentLength = body.Length;
                http.ServicePoint.Expect100Continue = false;
                http.ServicePoint.ConnectionLimit = 32;
                _http = http;
                if (_disposed)
                    http.Abort();
                using (Stream s = http.GetRequestStream())
                    s.Write(body, 0, body.Length);
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)http.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse protocolError)
                {
                    response = protocolError;
                }
                using (response)
                {
                    code = (long)response.StatusCode;
                    var ms = new MemoryStream();
                    response.GetResponseStream().CopyTo(ms);
                    data = ms.ToArray();
                    r = code >= 400 ? Result.ProtocolError : Result.Success;
                    if (code >= 400)
                        err = "HTTP/1.1 " + code + " " + response.StatusDescription;
                }
            }
            catch (WebException e)
            {
                r = Result.ConnectionError;
                err = e.Status switch
                {
                    WebExceptionStatus.ConnectFailure => "Cannot connect to destination host",
                    WebExceptionStatus.NameResolutionFailure => "Cannot resolve destination host",
                    WebExceptionStatus.Timeout => "Request timeout",
                    WebExceptionStatus.RequestCanceled => "Request aborted",
                    _ => e.Message,
                };
            }
            catch (Exception e)
            {
                r = Result.ConnectionError;
                err = e.Message;
            }
            result = r;
            error = err;
            responseCode = code;
            downloadHandler.data = data;
            _operation.Finish();
        }

        public void Dispose()
        {
            _disposed = true;
            _http?.Abort();
        }
    }
}
