// Stand-in for the Facebook SDK (Facebook.Unity, sign-in service, not rebuilt): login as a local
// account whose id and name come from a setting (FB.LocalAccountId and FB.LocalAccountName, which the
// host sets from its options), so two players on one machine can be two accounts; "/me" answers that
// id and name; logout.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        public static string LocalAccountId = "100001";
        public static string LocalAccountName = "Local Player";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// Calls onInitComplete at once and never calls onHideUnity; the real SDK initializes
        /// asynchronously and calls onHideUnity when its dialogs cover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            AccessToken.CurrentAccessToken = new AccessToken { UserId = LocalAccountId, Permissions = permissions };
            callback?.Invoke(new Result("{\"user_id\":\"" + LocalAccountId + "\"}", new Dictionary<string, object> { { "user_id", LocalAccountId } }));
        }

        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        /// <summary>
        /// Only paths starting with "/me" succeed, and they always give id and name whatever fields
        /// are asked for; the real SDK sends every query to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (!IsLoggedIn || !query.StartsWith("/me"))
            {
                callback?.Invoke(new Result("", new Dictionary<string, object>(), "Graph request failed: " + query));
                return;
            }
            var answer = new Dictionary<string, object> { { "id", LocalAccountId }, { "name", LocalAccountName } };
            callback?.Invoke(new Result(Newtonsoft.Json.JsonConvert.SerializeObject(answer), answer));
        }

        public static void ActivateApp() { }

        class Result : ILoginResult, IGraphResult
        {
            public string Error { get; }
            public string RawResult { get; }
            public IDictionary<string, object> ResultDictionary { get; }
            public Result(string raw, IDictionary<string, object> values, string error = null) { RawResult = raw; ResultDictionary = values; Error = error; }
        }
    }
}
