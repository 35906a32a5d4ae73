// Stand-in for the Facebook Unity SDK: every dialog is shown through the FB.Dialog hook and answered by a person.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }

        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class Result : ILoginResult, IShareResult, IAppRequestResult
    {
        public string Error { get; set; }

        public bool Cancelled { get; set; }

        public string RawResult { get; set; }

        public string PostId { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }

        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        private const string userId = "100000000000001";
        private static int lastId;

        /// <summary>
        /// Stand-in only: shows a dialog, given a one-line description, and returns the person's
        /// answer line. Null or "cancel" cancels; with no hook every dialog is cancelled.
        /// </summary>
        public static Func<string, string> Dialog;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onHideUnity is kept by the real SDK for web canvases only; on mobile it is never called.
            IsInitialized = true;
            if (onInitComplete != null)
            {
                // The callback runs at once, before Init returns; the SDK calls it only after its
                // asynchronous setup ends.
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            // Only logs; the SDK's ActivateApp sends an app activation event to Facebook.
            UnityEngine.Debug.Log("Facebook: app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result = Show("Facebook login");
            if (!result.Cancelled)
            {
                List<string> granted = permissions == null ? new List<string>() : permissions.ToList();
                // Every requested permission counts as granted, whereas the SDK's token holds only
                // what the person actually allowed; the user id is fixed.
                AccessToken.CurrentAccessToken = new AccessToken { UserId = userId, Permissions = granted };
                result.RawResult = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "user_id", userId },
                    { "permissions", string.Join(",", granted) }
                });
            }
            Answer(callback, result);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            // No post is made, and every argument but link, which only goes into the dialog text,
            // is ignored.
            Result result = Show("Facebook feed share: " + link);
            if (!result.Cancelled)
            {
                result.PostId = userId + "_" + NextId();
                result.RawResult = JsonSerializer.Serialize(new Dictionary<string, string> { { "id", result.PostId } });
            }
            Answer(callback, result);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // The recipient and filter arguments are ignored; the recipients are whatever ids the
            // person types.
            Result result = Show("Facebook app request: " + message);
            if (!result.Cancelled)
            {
                // The answer is the comma-separated ids of the friends picked.
                IEnumerable<string> ids = result.RawResult.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0);
                result.RawResult = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "request", NextId() },
                    { "to", string.Join(",", ids) }
                });
            }
            Answer(callback, result);
        }

        /// <summary>
        /// Asks the hook; a result that is not cancelled holds the answer line in RawResult.
        /// </summary>
        private static Result Show(string description)
        {
            string answer = Dialog == null ? null : Dialog(description);
            if (answer == null || answer.Trim() == "cancel")
            {
                return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
            }
            return new Result { RawResult = answer };
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                callback(result);
            }
        }

        private static string NextId()
        {
            lastId++;
            return (1000000000 + lastId).ToString(CultureInfo.InvariantCulture);
        }
    }
}
