/*
 * Runs the leveling screen, where clicks, timed boosts, drones and a timed ad bonus add score to
 * two stats, health and damage, and raise each stat's level once its score passes that level's
 * threshold. Awake reads saved levels, scores, boost levels and cooldowns from GameRoot and starts
 * loading prefabs in the background. OnEnable routes broker messages to OnMessage and waits for
 * EVENT_POST_LOAD, which builds the world and starts the per-frame, per-second and drone timers.
 * Every score change goes through CheckHealth or CheckDamage, which either levels up and reloads
 * thresholds through InitAttributes or redraws the progress bar. OnDisable stops all
 * subscriptions, then saves a timestamp and the cooldowns so CalculatePassive can credit time
 * spent away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using FMODUnity;

/// <summary>
/// Unity calls Awake before OnEnable, so the subscriptions added in OnEnable always find the
/// container Awake created; the world itself is only built when EVENT_POST_LOAD arrives.
/// </summary>
public class LevelingController : MonoBehaviour
{
    /// <summary>
    /// Scene view that draws bars, boost buttons, food and backgrounds; every visual change in this
    /// class goes through it.
    /// </summary>
    public LevelingView levelingView;
    /// <summary>
    /// Current levels and the level counts read from XML; score is only added while a level is
    /// below its count.
    /// </summary>
    private int levelHealth, levelDamage, maxLevelHealth, maxLevelDamage;
    /// <summary>
    /// Progress toward the next level of each stat, compared with the current attribute's score
    /// threshold and reset to 0 on each level-up.
    /// </summary>
    private float scoreHealth, scoreDamage;
    /// <summary>
    /// Upgrade levels of each boost, used only as the level argument when looking up boost stats.
    /// </summary>
    private int levelBoostHealth, levelBoostHealthAuto, levelBoostAd, levelBoostDamage, levelBoostDamageAuto;
    /// <summary>
    /// Remaining seconds of each boost cooldown and of the ad leveling bonus; CheckCoolDowns lowers
    /// them by one each second and CalculatePassive lowers them by time spent away.
    /// </summary>
    private float boostHealthCooldown, boostHealthAutoCooldown, boostDamageCooldown, boostDamageAutoCooldown, boostAdLevelingTimeLeft;
    /// <summary>
    /// Copies of the current thresholds, used as the denominators of the progress bars.
    /// </summary>
    private float totalHealth, totalDamage;
    /// <summary>
    /// Level records for the current levels; their score field is the threshold to pass.
    /// </summary>
    private Attribute attributeHealth, attributeDamage;
    /// <summary>
    /// Active values are score per click (1 with no boost); passive values are score per second and
    /// the time values the seconds left for the auto boosts.
    /// </summary>
    private float valueActiveHealth, valueActiveDamage, valuePassiveHealth, valuePassiveDamage, timePassiveHealth, timePassiveDamage;
    /// <summary>
    /// Seconds between drone launches.
    /// </summary>
    private float dronePeriod = 40;
    /// <summary>
    /// Drone pattern walked by LaunchDrone: 0 launches a free drone, 1 an ad drone.
    /// </summary>
    int[] droneSequence = new int[] { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1, 0, 1, 0, 1, 1 };
    /// <summary>
    /// Index into droneSequence for the next launch.
    /// </summary>
    int currentNumberForDrone = 0;

    /// <summary>
    /// Fixed first argument to the character lookup, passed alongside levelPath.
    /// </summary>
    private const int LEVEL_PREFAB = 7;
    private int levelPath;
    private Character character;
    /// <summary>
    /// Food lists for the current health and damage levels, refreshed by InitAttributes; spawns
    /// pick a random entry, so they must not be empty.
    /// </summary>
    private List<Food> foodHealth, foodDamage;
    /// <summary>
    /// Boost names unlocked for the current level pair.
    /// </summary>
    private List<string> availableBoosts;
    /// <summary>
    /// Score added per second of the ad bonus to each stat, e.g. 0.1 × 3600 = 360 per hour.
    /// </summary>
    private float passiveBonus = 0.1f;

    /// <summary>
    /// Holds every timer and broker subscription; Awake creates it, OnDisable clears it.
    /// </summary>
    public CompositeDisposable disposables;


    // Use this for initialization
    void Awake()
    {
        // Must exist before OnEnable runs, since OnEnable adds its subscriptions to it.
        disposables = new CompositeDisposable();

        levelPath = GameRoot.Instance.levelPath;

        levelHealth = GameRoot.Instance.levelHealth;
        levelDamage = GameRoot.Instance.levelDamage;
        // Level counts are the upper bound for both stats; at this level a stat shows "Max" and
        // takes no more score.
        maxLevelDamage = XmlManager.Instance.GetAttributeLevelCount("damage");
        maxLevelHealth = XmlManager.Instance.GetAttributeLevelCount("health");

        scoreHealth = GameRoot.Instance.scoreHealth;
        scoreDamage = GameRoot.Instance.scoreDamage;

        // Here unavailable boost buttons are only hidden; CheckHealth and CheckDamage later only
        // show buttons, so a button never hides again once unlocked.
        availableBoosts = XmlManager.Instance.GetAvailableBoosts(levelHealth, levelDamage, "Leveling");
        if (!availableBoosts.Contains("boostHealth"))
            levelingView.boostHealth.gameObject.SetActive(false);
        if (!availableBoosts.Contains("boostHealthAuto"))
            levelingView.boostHealthAuto.gameObject.SetActive(false);
        if (!availableBoosts.Contains("boostDamage"))
            levelingView.boostDamage.gameObject.SetActive(false);
        if (!availableBoosts.Contains("boostDamageAuto"))
            levelingView.boostDamageAuto.gameObject.SetActive(false);

        // Cooldowns are saved in GameRoot so they survive leaving the screen; CalculatePassive
        // later shortens them by the time away.
        boostHealthCooldown = GameRoot.Instance.boostHealthCooldown;
        boostHealthAutoCooldown = GameRoot.Instance.boostHealthAutoCooldown;
        boostDamageCooldown = GameRoot.Instance.boostDamageCooldown;
        boostDamageAutoCooldown = GameRoot.Instance.boostDamageAutoCooldown;
        boostAdLevelingTimeLeft = GameRoot.Instance.boostAdLevelingTimeLeft;

        levelBoostHealth = GameRoot.Instance.levelBoostHealth;
        levelBoostHealthAuto = GameRoot.Instance.levelBoostHealthAuto;
        levelBoostAd = GameRoot.Instance.levelBoostAd;
        levelBoostDamage = GameRoot.Instance.levelBoostDamage;
        levelBoostDamageAuto = GameRoot.Instance.levelBoostDamageAuto;

        // A multiplier of 1 means one point of score and one food per click when no boost is
        // running.
        valueActiveHealth = 1;
        valueActiveDamage = 1;

        // Only starts loading; the world is built in OnPostLoad once EVENT_POST_LOAD arrives.
        OnLoad();
    }

    private void OnLoad()
    {
        character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        // Requests the character prefab so InitWorld can read it from ResourceManager with
        // GetPrefab later.
        ResourceManager.Instance.LoadPrefabAsync(character.prefab);

        // May be null when no background is defined for this level pair; then nothing is loaded.
        Background sceneBackground = XmlManager.Instance.GetBackground(levelHealth, levelDamage);
        if (sceneBackground != null)
        {
            ResourceManager.Instance.LoadPrefabAsync(sceneBackground.name);
            sceneBackground = null;
        }

        // Requests every food prefab, not only the current level's, so any random pick in the
        // spawn paths finds a loaded prefab.
        List<Food> foods = XmlManager.Instance.GetFood();
        for (int i = 0; i < foods.Count; ++i)
        {
            ResourceManager.Instance.LoadPrefabAsync(foods[i].prefab);
        }
    }

    private void OnPostLoad()
    {
        // Drives the auto boosts every frame; CheckPassive does nothing until an auto boost sets a
        // remaining time above 0.
        Observable.EveryUpdate().Subscribe(_ =>
        {
            CheckPassive();
        }).AddTo(disposables);

        // Attributes are loaded before CalculatePassive because its level checks compare scores
        // with attributeHealth and attributeDamage.
        InitWorld();
        InitAttributes();

        CalculatePassive();
        // Runs after CalculatePassive so the unlock timers use cooldowns already shortened by the
        // time away.
        InitCooldowns();

        // The timer fires after dronePeriod seconds and RepeatSafe restarts it, so a drone is
        // launched every 40 seconds.
        Observable.Timer(TimeSpan.FromSeconds(dronePeriod)).RepeatSafe().Subscribe(_ =>
        {
            LaunchDrone();
        }).AddTo(disposables);

        // One-second tick for cooldowns and the ad bonus; CheckCoolDowns subtracts exactly 1 per
        // call.
        Observable.Timer(TimeSpan.FromSeconds(1)).RepeatSafe().Subscribe(_ =>
        {
            CheckCoolDowns();
        }).AddTo(disposables);

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "leveling health"));
        // Hides the loading screen once the world and timers are set up.
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

    void OnEnable()
    {
        // Each message id gets its own filtered subscription, all sent to OnMessage, which tells
        // them apart by id again.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_CLICK_AREA).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_LEVELING_BOOST).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_ADS_START).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_RATE_US_RATED).Subscribe(msg =>
        {
            OnMessage(msg);
        }).AddTo(disposables);

        // Setup waits for this event rather than running in Awake, so prefabs requested in OnLoad
        // can be ready first.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_POST_LOAD).Subscribe(msg =>
       {
           OnPostLoad();
       }).AddTo(disposables);
    }

    void OnDisable()
    {
        // Subscriptions end before saving, so no timer callback changes the values while they are
        // written to GameRoot. Clear keeps the container open for the next OnEnable.
        disposables.Clear();
        // Milliseconds since the Unix epoch, stored as a string and parsed back by
        // CalculatePassive.
        PlayerPrefs.SetString("PLAYER_PREFS_TIME_LEVELING", GetLongTime().ToString());
        GameRoot.Instance.boostDamageAutoCooldown = boostDamageAutoCooldown;
        GameRoot.Instance.boostDamageCooldown = boostDamageCooldown;
        GameRoot.Instance.boostHealthCooldown = boostHealthCooldown;
        GameRoot.Instance.boostHealthAutoCooldown = boostHealthAutoCooldown;
        GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
        GameRoot.Instance.SaveProgress();
    }

    /// <summary>
    /// Handles every message routed from OnEnable; each id has its own branch, and ids with no
    /// branch are ignored.
    /// </summary>
    public void OnMessage(MessageBase msg)
    {
        if (msg.id == GameShareData.EVENT_CLICK_AREA)
        {
            // The click message must carry a Vector2 screen position as its data; food spawns
            // there.
            Vector2 clickPostion = (Vector2)msg.data;

            // The sender's name picks which stat is credited; clicks from any other sender do
            // nothing.
            if (msg.sender.name == "PanelClickHealth")
            {
                // At the max level a click adds no score and spawns no food.
                if (levelHealth < maxLevelHealth)
                {
                    scoreHealth += valueActiveHealth;
                    GameRoot.Instance.scoreHealth = scoreHealth;
                    // May level up and replace foodHealth through InitAttributes, so the food
                    // below comes from the new level's list.
                    CheckHealth();

                    // Food count follows the multiplier with a float bound: 1 gives one food, 2.5
                    // gives three (i = 0, 1, 2).
                    for (int i = 0; i < valueActiveHealth; i++)
                    {
                        // Random.Range with ints excludes the upper bound, giving an index from 0
                        // to Count - 1.
                        int foodIndex = UnityEngine.Random.Range(0, foodHealth.Count);
                        GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodHealth[foodIndex].prefab);
                        levelingView.SpawnFood(clickPostion, foodPrefab);
                    }
                }
            }
            else if (msg.sender.name == "PanelClickDamage")
            {
                if (levelDamage < maxLevelDamage)
                {
                    scoreDamage += valueActiveDamage;
                    GameRoot.Instance.scoreDamage = scoreDamage;
                    CheckDamage();

                    for (int i = 0; i < valueActiveDamage; i++)
                    {
                        int foodIndex = UnityEngine.Random.Range(0, foodDamage.Count);
                        GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodDamage[foodIndex].prefab);
                        levelingView.SpawnFood(clickPostion, foodPrefab);
                    }
                }
            }
        }
        else if (msg.id == GameShareData.EVENT_ADS_START)
        {
            // The view sets this flag when the ad was started from its own window rather than from
            // an ad drone.
            if (levelingView.adIsNotFromDrone)
            {
                BGGameAnalytics.Instance.LogBoostClick("boostAdLeveling");
                levelingView.adIsNotFromDrone = false;
                levelingView.window.SetActive(false);
                // An active bonus is extended by 7200 seconds (two hours); a fresh one starts at 4
                // × 3600 = 14400 seconds.
                if (boostAdLevelingTimeLeft > 0)
                    boostAdLevelingTimeLeft += 7200;
                else
                    boostAdLevelingTimeLeft = 4 * 3600;

                GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
            }
            else
            {
                // Ad drone reward: both active boosts start at once at their current upgrade
                // levels; unlike the button path, no cooldown is set here.
                Boost boost = XmlManager.Instance.GetBoost("boostHealth", levelBoostHealth);
                valueActiveHealth = boost.value;
                levelingView.boostHealth.interactable = false;
                levelingView.boostHealthCooldown.enabled = false;
                levelingView.BoostHealth(boost.duration);
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
                {
                    // The multiplier returns to 1 only if the view's duration fill reads exactly 1
                    // when the timer ends; otherwise the boosted value stays.
                    if (levelingView.boostHealthDuration.fillAmount == 1)
                        valueActiveHealth = 1;

                    // If the button's own cooldown is still counting, the cooldown overlay comes
                    // back; otherwise the button is unlocked.
                    if (boostHealthCooldown > 0)
                    {
                        levelingView.boostHealthCooldown.enabled = true;
                        levelingView.boostHealthDuration.fillAmount = 1;
                    }
                    else
                    {
                        levelingView.boostHealthDuration.fillAmount = 0;
                        levelingView.boostHealthCooldown.enabled = false;
                        levelingView.boostHealth.interactable = true;
                    }
                }).AddTo(disposables);

                // Same steps for damage; the boost variable is reused for the damage record.
                boost = XmlManager.Instance.GetBoost("boostDamage", levelBoostDamage);
                valueActiveDamage = boost.value;
                levelingView.boostDamage.interactable = false;
                levelingView.boostDamageCooldown.enabled = false;
                levelingView.BoostDamage(boost.duration);
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
                {
                    if (levelingView.boostDamageDuration.fillAmount == 1)
                        valueActiveDamage = 1;

                    if (boostDamageCooldown > 0)
                    {
                        levelingView.boostDamageDuration.fillAmount = 1;
                        levelingView.boostDamageCooldown.enabled = true;
                    }
                    else
                    {
                        levelingView.boostDamageDuration.fillAmount = 0;
                        levelingView.boostDamageCooldown.enabled = false;
                        levelingView.boostDamage.interactable = true;
                    }
                }).AddTo(disposables);
            }
        }
        else if (msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED)
        {
            // Float Random.Range includes both ends, so each score gains 0.5% to 3% of the current
            // level's threshold.
            float randomModificator = UnityEngine.Random.Range(0.005f, 0.03f);
            if (levelHealth < maxLevelHealth)
            {
                // E.g. threshold 200 and factor 0.02 add 4 points.
                scoreHealth += randomModificator * attributeHealth.score;
            }
            // Written to GameRoot even when the stat is at its max and nothing was added.
            GameRoot.Instance.scoreHealth = scoreHealth;
            CheckHealth();
            if (levelDamage < maxLevelDamage)
            {
                scoreDamage += randomModificator * attributeDamage.score;
            }
            GameRoot.Instance.scoreDamage = scoreDamage;
            CheckDamage();

            // Without a position the scores are still credited but no food is spawned.
            if (msg.data != null)
            {
                Vector2 clickPostion = (Vector2)msg.data;

                // Both food bursts use the damage threshold, e.g. 0.02 × 200 = 4 foods each,
                // capped at 10.
                int amount = Mathf.FloorToInt(randomModificator * attributeDamage.score);
                if (amount > 10)
                    amount = 10;
                // Coroutines spread each burst over several frames.
                StartCoroutine(SpawnFoodDamage(clickPostion, amount));
                StartCoroutine(SpawnFoodHealth(clickPostion, amount));
            }
        }
        else if (msg.id == GameShareData.EVENT_LEVELING_BOOST)
        {
            // The data is the clicked boost's name; names with no branch below are ignored.
            string boostName = (string)msg.data;
            if (boostName == "boostHealth")
            {
                BGGameAnalytics.Instance.LogBoostClick("boostHealth");
                // Stats come from the boost record for the current upgrade level.
                Boost boost = XmlManager.Instance.GetBoost("boostHealth", levelBoostHealth);
                valueActiveHealth = boost.value;
                // Starts the cooldown that CheckCoolDowns counts down each second and the view
                // shows.
                boostHealthCooldown = boost.cooldown;
                Debug.Log("lvl: " + levelBoostHealth);
                // Two one-shot timers: the first ends the multiplier after the duration, the
                // second unlocks the button after the cooldown.
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
                {
                    if (levelingView.boostHealthDuration.fillAmount == 1)
                        valueActiveHealth = 1;
                }).AddTo(disposables);
                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ =>
                {
                    levelingView.boostHealth.interactable = true;
                    levelingView.boostHealthDuration.fillAmount = 0;
                    levelingView.boostHealthCooldown.enabled = false;
                }).AddTo(disposables);
                // Locked right away and unlocked only by the cooldown timer above.
                levelingView.boostHealth.interactable = false;
                levelingView.BoostHealth(boost.duration);
            }
            else if (boostName == "boostHealthAuto")
            {
                BGGameAnalytics.Instance.LogBoostClick("boostHealthAuto");
                Boost boost = XmlManager.Instance.GetBoost("boostHealthAuto", levelBoostHealthAuto);
                // Auto boosts change no click value; CheckPassive adds value × elapsed seconds for
                // duration seconds, e.g. value 2 for 30 seconds gives about 60 points.
                valuePassiveHealth = boost.value;
                timePassiveHealth = boost.duration;
                // Auto boosts have no duration timer here because CheckPassive stops once
                // timePassiveHealth runs out.
                boostHealthAutoCooldown = boost.cooldown;
                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ =>
                {
                    levelingView.boostHealthAuto.interactable = true;
                    levelingView.boostHealthAutoDuration.fillAmount = 0;
                    levelingView.boostHealthAutoCooldown.enabled = false;
                }).AddTo(disposables);
                levelingView.boostHealthAuto.interactable = false;
                levelingView.BoostHealthAuto(boost.duration);
            }
            else if (boostName == "boostDamage")
            {
                BGGameAnalytics.Instance.LogBoostClick("boostDamage");
                Boost boost = XmlManager.Instance.GetBoost("boostDamage", levelBoostDamage);
                // Same steps as the health boost, applied to damage.
                valueActiveDamage = boost.value;
                boostDamageCooldown = boost.cooldown;
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
                {
                    if (levelingView.boostDamageDuration.fillAmount == 1)
                        valueActiveDamage = 1;
                }).AddTo(disposables);
                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ =>
                {
                    levelingView.boostDamage.interactable = true;
                    levelingView.boostDamageDuration.fillAmount = 0;
                    levelingView.boostDamageCooldown.enabled = false;
                }).AddTo(disposables);
                levelingView.boostDamage.interactable = false;
                levelingView.BoostDamage(boost.duration);

            }
            else if (boostName == "boostDamageAuto")
            {
                BGGameAnalytics.Instance.LogBoostClick("boostDamageAuto");
                Boost boost = XmlManager.Instance.GetBoost("boostDamageAuto", levelBoostDamageAuto);
                // Same steps as the health auto boost, applied to damage.
                valuePassiveDamage = boost.value;
                timePassiveDamage = boost.duration;
                boostDamageAutoCooldown = boost.cooldown;
                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ =>
                {
                    levelingView.boostDamageAuto.interactable = true;
                    levelingView.boostDamageAutoDuration.fillAmount = 0;
                    levelingView.boostDamageAutoCooldown.enabled = false;
                }).AddTo(disposables);
                levelingView.boostDamageAuto.interactable = false;
                levelingView.BoostDamageAuto(boost.duration);

            }
        }
        else if (msg.id == GameShareData.EVENT_RATE_US_RATED)
        {
            // Rate-us reward: both active boosts start without setting a cooldown or locking the
            // buttons.
            Boost boost = XmlManager.Instance.GetBoost("boostHealth", levelBoostHealth);
            valueActiveHealth = boost.value;
            Debug.Log("lvl: " + levelBoostHealth);
            Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
            {
                if (levelingView.boostHealthDuration.fillAmount == 1)
                    valueActiveHealth = 1;
                // The duration display is cleared only if no cooldown is counting, so a running
                // cooldown keeps its display.
                if (boostHealthCooldown <= 0)
                {
                    levelingView.boostHealthDuration.fillAmount = 0;
                    levelingView.boostHealthCooldown.enabled = false;
                }
            }).AddTo(disposables);

            levelingView.BoostHealth(boost.duration);

            boost = XmlManager.Instance.GetBoost("boostDamage", levelBoostDamage);
            valueActiveDamage = boost.value;
            Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ =>
            {
                if (levelingView.boostDamageDuration.fillAmount == 1)
                    valueActiveDamage = 1;
                if (boostDamageCooldown <= 0)
                {
                    levelingView.boostDamageDuration.fillAmount = 0;
                    levelingView.boostDamageCooldown.enabled = false;
                }
            }).AddTo(disposables);

            levelingView.BoostDamage(boost.duration);
        }
    }

    /// <summary>
    /// Runs every frame through EveryUpdate; each stat's auto boost is handled on its own.
    /// </summary>
    void CheckPassive()
    {
        if (timePassiveHealth > 0)
        {
            // Counts the remaining auto time down by frame time, so the boost lasts its duration
            // in seconds whatever the frame rate.
            timePassiveHealth -= Time.deltaTime;
            if (levelHealth < maxLevelHealth)
            {
                // Frame-scaled gain, e.g. value 5 at 60 fps adds about 0.083 per frame, 5 per
                // second.
                scoreHealth += valuePassiveHealth * Time.deltaTime;
            }
            GameRoot.Instance.scoreHealth = scoreHealth;
            // Called every frame while the boost runs, so a level-up happens within the frame the
            // threshold is passed.
            CheckHealth();

            // Spawns valuePassiveHealth foods on every frame while the boost runs, not once per
            // second.
            for (int i= 0; i < valuePassiveHealth; i++)
            {
                int foodIndex = UnityEngine.Random.Range(0, foodHealth.Count);
                GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodHealth[foodIndex].prefab);
                
                levelingView.SpawnAutoFood(foodPrefab);
            }
        }

        if (timePassiveDamage > 0)
        {
            timePassiveDamage -= Time.deltaTime;
            if (levelDamage < maxLevelDamage)
            {
                scoreDamage += valuePassiveDamage * Time.deltaTime;
            }
            GameRoot.Instance.scoreDamage = scoreDamage;
            CheckDamage();

            for (int i = 0; i < valuePassiveDamage; i++)
            {
                int foodIndex = UnityEngine.Random.Range(0, foodDamage.Count);
                GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodDamage[foodIndex].prefab);
                levelingView.SpawnAutoFood(foodPrefab);
            }
        }
    }

    /// <summary>
    /// Called once per second by the timer from OnPostLoad; each positive counter loses one second
    /// and its display is redrawn.
    /// </summary>
    void CheckCoolDowns()
    {
        if (boostHealthCooldown > 0)
        {
            boostHealthCooldown--;
            levelingView.BoostHealthCooldown(boostHealthCooldown);
        }
        if (boostHealthAutoCooldown > 0)
        {
            boostHealthAutoCooldown--;
            levelingView.BoostHealthAutoCooldown(boostHealthAutoCooldown);
        }
        if (boostDamageCooldown > 0)
        {
            boostDamageCooldown--;
            levelingView.BoostDamageCooldown(boostDamageCooldown);
        }
        if (boostDamageAutoCooldown > 0)
        {
            boostDamageAutoCooldown--;
            levelingView.BoostDamageAutoCooldown(boostDamageAutoCooldown);
        }
        // Ad bonus tick: one food per stat at fixed screen points and passiveBonus score per stat
        // below its max.
        if (boostAdLevelingTimeLeft > 0)
        {
            int foodDamageIndex = UnityEngine.Random.Range(0, foodDamage.Count);
            GameObject foodDamagePrefab = ResourceManager.Instance.GetPrefab(foodDamage[foodDamageIndex].prefab);
            levelingView.SpawnFood(new Vector2(1000, 500), foodDamagePrefab);

            int foodHealthIndex = UnityEngine.Random.Range(0, foodHealth.Count);
            GameObject foodHealthPrefab = ResourceManager.Instance.GetPrefab(foodHealth[foodHealthIndex].prefab);
            levelingView.SpawnFood(new Vector2(200, 500), foodHealthPrefab);

            if (levelDamage < maxLevelDamage)
            {
                scoreDamage += passiveBonus;
            }
            if (levelHealth < maxLevelHealth)
            {
                scoreHealth += passiveBonus;
            }
            boostAdLevelingTimeLeft--;
            // Splits the remaining seconds into h:m:s without zero padding, e.g. 3725 gives 5 s
            // and 62 min, hence 1 h and 62 - 60 = 2 min, shown as "1:2:5".
            int secondsLeft = (int)(GameRoot.Instance.boostAdLevelingTimeLeft % 60);
            int minutesLeft = (int)(GameRoot.Instance.boostAdLevelingTimeLeft / 60);
            int hoursLeft = (int)(minutesLeft / 60f);
            minutesLeft -= hoursLeft * 60;
            levelingView.timeLeftText.text = hoursLeft + ":" + minutesLeft + ":" + secondsLeft;
            GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
            GameRoot.Instance.scoreDamage = scoreDamage;
            GameRoot.Instance.scoreHealth = scoreHealth;

            // Run after both scores are saved, so a level-up resets a score that GameRoot already
            // holds.
            CheckDamage();
            CheckHealth();
        }
        else if (boostAdLevelingTimeLeft < 0)
        {
            boostAdLevelingTimeLeft = 0;
            GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
        }

        // Mirrored to GameRoot each second, so a save at any moment sees current cooldowns.
        GameRoot.Instance.boostDamageAutoCooldown = boostDamageAutoCooldown;
        GameRoot.Instance.boostDamageCooldown = boostDamageCooldown;
        GameRoot.Instance.boostHealthCooldown = boostHealthCooldown;
        GameRoot.Instance.boostHealthAutoCooldown = boostHealthAutoCooldown;
        GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
    }

    /// <summary>
    /// Either levels up health when its score passes the threshold or, if not, only redraws the
    /// bar.
    /// </summary>
    void CheckHealth()
    {
        // Strict comparison: a score equal to the threshold does not level up.
        if (scoreHealth > attributeHealth.score)
        {
            
            // The level count is read again from XML; at the max level the level stays, but the
            // score below is still reset.
            if (levelHealth < XmlManager.Instance.GetAttributeLevelCount("health"))
            {
                levelHealth++;
                if (AudioService.Instance.GetSoundStatus())
                {
                    RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 2", Vector3.zero);
                }
                // Asks for a rating the first time both stats stand at 3 and no rating has been
                // stored; it is checked only at a level-up, so the stat reaching 3 second triggers
                // it.
                if (levelHealth == 3 && levelDamage == 3 && PlayerPrefs.GetInt("PLAYER_PREFS_RATE_US",0) == 0)
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_RATE_US, null));
                // Same rule for the tutorial prompt when both stats reach 10.
                if (levelHealth == 10 && levelDamage == 10)
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "leveling navigation to upgrade"));
                }
                BGGameAnalytics.Instance.LogLevelHealth(levelHealth);
                levelingView.RenderLevelUpText("Health");
                Background sceneBackground = XmlManager.Instance.GetBackground(levelHealth, levelDamage);
                if (sceneBackground != null)
                {
                    // The background for the new level pair is loaded from Resources under
                    // "Prefabs/" and swapped in when it arrives; a null asset leaves the scene as
                    // it was.
                    Resources.LoadAsync<GameObject>("Prefabs/" + sceneBackground.name).AsAsyncOperationObservable(null).Subscribe(x =>
                    {
                        if (x.asset != null)
                        {
                            GameObject prefab = x.asset as GameObject;
                            levelingView.RefreshScene(prefab);
                            prefab = null;
                            sceneBackground = null;
                        }
                    });
                }
            }
            

            // The excess is not carried over: threshold 100 and score 130 give one level and a
            // score of 0, so one call raises at most one level.
            scoreHealth = 0;

            // Boost buttons are re-checked for the new level pair; this path only shows buttons.
            availableBoosts = XmlManager.Instance.GetAvailableBoosts(levelHealth, levelDamage, "Leveling");

            if (availableBoosts.Contains("boostHealth"))
                levelingView.boostHealth.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostHealthAuto"))
                levelingView.boostHealthAuto.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostDamage"))
                levelingView.boostDamage.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostDamageAuto"))
                levelingView.boostDamageAuto.gameObject.SetActive(true);

            GameRoot.Instance.levelHealth = levelHealth;
            GameRoot.Instance.scoreHealth = scoreHealth;
            // Reloads the threshold, food list and level label for the new level and redraws the
            // bars.
            InitAttributes();
        }
        else
        {
            ComputeHealth();
        }
    }

    /// <summary>
    /// Same steps as CheckHealth, applied to damage.
    /// </summary>
    void CheckDamage()
    {
        if (scoreDamage > attributeDamage.score)
        {
            if (levelDamage < XmlManager.Instance.GetAttributeLevelCount("damage"))
            {
                levelDamage++;
                if (AudioService.Instance.GetSoundStatus())
                {
                    RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 2", Vector3.zero);
                }
                if (levelHealth == 3 && levelDamage == 3 && PlayerPrefs.GetInt("PLAYER_PREFS_RATE_US", 0) == 0)
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_RATE_US, null));
                if (levelHealth == 10 && levelDamage == 10)
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "leveling navigation to upgrade"));
                BGGameAnalytics.Instance.LogLevelDamage(levelDamage);
                levelingView.RenderLevelUpText("Damage");
                Background sceneBackground = XmlManager.Instance.GetBackground(levelHealth, levelDamage);
                if (sceneBackground != null)
                {
                    Resources.LoadAsync<GameObject>("Prefabs/" + sceneBackground.name).AsAsyncOperationObservable(null).Subscribe(x =>
                    {
                        if (x.asset != null)
                        {
                            GameObject prefab = x.asset as GameObject;
                            levelingView.RefreshScene(prefab);
                            prefab = null;
                            sceneBackground = null;
                        }
                    });
                }
            }

            scoreDamage = 0;

            availableBoosts = XmlManager.Instance.GetAvailableBoosts(levelHealth, levelDamage, "Leveling");

            if (availableBoosts.Contains("boostHealth"))
                levelingView.boostHealth.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostHealthAuto"))
                levelingView.boostHealthAuto.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostDamage"))
                levelingView.boostDamage.gameObject.SetActive(true);
            if (availableBoosts.Contains("boostDamageAuto"))
                levelingView.boostDamageAuto.gameObject.SetActive(true);

            GameRoot.Instance.levelDamage = levelDamage;
            GameRoot.Instance.scoreDamage = scoreDamage;
            InitAttributes();
        }
        else
        {
            ComputeDamage();
        }
    }

    private void ComputeHealth()
    {
        // Bar fill as a fraction of the threshold, e.g. 25 / 100 = 0.25; float division by a zero
        // threshold gives infinity or NaN instead of throwing.
        float percentage = scoreHealth / totalHealth;
        levelingView.RenderBarHealth(percentage);
    }

    private void ComputeDamage()
    {
        float percentage = scoreDamage / totalDamage;
        levelingView.RenderBarDamage(percentage);
    }

    /// <summary>
    /// Builds the scene from prefabs requested in OnLoad, which must be available by the time
    /// EVENT_POST_LOAD arrives.
    /// </summary>
    private void InitWorld()
    {
        character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        GameObject prefab = ResourceManager.Instance.GetPrefab(character.prefab);
        levelingView.RefreshCharacter(prefab);

        // Without a background for this level pair the scene keeps whatever it had.
        Background sceneBackground = XmlManager.Instance.GetBackground(levelHealth,levelDamage);
        if (sceneBackground != null)
        {
            prefab = ResourceManager.Instance.GetPrefab(sceneBackground.name);
            levelingView.RefreshScene(prefab);
            prefab = null;
            sceneBackground = null;
        }

        prefab = null;
    }

    /// <summary>
    /// Reloads everything tied to the current levels: thresholds, food lists, bar denominators,
    /// labels and bar fill.
    /// </summary>
    private void InitAttributes()
    {
        attributeHealth = XmlManager.Instance.GetAttributeByLevel("health", levelHealth);
        attributeDamage = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);

        foodHealth = XmlManager.Instance.GetFoodByLevel("health", levelHealth);
        foodDamage = XmlManager.Instance.GetFoodByLevel("damage", levelDamage);

        totalHealth = attributeHealth.score;
        totalDamage = attributeDamage.score;

        // Below the max the label shows the level number; at the max it shows "Max".
        if (levelHealth < maxLevelHealth)
        {
            levelingView.RenderTextBarHealth(levelHealth.ToString());
        }
        else
        {
            levelingView.RenderTextBarHealth("Max");
        }
        if (levelDamage < maxLevelDamage)
        {
            levelingView.RenderTextBarDamage(levelDamage.ToString());
        }
        else
        {
            levelingView.RenderTextBarDamage("Max");
        }
        ComputeHealth();
        ComputeDamage();
    }

    /// <summary>
    /// One-shot timers unlock each button after its remaining cooldown; a zero cooldown makes its
    /// timer due right away, so the button starts unlocked.
    /// </summary>
    void InitCooldowns()
    {
        Observable.Timer(TimeSpan.FromSeconds(boostHealthCooldown)).Subscribe(_ =>
        {
            levelingView.boostHealth.interactable = true;
            levelingView.boostHealthDuration.fillAmount = 0;
            levelingView.boostHealthCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostHealthAutoCooldown)).Subscribe(_ =>
        {
            levelingView.boostHealthAuto.interactable = true;
            levelingView.boostHealthAutoDuration.fillAmount = 0;
            levelingView.boostHealthAutoCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostDamageCooldown)).Subscribe(_ =>
        {
            levelingView.boostDamage.interactable = true;
            levelingView.boostDamageDuration.fillAmount = 0;
            levelingView.boostDamageCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostDamageAutoCooldown)).Subscribe(_ =>
        {
            levelingView.boostDamageAuto.interactable = true;
            levelingView.boostDamageAutoDuration.fillAmount = 0;
            levelingView.boostDamageAutoCooldown.enabled = false;
        }).AddTo(disposables);
    }

    /// <summary>
    /// Spawns amount health foods at one point, one per frame; amount 0 spawns nothing.
    /// </summary>
    private IEnumerator SpawnFoodHealth(Vector2 position, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            int foodIndex = UnityEngine.Random.Range(0, foodHealth.Count);
            GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodHealth[foodIndex].prefab);
            levelingView.SpawnFood(position, foodPrefab);
            // Waiting for the frame's end spreads the burst over frames instead of creating all
            // the food in one frame.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Same as SpawnFoodHealth, drawing from the damage food list.
    /// </summary>
    private IEnumerator SpawnFoodDamage(Vector2 position, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            int foodIndex = UnityEngine.Random.Range(0, foodDamage.Count);
            GameObject foodPrefab = ResourceManager.Instance.GetPrefab(foodDamage[foodIndex].prefab);
            levelingView.SpawnFood(position, foodPrefab);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Credits the time since OnDisable last saved a timestamp; the default "0" means none was
    /// saved, and nothing is credited.
    /// </summary>
    private void CalculatePassive()
    {
        string lastTime = PlayerPrefs.GetString("PLAYER_PREFS_TIME_LEVELING", "0");
        long pastTime = Int64.Parse(lastTime);
        if (pastTime != 0)
        {
            long actualTime = GetLongTime();
            // Milliseconds become whole seconds, then are capped at SECONDS_MAX_PASSIVE, so a long
            // absence counts as that maximum.
            int secInBg = (int)((actualTime - pastTime) / 1000);
            if (secInBg > GameShareData.SECONDS_MAX_PASSIVE)
            {
                secInBg = GameShareData.SECONDS_MAX_PASSIVE;
            }
            // Each cooldown is reduced by the time away and never goes below 0.
            if (boostHealthCooldown > secInBg)
            {
                boostHealthCooldown -= secInBg;
            }
            else
            {
                boostHealthCooldown = 0;
            }
            if (boostHealthAutoCooldown > secInBg)
            {
                boostHealthAutoCooldown -= secInBg;
            }
            else
            {
                boostHealthAutoCooldown = 0;
            }
            if (boostDamageCooldown > secInBg)
            {
                boostDamageCooldown -= secInBg;
            }
            else
            {
                boostDamageCooldown = 0;
            }
            if (boostDamageAutoCooldown > secInBg)
            {
                boostDamageAutoCooldown -= secInBg;
            }
            else
            {
                boostDamageAutoCooldown = 0;
            }
            // The ad bonus pays only for time it was still running, e.g. 300 s left and 1000 s
            // away gives 0.1 × 300 = 30 points per stat and ends the bonus; 100 s away gives 10
            // points and leaves 200 s.
            if (boostAdLevelingTimeLeft > 0)
            {
                if (boostAdLevelingTimeLeft < secInBg)
                {
                    scoreHealth += (passiveBonus * boostAdLevelingTimeLeft);
                    scoreDamage += (passiveBonus * boostAdLevelingTimeLeft);
                    boostAdLevelingTimeLeft = 0;
                    GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
                    // Each check raises at most one level, so a large credit past the threshold
                    // still gives one level.
                    CheckDamage();
                    CheckHealth();
                }
                else
                {
                    scoreHealth += (passiveBonus * secInBg);
                    scoreDamage += (passiveBonus * secInBg);
                    boostAdLevelingTimeLeft -= secInBg;
                    GameRoot.Instance.boostAdLevelingTimeLeft = boostAdLevelingTimeLeft;
                    CheckDamage();
                    CheckHealth();
                }
            }
            GameRoot.Instance.scoreDamage = scoreDamage;
            GameRoot.Instance.scoreHealth = scoreHealth;
        }
    }

    long GetLongTime()
    {
        // Milliseconds since the Unix epoch in UTC, the format CalculatePassive expects.
        DateTime origin = new DateTime(1970, 1, 1);
        TimeSpan diff = DateTime.UtcNow - origin;
        return (long)diff.TotalMilliseconds;
    }

    /// <summary>
    /// Called every dronePeriod seconds; walks droneSequence one entry per call.
    /// </summary>
    void LaunchDrone()
    {
        if (currentNumberForDrone < droneSequence.Length)
        {
            if (droneSequence[currentNumberForDrone] == 0)
            {
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE, null));
                currentNumberForDrone++;
            }
            else
            {
                // An ad drone is launched only if an ad is available; otherwise this slot is
                // skipped, but the index still advances.
                if (BGMediationService.Instance.IsAvailable())
                {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a boost!"));
                    currentNumberForDrone++;
                }
                else
                {
                    currentNumberForDrone++;
                }
            }
        }
        else
        {
            // After the last entry this call resets the index and launches a free drone, and the
            // next call uses entry 0, also free, so a full cycle takes 17 calls, 17 × 40 = 680
            // seconds.
            currentNumberForDrone = 0;
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE, null));
        }
    }
}
