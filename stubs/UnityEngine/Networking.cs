// Stand-in for the Unity engine's web requests (UnityEngine.Networking): files under StreamingAssets
// are read; any other address answers with a connection error, as these machines have no network.
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : System.IDisposable
    {
        readonly string uri;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string uri) { this.uri = uri; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>
        /// Runs the whole request before returning, so the operation is already finished; Unity's
        /// web request runs asynchronously and completes in a later frame.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = uri.StartsWith("file://") ? uri.Substring(7) : uri;
            if (Path.GetFullPath(path).StartsWith(Application.streamingAssetsPath) && File.Exists(path))
                downloadHandler.text = File.ReadAllText(path);
            else
                error = "Cannot connect to destination host";
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Get(uri);
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest request) => request.error == null ? new Texture2D() : null;
    }
}
