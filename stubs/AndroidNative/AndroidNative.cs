// Stand-in for Stan's Assets Android Native (Google Play services, sharing, notifications): connects at once and logs each call.
using System;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get { return instance ?? (instance = new T()); }
        }
    }
}

public enum GPConnectionState
{
    STATE_DISCONNECTED,
    STATE_CONNECTED
}

public class GooglePlayConnectionResult
{
    public bool IsSuccess { get; internal set; }
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public static GPConnectionState State { get; private set; }

    /// <summary>
    /// Unlike the real plugin, which signs in to Google Play services and reports the result later
    /// (success or failure), this stub sets the state to connected and reports success within the
    /// call.
    /// </summary>
    public void Connect()
    {
        Debug.Log("GooglePlay: connected");
        State = GPConnectionState.STATE_CONNECTED;
        if (ActionConnectionResultReceived != null)
        {
            ActionConnectionResultReceived(new GooglePlayConnectionResult { IsSuccess = true });
        }
    }
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    public void UnlockAchievementById(string achievementId)
    {
        Debug.Log("GooglePlay: achievement " + achievementId + " unlocked");
    }

    public void ShowAchievementsUI()
    {
        Debug.Log("GooglePlay: achievements shown");
    }
}

public static class AndroidSocialGate
{
    public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern = "")
    {
        Debug.Log("GooglePlay: share \"" + caption + "\": " + AndroidNotificationManager.OneLine(message));
    }
}

public static class AndroidNativeUtility
{
    public static void OpenAppRatingPage(string url)
    {
        Debug.Log("GooglePlay: rating page " + url);
    }
}

public class AndroidNotificationManager : SA.Common.Pattern.Singleton<AndroidNotificationManager>
{
    private int lastId;

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        lastId++;
        Debug.Log("GooglePlay: notification in " + seconds + " s: " + title + ": " + OneLine(message));
        return lastId;
    }

    public void CancelAllLocalNotifications()
    {
        Debug.Log("GooglePlay: notifications cancelled");
    }

    public void ShowToastNotification(string text, int duration)
    {
        Debug.Log("GooglePlay: toast " + OneLine(text));
    }

    /// <summary>
    /// Writes line breaks as \n, so each call logs one line.
    /// </summary>
    internal static string OneLine(string text)
    {
        return text == null ? "" : text.Replace("\r", "").Replace("\n", "\\n");
    }
}
