/*
 * Wraps Google Play Games, Android sharing, rating and notification calls behind one object that
 * persists across scenes. Awake keeps the first instance and destroys later copies. Init starts
 * the Play connection, and the achievement calls do nothing unless that connection is in the
 * connected state at the moment of the call. Sharing, rating and notifications go straight to the
 * Android native plugin with fixed titles and texts, and need no connection.
 */
using SA.Common.Pattern;
using UnityEngine;

public class BGPlayServices : MonoBehaviour {
	/// <summary>
	/// Ids of the fifteen achievements, mapped in order to levels 0 through 14 by
	/// UnlockAchievementByLevel.
	/// </summary>
	public const string achievement_01 = "YOUR_ACHIEVEMENT_ID_01";
	public const string achievement_02 = "YOUR_ACHIEVEMENT_ID_02";
	public const string achievement_03 = "YOUR_ACHIEVEMENT_ID_03";
	public const string achievement_04 = "YOUR_ACHIEVEMENT_ID_04";
	public const string achievement_05 = "YOUR_ACHIEVEMENT_ID_05";
	public const string achievement_06 = "YOUR_ACHIEVEMENT_ID_06";
	public const string achievement_07 = "YOUR_ACHIEVEMENT_ID_07";
	public const string achievement_08 = "YOUR_ACHIEVEMENT_ID_08";
	public const string achievement_09 = "YOUR_ACHIEVEMENT_ID_09";
	public const string achievement_10 = "YOUR_ACHIEVEMENT_ID_10";
	public const string achievement_11 = "YOUR_ACHIEVEMENT_ID_11";
	public const string achievement_12 = "YOUR_ACHIEVEMENT_ID_12";
	public const string achievement_13 = "YOUR_ACHIEVEMENT_ID_13";
	public const string achievement_14 = "YOUR_ACHIEVEMENT_ID_14";
	public const string achievement_15 = "YOUR_ACHIEVEMENT_ID_15";

	private const string rateUsUrl = "market://details?id=kz.obvitra.games.tapevolution";

	private int loginOnce = 0;

	public static BGPlayServices Instance { get; private set; }

	private const string shareLink = "http://share.example/tapevolution";

	void Awake() {
		// Returning here keeps a copy that is being destroyed from replacing the existing
		// Instance.
		if (Instance != null && Instance != this) {
			GameObject.Destroy(this.gameObject);
			return;
		}
		Instance = this;
		GameObject.DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Must be called before any achievement method can act, since those methods only run once the
	/// connection reaches the connected state.
	/// </summary>
	public void Init() {
		//listen for GPConnection events
		GooglePlayConnection.ActionConnectionResultReceived += OnActionConnectionResultReceived;
		//connect to google play services
		GooglePlayConnection.Instance.Connect();
	}

	//GPConnection event handler
	void OnActionConnectionResultReceived(GooglePlayConnectionResult result) {
		if (result.IsSuccess) {
		}
	}

	/// <summary>
	/// Opens the Android share sheet with the picture and a text that names the character, followed
	/// by the share link and hashtags.
	/// </summary>
	public void ShareProgress(Texture2D picture, string characterName) {
		AndroidSocialGate.StartShareIntent("Tap Evolution Share", "I passed the level and discovered new species " + characterName + "\n" + shareLink + "\n #tapevolution #evolutionrocks", picture, string.Empty);
	}

	public void RateUs() {
		// The rating page is opened from the market address held in rateUsUrl.
		AndroidNativeUtility.OpenAppRatingPage(rateUsUrl);
	}

	/// <summary>
	/// Does nothing while disconnected, so an unlock attempted before the connection completes is
	/// neither queued nor retried.
	/// </summary>
	public void UnlockAchievementById(string id_achievement) {
		if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.Instance.UnlockAchievementById(id_achievement);
		}
	}

	/// <summary>
	/// Level n unlocks achievement n+1, so level 3 unlocks achievement_04. Levels below 0 or above
	/// 14 fall through to default and unlock nothing, and no level unlocks anything while
	/// disconnected.
	/// </summary>
	public void UnlockAchievementByLevel(int level) {
		if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			switch(level) {
				case 0:
				GooglePlayManager.Instance.UnlockAchievementById(achievement_01);
					break;
				case 1:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_02);
					break;
				case 2:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_03);
					break;
				case 3:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_04);
					break;
				case 4:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_05);
					break;
				case 5:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_06);
					break;
				case 6:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_07);
					break;
				case 7:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_08);
					break;
				case 8:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_09);
					break;
				case 9:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_10);
					break;
				case 10:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_11);
					break;
				case 11:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_12);
					break;
				case 12:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_13);
					break;
				case 13:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_14);
					break;
				case 14:
                    GooglePlayManager.Instance.UnlockAchievementById(achievement_15);
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Shows the Play Games achievements screen, but only while connected.
	/// </summary>
	public void ShowAchievements() {
		if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.Instance.ShowAchievementsUI();
		}
	}

	/// <summary>
	/// Schedules a notification titled with the game name to fire after the given number of
	/// seconds.
	/// </summary>
	public void ScheduleLocalNotification(string message, int seconds) {
		AndroidNotificationManager.Instance.ScheduleLocalNotification("Tap Evolution", message, seconds);
	}

	public void CancelAllLocalNotifications() {
		AndroidNotificationManager.Instance.CancelAllLocalNotifications();
	}

	/// <summary>
	/// Shows a transient Android toast, passing duration to the plugin unchanged.
	/// </summary>
	public void ToastNotification(string message, int duration) {
		AndroidNotificationManager.Instance.ShowToastNotification(message, duration);
	}

}
