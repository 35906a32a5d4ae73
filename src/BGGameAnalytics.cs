/*
 * Sends gameplay analytics as GameAnalytics design events through a singleton that survives scene
 * loads. Each Log method appends its argument to a prefix constant that ends in a colon, then
 * sends the resulting id with a value that is mostly 1, so each call counts one occurrence. The
 * public constants are the suffix values callers pass in, such as ad results, rate-us answers and
 * a boost type. LogSceneTime and LogAdWatched are the methods that send a meaningful value instead
 * of 1.
 */
using UnityEngine;

public class BGGameAnalytics : MonoBehaviour
{
    /// <summary>
    /// The trailing colon makes the appended argument the next level of the event id; for example,
    /// LogLevelStart(3) sends "EVENT_LEVEL_START:3".
    /// </summary>
    private const string EVENT_LEVEL_START = "EVENT_LEVEL_START:";
    private const string EVENT_LEVEL_END = "EVENT_LEVEL_END:";
    public const string EVENT_LEVEL_HEALTH = "EVENT_LEVEL_HEALTH:";
    public const string EVENT_LEVEL_DAMAGE = "EVENT_LEVEL_DAMAGE:";

    private const string EVENT_WAR_START = "EVENT_WAR_START:";
    private const string EVENT_WAR_END = "EVENT_WAR_END:";

    private const string EVENT_BOSS_WIN = "EVENT_BOSS_WIN:";
    private const string EVENT_BOSS_LOSE = "EVENT_BOSS_LOSE:";

    public const string EVENT_SWITCH_SCENE = "EVENT_SWITCH_SCENE:";
    public const string EVENT_SCENE_TIME = "EVENT_SCENE_TIME:";
    public const string EVENT_SELECT_BRANCH = "EVENT_SELECT_BRANCH:";
    public const string EVENT_BOOST_CLICK = "EVENT_BOOST_CLICK:";
    public const string EVENT_WATCH_AD = "EVENT_WATCH_AD:";
    public const string EVENT_INVITE_FRIENDS = "EVENT_INVITE_FRIENDS:";
    public const string EVENT_RATE_US = "EVENT_RATE_US:";

    private const string EVENT_TUTORIAL_START = "EVENT_TUTORIAL_START:";

    /// <summary>
    /// Suffixes passed to LogWatchAd.
    /// </summary>
    public const string WATCH_AD_RESULT_WATCH = "WATCH";
    public const string WATCH_AD_RESULT_CLOSE = "CLOSE";

    /// <summary>
    /// Has no colon because it is the whole event id in LogAdWatched, with the count sent as the
    /// value.
    /// </summary>
    public const string WATCH_AD = "WATCH_AD";

    public const string BOOST_TYPE_DRONE = "BOOST_DRONE";

    /// <summary>
    /// Suffixes passed to LogRateUs.
    /// </summary>
    public const string RATE_US_RATED = "RATED";
    public const string RATE_US_REMIND = "REMIND";
    public const string RATE_US_DECLINED = "DECLINED";

    public static BGGameAnalytics Instance { get; private set; }

    void Awake()
    {
        // Extra copies destroy themselves, so only the first instance handles logging.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    /// <summary>
    /// Has an empty body; the Log methods call the SDK directly.
    /// </summary>
    public void Init()
    {
        
    }

    public void LogTutorialStart(string tutorialId)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_TUTORIAL_START + tutorialId, 1);
    }

    public void LogLevelStart(int level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_LEVEL_START + level, 1);
    }

    public void LogLevelEnd(int level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_LEVEL_END + level, 1);
    }

    public void LogLevelHealth(int level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_LEVEL_HEALTH + level, 1);
    }

    public void LogLevelDamage(int level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_LEVEL_DAMAGE + level, 1);
    }

    public void LogWarStart(string level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_WAR_START + level, 1);
    }

    public void LogWarEnd(string level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_WAR_END + level, 1);
    }

    public void LogBossWin(string level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_BOSS_WIN + level, 1);
    }

    public void LogBossLose(string level)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_BOSS_LOSE + level, 1);
    }

    public void LogSwitchScene(string sceneName)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_SWITCH_SCENE + sceneName, 1);
    }

    /// <summary>
    /// Sends the elapsed time as the event value. For example, LogSceneTime("War", 42.5f) sends
    /// "EVENT_SCENE_TIME:War" with value 42.5, so durations can be aggregated per scene.
    /// </summary>
    public void LogSceneTime(string sceneName, float time)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_SCENE_TIME + sceneName, time);
    }

    public void LogSelectBranch(string branchName)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_SELECT_BRANCH + branchName, 1);
    }

    public void LogBoostClick(string boostName)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_BOOST_CLICK + boostName, 1);
    }

    public void LogWatchAd(string result)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_WATCH_AD + result, 1);
    }

    /// <summary>
    /// Increments the shared counter on GameRoot before sending it, so the n-th counted ad reports
    /// n. GameRoot.Instance must already exist.
    /// </summary>
    public void LogAdWatched()
    {
        GameRoot.Instance.watchAdCount += 1;
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(WATCH_AD, GameRoot.Instance.watchAdCount);
    }

    /// <summary>
    /// The float is turned into text inside the id, so 3f produces "EVENT_INVITE_FRIENDS:3".
    /// </summary>
    public void LogInviteFriends(float friendCount)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_INVITE_FRIENDS + friendCount, 1);
    }

    public void LogRateUs(string result)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(EVENT_RATE_US + result, 1);
    }
}
