// Stand-in for Unity's UnityEngine.Networking web requests. Nothing is sent anywhere: as Unity with
// no network, SendWebRequest completes on the next frame with a connection error.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(m_Data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler
    {
        internal byte[] m_Data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() : base(_ => true) { }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, "POST")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")),
            };

        /// <summary>
        /// Headers are only stored in this stub, and nothing reads them, unlike Unity, which sends
        /// them with the request.
        /// </summary>
        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            op.m_Step = _ =>
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
                return true;
            };
            return op;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, whose Dispose releases the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }
}
