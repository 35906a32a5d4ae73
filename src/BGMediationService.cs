/*
 * Keeps one rewarded-video ad from the Fyber SDK ready for the game. Start initializes the SDK,
 * requests an ad, and then polls every ten seconds to request another whenever none is held. The
 * SDK answers through static callbacks that are bound only while the object is enabled. A ready ad
 * is stored and announced on the message broker, Show plays it and drops it, and a finished and
 * closed rewarded video is announced as well.
 */
using FyberPlugin;
using System;
using UnityEngine;
using UniRx;

public class BGMediationService : MonoBehaviour {
    private const string appId = "YOUR_FYBER_APP_ID";
	private Ad rewardedVideoAd;

	public static BGMediationService Instance { get; private set; }

	void Awake() {
		if (Instance != null && Instance != this) {
			GameObject.Destroy(this.gameObject);
		}
		else {
			Instance = this;
			GameObject.DontDestroyOnLoad(this.gameObject);
		}
	}

	void Init() {
		Settings settings = Fyber.With(appId).Start();

		InstallReporter.Create(appId).Report();
	}

	void Start() {
		Init();
		if(!IsAvailable()) {
			Fetch();
		}

		// Polling also restores an ad after Show clears it, and AddTo ends the subscription when
		// this object is destroyed.
		var stream = Observable.Timer(TimeSpan.FromSeconds(10)).RepeatSafe();
		stream.Subscribe(x => {
			if(!IsAvailable()) {
				Fetch();
			}
		}).AddTo(this);
	}
		
	void OnEnable() {
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdFinished += OnAdFinished;
		FyberCallback.RequestFail += OnRequestFail;
	}

	void OnDisable() {
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdFinished -= OnAdFinished;
		FyberCallback.RequestFail -= OnRequestFail;
	}

	public void OnNativeExceptionReceivedFromSDK(string message) {
		Debug.Log("FYBER SDK: " + message);
	}

	void OnAdFinished(AdResult adResult) {
		if(adResult.Message == "CLOSE_FINISHED" && adResult.AdFormat == AdFormat.REWARDED_VIDEO) {
			MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_ADS_START, null));
		}
    }

	void OnAdAvailable(Ad ad) {
		if(ad.AdFormat == AdFormat.REWARDED_VIDEO) {
			rewardedVideoAd = ad;
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_ADS_READY, null));
        }
	}

	void OnRequestFail(RequestError error) {
		Debug.Log("OnRequestError: " + error.Description);
	}

	public void Fetch() {
		RewardedVideoRequester.Create().Request();
	}

	public void Show() {
		if(rewardedVideoAd != null) {
			rewardedVideoAd.Start();
			// Clearing the reference makes IsAvailable false, so each ad plays once and the next
			// poll requests another.
			rewardedVideoAd = null;
		}
	}

	public bool IsAvailable() {
		if(rewardedVideoAd != null) {
			return true;
		}
		return false;
	}
}
