// Stand-in for UnityEngine Networking and Ping: no host is ever reached, so a request ends at once with a network error and a ping never answers.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest
    {
        public bool isNetworkError { get; private set; }

        public bool isHttpError { get; private set; }

        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest();
        }

        public AsyncOperation SendWebRequest()
        {
            isNetworkError = true;
            error = "Cannot resolve destination host";
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    public sealed class Ping
    {
        public Ping(string address)
        {
        }

        public bool isDone
        {
            get { return false; }
        }

        public int time
        {
            get { return -1; }
        }

        public void DestroyPing()
        {
        }
    }
}
