// Stand-in for the GameAnalytics Unity SDK: sends nothing, logs each design event.
using System.Globalization;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName, float eventValue)
        {
            UnityEngine.Debug.Log("GameAnalytics: " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
        }
    }
}
