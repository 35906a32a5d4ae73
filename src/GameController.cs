/*
 * Runs the tapping loop of one level: each tap lowers the score, may spawn a flying DNA sprite and
 * fills a boost meter, and every frame the meter drains and, at higher tiers during the short
 * window after a tap, takes more score. Progress is read from GameRoot in Start and written back
 * in OnDisable. Messages published through MessageBroker are subscribed in OnEnable, which Unity
 * runs before Start, and are all routed through OnMessage. When the score reaches zero the
 * evolution prompt appears, and the next evolution click calls CheckLevel to load the following
 * character. A positive adDuration swaps the normal drain for HandleAdBoost, and from level 4 a
 * repeating timer launches drones in droneSequence order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;

public class GameController : MonoBehaviour
{
    public GameView gameView;

    public Canvas canvas;

    /// <summary>
    /// Parent for spawned DNA sprites; tap screen points are converted into this rectangle's local
    /// space before positioning.
    /// </summary>
    public RectTransform dnaParent;

    /// <summary>
    /// Camera passed to the screen-to-local conversion in SpawnDnaCoroutine.
    /// </summary>
    public Camera mainCamera;

    /// <summary>
    /// Prefab cloned once per spawned DNA sprite.
    /// </summary>
    public GameObject dnaBone;

    /// <summary>
    /// Current level; equal to levelCount on the final level, which shows reborn and share instead
    /// of evolution.
    /// </summary>
    private int             level;
    private int             levelPath;
    /// <summary>
    /// Points still to remove before the level is cleared; it counts down toward zero, and a
    /// negative value loaded from GameRoot means the level has no saved progress yet.
    /// </summary>
    private float           score;
    /// <summary>
    /// Seconds left in the window after a tap; ComputeClick sets it to 0.5 and the boost handlers
    /// count it down, taking extra score only while it is above zero.
    /// </summary>
    private float           clickTime;
    private int             levelCount;
    /// <summary>
    /// Boost meter; its integer part picks a tier from 1 to 5, taps raise it and each frame lowers
    /// it by 0.015 while it is at least 0.1.
    /// </summary>
    private float           boostAmount;
    /// <summary>
    /// Tier number from 1 to 5 derived from boostAmount each frame and passed to RenderBoost.
    /// </summary>
    private int             boostValue;
    /// <summary>
    /// Score removed per tap: 1 normally, character.adBoost while an ad boost runs.
    /// </summary>
    private int             clickForce;
    private Character       character;
    /// <summary>
    /// Set once the score hits zero and the evolution prompt is shown; while set, taps score
    /// nothing and the tap window stays closed until CheckLevel clears it.
    /// </summary>
    private bool            evolution;
    /// <summary>
    /// Seconds of ad boost left; mirrored to GameRoot every frame so the remainder carries into a
    /// later scene.
    /// </summary>
    private float           adDuration;
    private const float     adDurationConst = 20.0f;
    private int             tapCount;
    /// <summary>
    /// Index into droneSequence for the next launch.
    /// </summary>
    private int             currentNumberForDrone;

    private float dronePeriod = 20.0f;

    /// <summary>
    /// Launch plan read by LaunchDrone: 0 means a free drone, 1 means an ad drone; the 29 entries
    /// alternate, starting with a free one.
    /// </summary>
    private int[] droneSequence = new int[]
    {
        0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 
        0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 
        0, 1, 0, 1, 0, 1, 0, 1, 0
    };

    /// <summary>
    /// Holds the timer, per-frame and message subscriptions; created in OnEnable so Start can add
    /// to it, disposed in OnDisable.
    /// </summary>
    public UniRx.CompositeDisposable disposables;

    void Start()
    {
        // Resume saved progress for the level and path chosen before this scene.
        this.level = GameRoot.Instance.level;
        this.levelPath = GameRoot.Instance.levelPath;
        this.score = GameRoot.Instance.score;
        
        this.evolution = false;
        this.clickForce = 1;

        // The meter starts at 0.1 because the drain in the boost handlers only acts on values of
        // 0.1 and above.
        this.boostAmount = 0.1f;
        this.boostValue = 1;

        // Carries over an ad boost that was still running when the previous scene closed.
        this.adDuration = GameRoot.Instance.creatureAdDuration;
        this.tapCount = 0;

        this.levelCount = XmlManager.Instance.GetLevelCount();
        this.gameView.HideAdBoost();

        // Must run before the final-level block below, which builds its prefab path from
        // character.id.
        InitCharacter();

        this.gameView.Show();

        // On the final level, the door-breaking event fires after two seconds, and the sparking
        // prefab for this character is cloned under sparkingMonkeyParent, which is then hidden
        // before Transmute is called.
        if (this.level == this.levelCount) {
            Observable.Timer (TimeSpan.FromSeconds (2)).Subscribe (_ => 
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DOOR_BREAKING));
            });

            Resources.LoadAsync<GameObject>("Prefabs/sparking_" + this.character.id).AsAsyncOperationObservable().Subscribe (x => {
                // データが読み終わっていたら好きなことを行う。
                if (x.asset != null) {
                    GameObject sparking = (x.asset as GameObject);
                    GameObject sparkingTemp = GameObject.Instantiate(sparking);
                    sparkingTemp.transform.SetParent(this.gameView.sparkingMonkeyParent, false);
                    this.gameView.sparkingMonkeyParent.gameObject.SetActive(false);
                    this.gameView.Transmute();
                }
            });
        }

        if (this.level == 1) {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "tap anywhere"));
        }

        if (this.level == 2) {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "creature combo"));
        }

        // Timer emits once after dronePeriod and RepeatSafe resubscribes, so a drone launches
        // every 20 seconds, the first one 20 seconds after Start.
        if (this.level >= 4) {
            Observable
                .Timer(TimeSpan.FromSeconds(this.dronePeriod))
                .RepeatSafe()
                .Subscribe(
                    _ => 
                    {
	                    LaunchDrone();
                    })
                .AddTo(this.disposables);
        }

        // Drives EveryUpdate once per frame for as long as disposables is alive.
        Observable
            .EveryUpdate ()
            .Subscribe (_ => 
            {
                // 毎フレーム行いたい処理
                this.EveryUpdate ();

            })
            .AddTo (this.disposables);

       // Publishes the load-screen event with false as the final setup step.
       MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

	/// <summary>
	/// Per-frame step chosen by adDuration. When positive, it counts down, tap force becomes
	/// character.adBoost and HandleAdBoost runs. On the frame it goes negative, the meter resets to
	/// 0.1 and the timer is clamped to zero, with no boost handler that frame. At zero, tap force
	/// returns to 1 and HandleBoost runs. Example: 0.01 left with a 0.016 frame gives -0.006, so
	/// HandleAdBoost still runs that frame, the next frame resets, and normal play follows from the
	/// third.
	/// </summary>
	private void EveryUpdate()
    {
        // Checked first, so a score that reached zero on the last frame is handled before any
        // further drain.
        CheckScore();
        if(this.adDuration > 0.0f) {
            this.adDuration -= Time.deltaTime;
            this.clickForce = this.character.adBoost;
            GameRoot.Instance.creatureAdDuration = this.adDuration;
            HandleAdBoost();
        }
        else if(this.adDuration < 0.0f) {
            this.boostAmount = 0.1f;
            this.adDuration = 0.0f;
            GameRoot.Instance.creatureAdDuration = this.adDuration;
        }
        else {
            this.clickForce = 1;
            HandleBoost();
        }
    }

    /// <summary>
    /// Every subscription filters MessageBroker traffic by message id and passes the match to
    /// OnMessage, which branches on the same id.
    /// </summary>
    void OnEnable ()
    {
        this.disposables = new UniRx.CompositeDisposable ();
    
        // Messageを検知してコールバックを呼ぶように購読予約する
        // Messageを検知する条件は、id
        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_CLICK_AREA)
            .Subscribe (msg => {
                this.OnMessage (msg);
            })
            .AddTo (this.disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_CLICK_EVOLUTION)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_RATE_US_RATED)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_ADS_READY)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_APPLICATION_PAUSED)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_ADS_START)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);

            MessageBroker.Default.Receive<MessageBase>()
            .Where (msg => msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED)
            .Subscribe (msg => {
                OnMessage (msg);
            })
            .AddTo (this.disposables);
    }

    void OnDisable ()
    {
        // Stops the per-frame loop, drone timers and message handling before the score is saved.
        this.disposables.Dispose ();

        GameRoot.Instance.score = this.score;
        GameRoot.Instance.SaveProgress();
    }

    /// <summary>
    /// Looks up the character for the current level and path and starts an asynchronous load of its
    /// prefab; the view is only refreshed once the load finishes, so the character can appear a few
    /// frames after the scene starts.
    /// </summary>
    private void InitCharacter()
    {
        this.character = XmlManager.Instance.GetCharacterByLevelPath(this.level, this.levelPath);

        Resources.LoadAsync<GameObject>("Prefabs/" + this.character.prefab).AsAsyncOperationObservable().Subscribe (x => 
        {
            if (x.asset != null) {
                GameObject prefabCharacter = (x.asset as GameObject);
                this.gameView.RefreshCharacter(prefabCharacter);
            }
        });

        BGPlayServices.Instance.UnlockAchievementByLevel(this.level);

        // A negative saved score means no progress yet, so the level starts with the character's
        // full score.
        if (this.score < 0.0f) {
            this.score = this.character.score;
        }

        // reborn
        if(this.level == this.levelCount)
        {
            this.gameView.ShowReborn();
            this.gameView.ShowShare(this.character.name);
        }
    }

    /// <summary>
    /// Runs every frame. Once score is at or below zero on any level before the last, the evolution
    /// prompt is shown a single time, and the flag stops it being rendered again on later frames.
    /// On the final level, reaching zero instead moves the level on and loads the Map scene.
    /// </summary>
    private void CheckScore()
    {
        if(this.score <= 0.0f) {
            if(this.level < this.levelCount) {

                if(this.evolution == false) {

                    if(this.level == 1)
                    {
                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "evolve"));
                    }

                    this.gameView.RenderEvolution();
                    this.evolution = true;

                }
            }   
            else {
				this.level ++;
                GameRoot.Instance.level = this.level;

				GameRoot.Instance.SwitchScene("Map");
            }
        }
    }

    /// <summary>
    /// Advances to the next character after an evolution click. The end of the old level is logged
    /// before the increment, then the new character's full score becomes the target and level and
    /// path are persisted. The rest of this method still runs in the same call after SwitchScene is
    /// called for the final level.
    /// </summary>
    private void CheckLevel()
    {
        MessageBroker.Default.Publish (MessageBase.Create (this, GameShareData.EVENT_LEVEL_FINISHED));

        BGGameAnalytics.Instance.LogLevelEnd(this.level);

        this.level ++;
        this.character = XmlManager.Instance.GetCharacterByLevelPath(level, this.levelPath);
        this.score = this.character.score;
        GameRoot.Instance.level = this.level;
        GameRoot.Instance.levelPath = this.levelPath;

        if(this.level == this.levelCount)
        {
            GameRoot.Instance.SwitchScene("Evolution");
        }

        if(this.level == 2)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "creature combo"));
        }

        if(this.level == 3)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "creature navigation"));
        }

        // Entering level 4 launches a drone at once and then starts the same 20-second repeat that
        // Start sets up on later loads.
        if(this.level == 4)
        {
            LaunchDrone();
            Observable
                .Timer(TimeSpan.FromSeconds(this.dronePeriod))
                .RepeatSafe()
                .Subscribe(
                    _ => 
                    {
	                    LaunchDrone();
                    })
                .AddTo(this.disposables);

            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "creature drone"));
        }

        BGGameAnalytics.Instance.LogLevelStart(this.level);
        BGPlayServices.Instance.UnlockAchievementByLevel(this.level);

        // Clearing the flag lets taps count again against the new score.
        this.evolution = false;

        this.boostAmount = 0.1f;

        Resources.LoadAsync<GameObject>("Prefabs/" + this.character.prefab).AsAsyncOperationObservable().Subscribe (x => {
            // データが読み終わっていたら好きなことを行う。
            if (x.asset != null) {
                GameObject prefabCharacter = (x.asset as GameObject);

                // The load completes later, by which time the view may already be gone.
                if(this.gameView != null) {
                    this.gameView.RefreshCharacter(prefabCharacter);
                }
                prefabCharacter = null;
            }
        });
    }

    /// <summary>
    /// Normal per-frame boost step, used while no ad boost runs. The tier comes from boostAmount:
    /// [0.1,1) is 1, [1,2) is 2, [2,3) is 3, [3,4) is 4, and 4 or more is 5; each frame takes 0.015
    /// off the meter, per frame rather than per second. Below 0.1 no tier matches, so the meter
    /// stops draining there. Example: meter 2.5 inside the tap window gives tier 3, a bar fill of
    /// 0.5, and 0.1 taken from score that frame.
    /// </summary>
    private void HandleBoost()
    {
        if(this.evolution == false) {
            if(this.clickTime > 0.0f) {
                this.clickTime -= Time.deltaTime;

                // Progress fraction; 30 left of 100 gives 0.7.
                float scorePercent = 1.0f - (this.score / this.character.score);

                this.gameView.RenderScore(this.score);
                this.gameView.RenderScoreBar(scorePercent);

                // Tier 1 takes no score; tiers 2 to 5 take 0.05, 0.1, 0.15 and 0.2 per frame, each
                // clamped at zero.
                if(this.boostAmount >= 0.1f && this.boostAmount < 1.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 1;

                    this.gameView.ChangeAnimationSpeedDNA(1.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount);
                }
                else if(this.boostAmount >= 1.0f && this.boostAmount < 2.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 2;

                    this.score -= 0.05f;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(2.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 1.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 2.0f && this.boostAmount < 3.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 3;

                    this.score -= 0.1f;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(3.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 2.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 3.0f && this.boostAmount < 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 4;

                    this.score -= 0.15f;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 3.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 5;

                    this.score -= 0.2f;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    // Tier 5 keeps the tier 4 animation speed.
                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 4.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
            }
            else {
                // Outside the tap window the meter still drains and is redrawn, but no score is
                // taken.
                this.clickTime = 0.0f;

                float scorePercent = 1.0f - (this.score / this.character.score);

                this.gameView.RenderScore(this.score);
                this.gameView.RenderScoreBar(scorePercent);

                if(this.boostAmount >= 0.1f && this.boostAmount < 1.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 1;

                    this.gameView.ChangeAnimationSpeedDNA(1.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
                else if(this.boostAmount >= 1.0f && this.boostAmount < 2.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 2;

                    this.gameView.ChangeAnimationSpeedDNA(2.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 1.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 2.0f && this.boostAmount < 3.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 3;

                    this.gameView.ChangeAnimationSpeedDNA(3.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 2.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
                else if(this.boostAmount >= 3.0f && this.boostAmount < 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 4;

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 3.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
                else if(this.boostAmount >= 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 5;

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 4.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
            }
        }
        else {
            // During evolution the tap window is held closed.
            this.clickTime = 0.0f;
        }
    }

    /// <summary>
    /// Same tiers and drain as HandleBoost, but each per-frame deduction is multiplied by
    /// clickForce, and tier 1 also takes 0.001 times clickForce. Example: adBoost 3 in tier 2 takes
    /// 0.15 per frame. RenderBoostAd gets boostValue times clickForce in tiers 1 and 2 and
    /// boostValue times character.adBoost in tiers 3 to 5; EveryUpdate sets clickForce to adBoost
    /// before calling this, so both give the same number.
    /// </summary>
    private void HandleAdBoost()
    {
        if(this.evolution == false) {
            if(this.clickTime > 0.0f) {
                this.clickTime -= Time.deltaTime;

                float scorePercent = 1.0f - (this.score / this.character.score);

                this.gameView.RenderScore(this.score);
                this.gameView.RenderScoreBar(scorePercent);

                if(this.boostAmount >= 0.1f && this.boostAmount < 1.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 1;

                    this.score -= 0.001f * this.clickForce;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(1.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount);

                    this.gameView.RenderBoostAd(this.boostValue * this.clickForce);

                }
                else if(this.boostAmount >= 1.0f && this.boostAmount < 2.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 2;

                    this.score -= 0.05f * this.clickForce;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(2.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 1.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.clickForce);

                }
                else if(this.boostAmount >= 2.0f && this.boostAmount < 3.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 3;

                    this.score -= 0.1f * this.clickForce;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(3.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 2.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 3.0f && this.boostAmount < 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 4;

                    this.score -= 0.15f * this.clickForce;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 3.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
                else if(this.boostAmount >= 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 5;

                    this.score -= 0.2f * this.clickForce;
                    if(this.score < 0.0f) {
                        this.score = 0.0f;
                    }

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 4.0f);

                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);

                }
            }
            else {
                // Outside the tap window only the meter drains; score is untouched.
                this.clickTime = 0.0f;

                float scorePercent = 1.0f - (this.score / this.character.score);

                this.gameView.RenderScore(this.score);
                this.gameView.RenderScoreBar(scorePercent);

                if(this.boostAmount >= 0.1f && this.boostAmount < 1.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 1;

                    this.gameView.ChangeAnimationSpeedDNA(1.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount);
                    this.gameView.RenderBoostAd(this.boostValue * this.clickForce);
                }
                else if(this.boostAmount >= 1.0f && this.boostAmount < 2.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 2;

                    this.gameView.ChangeAnimationSpeedDNA(2.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 1.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.clickForce);

                }
                else if(this.boostAmount >= 2.0f && this.boostAmount < 3.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 3;

                    this.gameView.ChangeAnimationSpeedDNA(3.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 2.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
                else if(this.boostAmount >= 3.0f && this.boostAmount < 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 4;

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 3.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
                else if(this.boostAmount >= 4.0f) {
                    this.boostAmount -= 0.015f;
                    this.boostValue = 5;

                    this.gameView.ChangeAnimationSpeedDNA(4.0f);
                    this.gameView.RenderBoost(this.boostValue, this.boostAmount - 4.0f);
                    this.gameView.RenderBoostAd(this.boostValue * this.character.adBoost);
                }
            }
        }
        else {
            this.clickTime = 0.0f;
        }
    }

    /// <summary>
    /// Applies one tap when not evolving: removes clickForce from score, clamps at zero, opens a
    /// 0.5 second window for the boost handlers and fills the meter. Each step is smaller at higher
    /// tiers: 0.16, 0.14, 0.12, 0.09, then 0.08, and no step at 4.3 or above, so the meter peaks
    /// below 4.38. Example: from 0.1, six taps reach 1.06, which is tier 2.
    /// </summary>
    private void ComputeClick()
    {
        if(this.evolution == false) {
            this.score -= this.clickForce;
            GameRoot.Instance.score = this.score;

            if(this.score < 0.0f) {
                this.score = 0.0f;
            }

            this.clickTime = 0.5f;

            // GameRoot ends up holding the clamped score.
            GameRoot.Instance.score = this.score;

            // This branch also catches values below 0.1, so a tap restarts a meter that has
            // stopped draining.
            if(this.boostAmount < 1.0f) {
                this.boostAmount += 0.16f; 
            }
            else if(this.boostAmount >= 1.0f && this.boostAmount < 2.0f) {
                this.boostAmount += 0.14f; 
            }
            else if(this.boostAmount >= 2.0f && this.boostAmount < 3.0f) {
                this.boostAmount += 0.12f; 
            }
            else if(this.boostAmount >= 3.0f && this.boostAmount < 4.0f) {
                this.boostAmount += 0.09f; 
            }
            else if(this.boostAmount >= 4.0f && this.boostAmount < 4.3f) {
                this.boostAmount += 0.08f; 
            }

            this.gameView.ShakeCharacter();

            this.tapCount ++;
        }
    }

    private void DestroyDna(GameObject dnaTemp)
    {
        GameObject.Destroy(dnaTemp);
    }

    /// <summary>
    /// Waits for the end of the frame, clones the DNA prefab under dnaParent, and places it at the
    /// tap point converted into dnaParent's local space. It then spins up to 720 degrees either way
    /// and flies to a random point with x in -540..540 and y between -820 and -460 over one second,
    /// and is destroyed when the move finishes.
    /// </summary>
    private IEnumerator SpawnDnaCoroutine(Vector2 dnaPos)
    {
        yield return new WaitForEndOfFrame();

        GameObject dnaTemp = GameObject.Instantiate(this.dnaBone);
		dnaTemp.transform.SetParent(this.dnaParent, false);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.dnaParent, dnaPos, this.mainCamera, out dnaPos);
        RectTransform dnaTransform = dnaTemp.transform as RectTransform;
        dnaTransform.anchoredPosition = dnaPos;

        Vector2 movePos = new Vector2(UnityEngine.Random.Range(-540.0f, 540.0f), UnityEngine.Random.Range(-460.0f, -820.0f));
         Vector3 rotatePos = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-720.0f, 720.0f));

        dnaTransform.DORotate(rotatePos, 1.0f);
        dnaTransform.DOAnchorPos(movePos, 1.0f).OnComplete(() => DestroyDna(dnaTemp));
    }

    /// <summary>
    /// Bonus burst of 30 steps, 0.1 seconds apart, about three seconds in all. Each step removes a
    /// random 2–5% of the character's score divided by 30, so the whole burst removes roughly 2–5%
    /// in total, and spawns one DNA sprite from the same point.
    /// </summary>
    private IEnumerator SpawnBonusDnaCoroutine(Vector2 pos)
    {
        for(int i = 0; i < 30; i ++) {
            yield return new WaitForSeconds(0.1f);
            this.score -= this.character.score * UnityEngine.Random.Range(0.02f, 0.05f) / 30.0f;
            StartCoroutine(SpawnDnaCoroutine(pos));
        }
    }

    /// <summary>
    /// Dispatches every subscribed message by id.
    /// </summary>
    public void OnMessage(MessageBase msg)
    {
        if(msg.id == GameShareData.EVENT_CLICK_AREA) {

            // Data carries the tap's screen position; a sprite only spawns outside evolution,
            // while ComputeClick runs for every tap and ignores it itself during evolution.
            if(msg.data != null) {
                if(this.evolution == false) {
                    Vector2 dnaPos = (Vector2)msg.data;
                    StartCoroutine(SpawnDnaCoroutine(dnaPos)); 
                }
            }
            ComputeClick();
        }
        else if(msg.id == GameShareData.EVENT_CLICK_EVOLUTION) {
            // The same click either advances the level, once the score has reached zero, or counts
            // as a tap without a DNA sprite.
            if(this.evolution) {
                CheckLevel ();        
            }
            else {
                ComputeClick(); 
            }
        }
        else if(msg.id == GameShareData.EVENT_RATE_US_RATED) {
            // Starts a 20-second ad boost; EveryUpdate then switches to HandleAdBoost until it
            // runs out.
            this.adDuration = adDurationConst;
            this.gameView.ShowAdBoost(this.character.adBoost);
            this.gameView.RenderAdBoost(adDurationConst);
        }
        else if(msg.id == GameShareData.EVENT_APPLICATION_PAUSED) {
            // Reloads the character record for the current level and path.
            this.character = XmlManager.Instance.GetCharacterByLevelPath(level, this.levelPath);
        }
        else if(msg.id == GameShareData.EVENT_ADS_START) {
            this.adDuration = adDurationConst;
            this.gameView.ShowAdBoost(this.character.adBoost);
            this.gameView.RenderAdBoost(adDurationConst);

        }
        else if(msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED) {
            // Removes a random 2–5% of the character's score at once; with a position attached,
            // the bonus burst removes about another 2–5% over three seconds. Example: character
            // score 1000 gives 20–50 now and 20–50 more over the burst.
            this.score -= this.character.score * UnityEngine.Random.Range(0.02f, 0.05f);
            if(msg.data != null) {
                Vector2 pos = (Vector2)msg.data;
                StartCoroutine(SpawnBonusDnaCoroutine(pos)); 
            }
        }
    }

    /// <summary>
    /// Publishes one drone launch following droneSequence. A 0 entry launches a free drone and
    /// moves on. A 1 entry launches an ad drone only when the mediation service reports it is
    /// available, and moves on; otherwise a free drone goes out and the index stays, so the next
    /// launch retries the ad slot.
    /// </summary>
    private void LaunchDrone()
    {
        if(currentNumberForDrone < this.droneSequence.Length) {
            Debug.Log (currentNumberForDrone.ToString() + "  " + this.droneSequence[currentNumberForDrone]);
            if(this.droneSequence[currentNumberForDrone] == 0) {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE));
                currentNumberForDrone ++;
            }
            else {
                if(BGMediationService.Instance.IsAvailable()) {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a boost!"));
                    currentNumberForDrone ++;
                }
                else {
                    Debug.Log ("Not ready");
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE));
                }
            }
        }
        else {
            // After all 29 entries, the index goes back to 3, so the pattern resumes from an ad
            // slot at the next launch, and a free drone is launched now.
            currentNumberForDrone = 3;
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE));
        }
    }
}
