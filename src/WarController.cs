/*
 * Runs a war in which a counter of enemy population for the current map is worn down by taps, a
 * repeating passive tick, damage for time spent away, and four boosts, and the war ends once the
 * counter reaches zero. Awake copies levels, population and cooldowns from GameRoot and hides
 * boost buttons that XmlManager does not offer. For a "ragnarok" map it hands control straight to
 * the view; otherwise OnLoad starts async loads, and the EVENT_POST_LOAD message subscribed in
 * OnEnable later runs OnPostLoad, which spawns characters, sets damage, applies offline progress
 * and starts the timers. OnMessage handles taps, boost buttons, free drone taps and drone ads, and
 * all of them change the shared enemyPopulation, damagePerSecond and cooldown fields. Every
 * subscription goes into one CompositeDisposable, which OnDisable disposes before it writes the
 * state back to GameRoot and saves the timestamp that CalculatePassive reads on the next load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FMODUnity;
using UniRx;
using System;
using System.Linq;

/// <summary>
/// Holds all war state for one scene and is the only writer of that state until OnDisable copies it
/// back to GameRoot.
/// </summary>
public class WarController : MonoBehaviour
{
    /// <summary>
    /// View that draws the population bar, the boost buttons with their duration and cooldown
    /// overlays, and the scene.
    /// </summary>
    public WarView warView;
    /// <summary>
    /// Parent of spawned warriors. SpawnEnemies counts its children to pace enemy spawns, and
    /// FinishWar empties it.
    /// </summary>
    public Transform warriorContainer;
    /// <summary>
    /// Parent of spawned enemies. Its child count is the divisor in the pacing factor in
    /// SpawnEnemies.
    /// </summary>
    public Transform enemyContainer;
    /// <summary>
    /// Parent of meteor instances, cleared in FinishWar.
    /// </summary>
    public Transform boostContainer;
    public GameObject meteorPrefab;
    /// <summary>
    /// Scene object shown only while WaveStrike plays. OnPostLoad hides it at start.
    /// </summary>
    public GameObject wave;
    /// <summary>
    /// Camera used by SpawnDamageCoroutine to turn a screen point into a point inside damageParent.
    /// </summary>
    public Camera mainCamera;
    public GameObject warCanvas;
    //damage
    public GameObject damageTextPrefab;
    /// <summary>
    /// UI parent for floating damage numbers. Their anchored positions are local to this rect.
    /// </summary>
    public RectTransform damageParent;

    //character details
    private int levelDamage = 0;
    /// <summary>
    /// Passed to GetAvailableBoosts together with levelDamage, so the set of boost buttons depends
    /// on both levels.
    /// </summary>
    private int levelHealth = 0;
    /// <summary>
    /// Passed with levelPath to GetCharacterByLevelPath to pick the warrior character, both in
    /// OnLoad and in InitWarriors.
    /// </summary>
    private const int LEVEL_PREFAB = 7;
    /// <summary>
    /// Selects the warrior character through GetCharacterByLevelPath.
    /// </summary>
    private int levelPath = 0;

    //war logic
    private string currentMapWar;
    /// <summary>
    /// Damage per passive tick, per tap and per auto-click tick. InitDamage sets it to the damage
    /// attribute for levelDamage, and rage multiplies it.
    /// </summary>
    private float damagePerSecond;
    /// <summary>
    /// Remaining enemies. It is a long, so each float damage is truncated by a (long) cast before
    /// it is subtracted.
    /// </summary>
    private long enemyPopulation;
    /// <summary>
    /// Map data: full population, enemy characterId and scene prefab name. OnLoad sets it and
    /// InitWarriors reads it again.
    /// </summary>
    private MapSpecie mapSpecie;

    //boosts pvp
    private int levelBoostClickAuto = 0;
    /// <summary>
    /// Level used to look up rage boost data. It is applied the same way for button, drone and ad
    /// use.
    /// </summary>
    private int levelBoostRage = 0;
    private int levelBoostMeteor = 0;
    private int levelBoostWave = 0;

    //ragnarok
    private List<string> availableRagnarokPrefabs;

    //spawn pvp
    private GameObject warriorObj;
    private GameObject enemyObj;
    /// <summary>
    /// Vertical band for spawns of both sides. Warriors and enemies each take a random y between
    /// spawnMinY and spawnMaxY.
    /// </summary>
    private float spawnMaxY = 2.5f;
    private float spawnMinY = -2.5f;
    /// <summary>
    /// Seconds between warrior spawns. Enemy spawns divide it by a factor of at least 1, so enemies
    /// never spawn more slowly than this.
    /// </summary>
    private float spawnPeriod = 1.5f;
    /// <summary>
    /// Warriors are turned 180 degrees about Y, while enemies keep a zero rotation.
    /// </summary>
    private Vector3 rotationWarrior = new Vector3(0, 180, 0);
    private Vector3 rotationEnemy = new Vector3(0, 0, 0);
    /// <summary>
    /// Scale given to each newly spawned warrior. Rage sets it to 1.4 and its end timer restores 1,
    /// so only warriors spawned during rage come out larger.
    /// </summary>
    private Vector3 warriorScale = new Vector3(1, 1, 1);
    /// <summary>
    /// Seconds left on each boost. WarPassive counts them down, CalculatePassive reduces them by
    /// time away, and GameRoot carries them between sessions.
    /// </summary>
    private float boostClickAutoCooldown;
    private float boostRageCooldown;
    private float boostMeteorCooldown;
    private float boostWaveCooldown;

    //boosts
    private List<string> availableBoosts;

    /// <summary>
    /// Both the interval of the passive timer and the amount taken off each cooldown per tick, so
    /// the cooldowns count in seconds only while the two stay equal.
    /// </summary>
    private float timeValue = 1.0f;

    //subscribes
    private CompositeDisposable disposables;

    //drone dependant
    private float dronePeriod = 40;
    /// <summary>
    /// Schedule of drone launches read by LaunchDrone: 0 launches a free drone and 1 offers an ad
    /// drone. After the last entry the cursor resets to 0 with one extra free launch.
    /// </summary>
    private int[] droneSequence = { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1, 0, 1, 0, 1, 1 };
    /// <summary>
    /// Cursor into droneSequence. LaunchDrone advances it on every launch attempt, including an ad
    /// slot skipped because no ad is available.
    /// </summary>
    private int currentNumberForDrone;
    /// <summary>
    /// Boost that the next drone reward grants. It is picked at random when an ad drone launches
    /// and again on a free drone tap, and EVENT_ADS_START reads whatever value it holds.
    /// </summary>
    private string droneBoostId = "boostClickAuto";

    //ramdom colors
    List<Color> textColors = new List<Color>() { BGColor.HexToColor("49BEB8FF"), BGColor.HexToColor("B746C6FF"),
        BGColor.HexToColor("83C2D0FF"), BGColor.HexToColor("235766FF"), BGColor.HexToColor("DF4745FF"),
        BGColor.HexToColor("75114EFF"), BGColor.HexToColor("7C362DFF") };

	/// <summary>
	/// Must run before OnEnable subscribes to messages, so disposables is created here.
	/// </summary>
	void Awake () 
	{
        disposables = new CompositeDisposable();

        //character stats
        levelPath = GameRoot.Instance.levelPath;
        levelDamage = GameRoot.Instance.levelDamage;
        levelHealth = GameRoot.Instance.levelHealth;

        currentMapWar = GameRoot.Instance.currentMapWar;
        enemyPopulation = GameRoot.Instance.enemyPopulation;

        //get levels for boosts
        levelBoostClickAuto = GameRoot.Instance.levelBoostClickAuto;
        levelBoostRage = GameRoot.Instance.levelBoostRage;
        levelBoostMeteor = GameRoot.Instance.levelBoostMeteor;
        levelBoostWave = GameRoot.Instance.levelBoostWave;

        // List of boost ids, used both to hide buttons and as the pool for random drone boosts.
        // LaunchDrone does nothing while it is empty.
        availableBoosts = XmlManager.Instance.GetAvailableBoosts(levelHealth, levelDamage, "War");

        //show available boosts
        if (!availableBoosts.Contains("boostClickAuto"))
        {
            warView.boostClickAuto.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostRage"))
        {
            warView.boostRage.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostMeteor"))
        {
            warView.boostMeteor.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostWave"))
        {
            warView.boostWave.gameObject.SetActive(false);
        }

        // Cooldowns are the ones left from the last session. CalculatePassive reduces them by the
        // time away before InitCooldowns schedules the button re-enables.
        boostClickAutoCooldown = GameRoot.Instance.boostClickAutoCooldown;
        boostRageCooldown = GameRoot.Instance.boostRageCooldown;
        boostMeteorCooldown = GameRoot.Instance.boostMeteorCooldown;
        boostWaveCooldown = GameRoot.Instance.boostWaveCooldown;

        //ragnarok
        if(currentMapWar == "ragnarok")
        {
            // Ragnarok takes none of the normal war path: the war canvas is hidden, the view
            // renders its own fight, and the object and component are turned off, so no loading or
            // timers start here.
            warCanvas.gameObject.SetActive(false);
            warView.RenderRagnarokFight();
            gameObject.SetActive(false);
            this.enabled = false;
        }
        else
        {
            // Starts the async loads. The war itself only starts when EVENT_POST_LOAD reaches
            // OnPostLoad.
            OnLoad();
        }
	}

    /// <summary>
    /// Requests every asset OnPostLoad will fetch synchronously: the map sprite, both character
    /// prefabs and the scene prefab. OnPostLoad reads them with GetSprite and GetPrefab under the
    /// same keys.
    /// </summary>
    void OnLoad()
    {
        //get map data
        mapSpecie = XmlManager.Instance.GetSpecieById(currentMapWar);

        // The warrior is chosen by level path and the enemy by the map's characterId. Their
        // prefabProfil names are the keys used later by InitWarriors.
        Character warriorChar = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        Character enemyChar = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);

        ResourceManager.Instance.LoadSpriteAsync(currentMapWar);
        ResourceManager.Instance.LoadPrefabAsync(warriorChar.prefabProfil);
        ResourceManager.Instance.LoadPrefabAsync(enemyChar.prefabProfil);
        ResourceManager.Instance.LoadPrefabAsync(mapSpecie.scenePrefab);
    }

    /// <summary>
    /// Order matters here. InitDamage must come before CalculatePassive because offline damage is
    /// secondsPassed times damagePerSecond. CalculatePassive must come before InitCooldowns so the
    /// re-enable timers use the reduced cooldowns. InitWarriors yields first, so its spawns happen
    /// after this method returns.
    /// </summary>
    void OnPostLoad()
    {
        //warriors
        StartCoroutine(InitWarriors());

        //dmg
        InitDamage();

        //world
        InitWorld();

        //passive dmg
        CalculatePassive();

        //cooldowns
        InitCooldowns();

        //if war has finished
        if (enemyPopulation <= 0)
        {
            // A war already at zero, for example because offline damage finished it in
            // CalculatePassive, shows "0/population" with a fill value of 1 and goes straight to
            // FinishWar.
            string barHealth = 0 + "/" + mapSpecie.population;
            warView.RenderBarEnemyPopulation(barHealth, 1);
            // FinishWar ends by disabling this component, which runs OnDisable and disposes the
            // timers subscribed below.
            StartCoroutine(FinishWar());
        }
        else
        {
            //courrutines
            Observable.FromCoroutine(() => SpawnWarriors()).Subscribe().AddTo(disposables);
            // This loop and the warrior loop on the previous line never end by themselves. They
            // stop only when disposables is disposed, because disposing a FromCoroutine
            // subscription stops its coroutine.
            Observable.FromCoroutine(() => SpawnEnemies()).Subscribe().AddTo(disposables);
        }
        // The wave stays hidden until WaveStrike shows it for its animation.
        wave.SetActive(false);

        //render data
        timeValue = 1.0f;
        // Tells the tutorial listener that the population bar is now on screen.
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "war population"));
        // Bar text and fill share one formula across the file. For example, 750 left of 1000 gives
        // "750/1000" and 0.75.
        string barPopulation = (int)enemyPopulation + "/" + mapSpecie.population;
        float barValue = (float)enemyPopulation / mapSpecie.population;
        warView.RenderBarEnemyPopulation(barPopulation, barValue);

        //passive dmg
        Observable.Timer(TimeSpan.FromSeconds(timeValue)).RepeatSafe().Subscribe(_ =>
        {
            // Timer emits once and completes, and RepeatSafe subscribes again, so WarPassive runs
            // every timeValue seconds until disposal.
            WarPassive();
        }).AddTo(disposables);

        //drone
        Observable.Timer(TimeSpan.FromSeconds(dronePeriod)).RepeatSafe().Subscribe(_ =>
        {
            // Same repeat pattern with dronePeriod, so LaunchDrone runs every 40 seconds. The
            // first launch comes 40 seconds in.
            LaunchDrone();
        }).AddTo(disposables);

        //render enemy
        Sprite enemyPreview = ResourceManager.Instance.GetSprite(currentMapWar);
        // Uses the sprite loaded in OnLoad under the map id.
        warView.RenderEnemyPreview(enemyPreview);

        //turn off blocker
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

    /// <summary>
    /// All five listeners route into OnMessage, except the post-load one. They go into the same
    /// disposables as the war timers, so OnDisable removes both together.
    /// </summary>
    void OnEnable()
    {
        // Tap messages carry the screen position in msg.data as a Vector2, or null.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_CLICK_AREA).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_WAR_BOOST).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_ADS_START).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED).Subscribe(msg => OnMessage(msg)).AddTo(disposables);
        // This is the only path to OnPostLoad. Without it the war never starts.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_POST_LOAD).Subscribe(msg => OnPostLoad()).AddTo(disposables);
    }

    void OnDisable()
    {
        // Disposing first stops every timer and spawner, so nothing changes the fields after they
        // are copied below.
        disposables.Dispose();

        // Saves milliseconds since the Unix epoch as text. CalculatePassive parses it on the next
        // load to measure time away.
        PlayerPrefs.SetString("PLAYER_PREFS_TIME_WAR", GetLongTime().ToString());

        GameRoot.Instance.enemyPopulation = enemyPopulation;
        GameRoot.Instance.boostClickAutoCooldown = boostClickAutoCooldown;
        GameRoot.Instance.boostRageCooldown = boostRageCooldown;
        GameRoot.Instance.boostMeteorCooldown = boostMeteorCooldown;
        GameRoot.Instance.boostWaveCooldown = boostWaveCooldown;
        GameRoot.Instance.SaveProgress();
    }

    #region Messages
    /// <summary>
    /// 1003 is a tap, 1019 a boost button, 1020 a tap on the free drone, and 1008 a watched drone ad
    /// that grants the offered boost at full strength.
    /// </summary>
    public void OnMessage(MessageBase msg)
    {
        //passive damage
        if (msg.id == GameShareData.EVENT_CLICK_AREA)
        {
            // A tap deals damage only while enemies remain. A tap at zero draws the finished bar
            // and starts FinishWar instead.
            if (enemyPopulation > 0)
            {
                // One tap removes damagePerSecond truncated to a whole number. For example, 12.7
                // removes 12.
                enemyPopulation = enemyPopulation - (long)damagePerSecond;

                if (enemyPopulation < 0)
                {
                    enemyPopulation = 0;
                }

                // Taps without a position still deal damage but show no floating number.
                if (msg.data != null)
                {
                    Vector2 dpos = (Vector2)msg.data;
                    // Each number gets a color picked at random from textColors.
                    StartCoroutine(SpawnDamageCoroutine(dpos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));
                }

                string barPopulation = (int)enemyPopulation + "/" + mapSpecie.population;
                float barValue = (float)enemyPopulation / mapSpecie.population;
                warView.RenderBarEnemyPopulation(barPopulation, barValue);
            }
            else
            {
                string barHealth = 0 + "/" + mapSpecie.population;
                warView.RenderBarEnemyPopulation(barHealth, 1);
                StartCoroutine(FinishWar());
            }
        }
        //clicked a boost
        else if (msg.id == GameShareData.EVENT_WAR_BOOST)
        {
            // msg.data holds the boost id string. The four checks below are separate ifs, so an
            // unknown id does nothing.
            string boostType = (string)msg.data;
            //auto click boost
            if (boostType == "boostClickAuto")
            {
                //analytics
                BGGameAnalytics.Instance.LogBoostClick("boostClickAuto");

                // Boost data depends on the boost's own level and supplies duration, cooldown and
                // value.
                Boost boostClickAutoData = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);
                // Starting the full cooldown now lets WarPassive count it down and lets OnDisable
                // save it.
                boostClickAutoCooldown = boostClickAutoData.cooldown;
                // Hits every 0.5 seconds until duration seconds have passed, so a duration of 10
                // gives about 20 hits of damagePerSecond each.
                Observable.Timer(TimeSpan.FromSeconds(0.5f)).RepeatSafe().Take(TimeSpan.FromSeconds(boostClickAutoData.duration)).Do(_ =>
                {
                    enemyPopulation = enemyPopulation - (long)damagePerSecond;

                    if (enemyPopulation < 0)
                    {
                        enemyPopulation = 0;
                    }

                    //spawn fake damage
                    float randomPosX = UnityEngine.Random.Range(100f, 900f);
                    // The random point is in screen pixels and becomes a local point in
                    // SpawnDamageCoroutine.
                    float randomPosY = UnityEngine.Random.Range(500f, 1500f);
                    Vector2 dpos = new Vector2(randomPosX, randomPosY);
                    StartCoroutine(SpawnDamageCoroutine(dpos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                    string barHealth = (int)enemyPopulation + "/" + mapSpecie.population;
                    float barValue = (float)enemyPopulation / mapSpecie.population;
                    warView.RenderBarEnemyPopulation(barHealth, barValue);
                }).Subscribe().AddTo(disposables);

                //cooldown
                Observable.Timer(TimeSpan.FromSeconds(boostClickAutoData.cooldown)).Subscribe(_ =>
                {
                    // Runs when the cooldown expires and unlocks the button, clearing its overlay
                    // and cooldown indicator.
                    warView.boostClickAuto.interactable = true;
                    warView.boostClickAutoDuration.fillAmount = 0;
                    warView.boostClickAutoCooldown.enabled = false;
                }).AddTo(disposables);

                // Locks the button for the whole cooldown, and the view animates the active
                // duration.
                warView.boostClickAuto.interactable = false;
                warView.BoostClickAuto(boostClickAutoData.duration);
            }
            //rage boost
            if (boostType == "boostRage")
            {
                //fmod sound
                if (AudioService.Instance.GetSoundStatus())
                {
                    // The sound plays only when sound is switched on in AudioService.
                    RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", Vector3.zero);
                }

                //analytics
                BGGameAnalytics.Instance.LogBoostClick("boostRage");

                //publish war character
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                // Rage value is a damage multiplier and its duration sets how long the bigger
                // warriors last.
                Boost boostRageData = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                //when not active
                Attribute currectAttribute = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);

                //for exception
                if (damagePerSecond == currectAttribute.value)
                {
                    // Multiplies only while damage still equals the base attribute, so pressing
                    // rage again mid-rage does not stack. With base 10 and value 2 damage becomes
                    // 20, and a second use sees 20 and leaves it. The value is cast to int first,
                    // so 2.5 acts as 2.
                    damagePerSecond = (int)boostRageData.value * damagePerSecond;
                }

                // Cooldown runs from the moment of use, in parallel with the duration.
                boostRageCooldown = boostRageData.cooldown;

                //scale boost
                warriorScale = new Vector3(1.4f, 1.4f, 1.4f);
                // When the duration ends, new warriors go back to scale 1 and InitDamage resets
                // damage to the base attribute value.
                Observable.Timer(TimeSpan.FromSeconds(boostRageData.duration)).Subscribe(_ =>
                {
                    warriorScale = new Vector3(1, 1, 1);
                    InitDamage();
                }).AddTo(disposables);

                //cooldown
                Observable.Timer(TimeSpan.FromSeconds(boostRageData.cooldown)).Subscribe(_ =>
                {
                    // Unlocks the rage button only when the full cooldown has run out.
                    warView.boostRage.interactable = true;
                    warView.boostRageDuration.fillAmount = 0;
                    warView.boostRageCooldown.enabled = false;
                }).AddTo(disposables);

                warView.boostRage.interactable = false;
                warView.BoostRage(boostRageData.duration);
            }
            //meteor boost
            if (boostType == "boostMeteor")
            {
                //analytics
                BGGameAnalytics.Instance.LogBoostClick("boostMeteor");

                // Meteor value is a fraction of the map's full population.
                Boost boostMeteorData = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                boostMeteorCooldown = boostMeteorData.cooldown;

                // Removes value times full population. For example, value 0.1 with population 1000
                // removes 100, however many enemies are left.
                enemyPopulation = enemyPopulation - (long)(boostMeteorData.value * mapSpecie.population);
                // The coroutine only plays the visual and publishes EVENT_METEOR_STRIKE; the
                // damage is already applied above.
                StartCoroutine(MeteorStrike());

                //cooldown
                Observable.Timer(TimeSpan.FromSeconds(boostMeteorData.cooldown)).Subscribe(_ =>
                {
                    warView.boostMeteor.interactable = true;
                    warView.boostMeteorDuration.fillAmount = 0;
                    warView.boostMeteorCooldown.enabled = false;
                }).AddTo(disposables);

                warView.boostMeteor.interactable = false;
                warView.BoostMeteor(boostMeteorData.duration);
            }
            //wave boost
            if (boostType == "boostWave")
            {
                //analytics
                BGGameAnalytics.Instance.LogBoostClick("boostWave");

                // Wave data follows the same rules as meteor: value is a fraction of the full
                // population.
                Boost boostWaveData = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                boostWaveCooldown = boostWaveData.cooldown;

                // For example, value 0.2 with population 1000 removes 200.
                enemyPopulation -= (long)(boostWaveData.value * mapSpecie.population);
                // Plays the wave and publishes EVENT_WAVE after its delay.
                StartCoroutine(WaveStrike());

                //cooldown
                Observable.Timer(TimeSpan.FromSeconds(boostWaveData.cooldown)).Subscribe(_ =>
                {
                    warView.boostWave.interactable = true;
                    warView.boostWaveDuration.fillAmount = 0;
                    warView.boostWaveCooldown.enabled = false;
                }).AddTo(disposables);

                warView.boostWave.interactable = false;
                warView.BoostWave(boostWaveData.duration);
            }

        }
        //user tapped the free drone
        else if (msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED)
        {
            // The free drone offers no boost, so one is picked at random here.
            droneBoostId = availableBoosts[UnityEngine.Random.Range(0, availableBoosts.Count)];

            //auto click boost
            if (droneBoostId == "boostClickAuto")
            {
                // A free drone gives the auto-click effect for half of the boost's duration.
                Boost boostClickAutoData = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);

                // When the half duration ends, the button is restored to match its own cooldown. A
                // running cooldown keeps it locked with the overlay shown, and no cooldown unlocks
                // it.
                Observable.Timer(TimeSpan.FromSeconds(boostClickAutoData.duration / 2)).Subscribe(_ =>
                {
                    if (boostClickAutoCooldown > 0)
                    {
                        // The button's own cooldown is still running, so it stays locked.
                        warView.boostClickAutoDuration.fillAmount = 1;
                        warView.boostClickAutoCooldown.enabled = true;
                    }
                    else
                    {
                        warView.boostClickAutoDuration.fillAmount = 0;
                        warView.boostClickAutoCooldown.enabled = false;
                        warView.boostClickAuto.interactable = true;
                    }
                }).AddTo(disposables);

                // Locks the button while the drone effect runs, so it can't be used on top of it.
                warView.boostClickAuto.interactable = false;
                warView.BoostClickAuto(boostClickAutoData.duration);

                // Same 0.5-second hits as the button boost, but for half the duration. A duration
                // of 10 gives about 10 hits.
                Observable.Timer(TimeSpan.FromSeconds(0.5f)).RepeatSafe().Take(TimeSpan.FromSeconds(boostClickAutoData.duration / 2)).Do(_ =>
                {
                    enemyPopulation = enemyPopulation - (long)damagePerSecond;

                    //spawn fake damage
                    float randomPosX = UnityEngine.Random.Range(100f, 900f);
                    float randomPosY = UnityEngine.Random.Range(500f, 1500f);
                    Vector2 dpos = new Vector2(randomPosX, randomPosY);
                    StartCoroutine(SpawnDamageCoroutine(dpos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                    // Clamps after the damage number is spawned; the number shows damagePerSecond
                    // either way.
                    if (enemyPopulation < 0)
                    {
                        enemyPopulation = 0;
                    }

                    string barHealth = (int)enemyPopulation + "/" + mapSpecie.population;
                    float barValue = (float)enemyPopulation / mapSpecie.population;
                    warView.RenderBarEnemyPopulation(barHealth, barValue);
                }).Subscribe().AddTo(disposables);
            }
            //rage boost
            if (droneBoostId == "boostRage")
            {
                //fmod sound
                if (AudioService.Instance.GetSoundStatus())
                {
                    RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", Vector3.zero);
                }

                //publish war character
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                Boost boostRageData = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                //when not active
                Attribute currectAttribute = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);

                //for exception
                if (damagePerSecond == currectAttribute.value)
                {
                    // The same non-stacking rule as the rage button applies, so a drone rage
                    // during a button rage leaves damage unchanged.
                    damagePerSecond = (int)boostRageData.value * damagePerSecond;
                }

                //scale boost
                warriorScale = new Vector3(1.4f, 1.4f, 1.4f);
                // Rage from a free drone lasts half the duration, then restores scale and base
                // damage and sets the button state by its own cooldown.
                Observable.Timer(TimeSpan.FromSeconds(boostRageData.duration / 2)).Subscribe(_ =>
                {
                    warriorScale = new Vector3(1, 1, 1);
                    InitDamage();

                    // If the button's own cooldown is still running, it stays locked with the
                    // cooldown overlay.
                    if (boostRageCooldown > 0)
                    {
                        warView.boostRageDuration.fillAmount = 1;
                        warView.boostRageCooldown.enabled = true;
                    }
                    else
                    {
                        warView.boostRageDuration.fillAmount = 0;
                        warView.boostRageCooldown.enabled = false;
                        warView.boostRage.interactable = true;
                    }
                }).AddTo(disposables);

                warView.boostRage.interactable = false;
                warView.BoostRage(boostRageData.duration);
            }
            //meteor boost
            if (droneBoostId == "boostMeteor")
            {
                // A free drone meteor uses half the boost value and sets no cooldown.
                Boost boostMeteorData = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                // For example, value 0.1 with population 1000 removes 50.
                enemyPopulation = enemyPopulation - (long)((boostMeteorData.value / 2) * mapSpecie.population);

                // Keeps the population at zero or above, so bar text and fill never go negative.
                if (enemyPopulation < 0)
                {
                    enemyPopulation = 0;
                }

                StartCoroutine(MeteorStrike());
            }
            //wave boost
            if (droneBoostId == "boostWave")
            {
                // A free drone wave also uses half the boost value and sets no cooldown.
                Boost boostWaveData = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                // For example, value 0.2 with population 1000 removes 100.
                enemyPopulation = enemyPopulation - (long)((boostWaveData.value / 2) * mapSpecie.population);

                if (enemyPopulation < 0)
                {
                    enemyPopulation = 0;
                }

                StartCoroutine(WaveStrike());
            }
        }
        //user watched the drone ad
        else if (msg.id == GameShareData.EVENT_ADS_START)
        {
            //auto click boost
            if (droneBoostId == "boostClickAuto")
            {
                // droneBoostId is the boost announced when the ad drone launched, unless a free
                // drone tap has picked another since.
                Boost boostClickAutoData = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);

                // After the full duration the button is restored according to its own cooldown,
                // which this reward does not start.
                Observable.Timer(TimeSpan.FromSeconds(boostClickAutoData.duration)).Subscribe(_ =>
                {
                    if (boostClickAutoCooldown > 0)
                    {
                        warView.boostClickAutoDuration.fillAmount = 1;
                        warView.boostClickAutoCooldown.enabled = true;
                    }
                    else
                    {
                        warView.boostClickAutoDuration.fillAmount = 0;
                        warView.boostClickAutoCooldown.enabled = false;
                        warView.boostClickAuto.interactable = true;
                    }
                }).AddTo(disposables);

                warView.boostClickAuto.interactable = false;
                warView.BoostClickAuto(boostClickAutoData.duration);

                // Full-length auto-click: with duration 10, about 20 hits every 0.5 seconds.
                Observable.Timer(TimeSpan.FromSeconds(0.5f)).RepeatSafe().Take(TimeSpan.FromSeconds(boostClickAutoData.duration)).Do(_ =>
                {
                    enemyPopulation = enemyPopulation - (long)damagePerSecond;

                    //spawn fake damage
                    float randomPosX = UnityEngine.Random.Range(100f, 900f);
                    float randomPosY = UnityEngine.Random.Range(500f, 1500f);
                    Vector2 dpos = new Vector2(randomPosX, randomPosY);
                    StartCoroutine(SpawnDamageCoroutine(dpos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                    if (enemyPopulation < 0)
                    {
                        enemyPopulation = 0;
                    }

                    string barHealth = (int)enemyPopulation + "/" + mapSpecie.population;
                    float barValue = (float)enemyPopulation / mapSpecie.population;
                    warView.RenderBarEnemyPopulation(barHealth, barValue);
                }).Subscribe().AddTo(disposables);
            }
            //rage boost
            if (droneBoostId == "boostRage")
            {
                //fmod sound
                if (AudioService.Instance.GetSoundStatus())
                {
                    RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", Vector3.zero);
                }

                //publish war character
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                Boost boostRageData = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                //when not active
                Attribute currectAttribute = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);

                //for exception
                if (damagePerSecond == currectAttribute.value)
                {
                    // The rage multiplier does not stack with a rage that is already active.
                    damagePerSecond = (int)boostRageData.value * damagePerSecond;
                }

                //scale boost
                warriorScale = new Vector3(1.4f, 1.4f, 1.4f);
                // Ends the ad rage after the full duration, restoring scale and damage and the
                // button state.
                Observable.Timer(TimeSpan.FromSeconds(boostRageData.duration)).Subscribe(_ =>
                {
                    warriorScale = new Vector3(1, 1, 1);
                    InitDamage();

                    if (boostRageCooldown > 0)
                    {
                        warView.boostRageDuration.fillAmount = 1;
                        warView.boostRageCooldown.enabled = true;
                    }
                    else
                    {
                        warView.boostRageDuration.fillAmount = 0;
                        warView.boostRageCooldown.enabled = false;
                        warView.boostRage.interactable = true;
                    }
                }).AddTo(disposables);

                warView.boostRage.interactable = false;
                warView.BoostRage(boostRageData.duration);
            }
            //meteor boost
            if (droneBoostId == "boostMeteor")
            {
                Boost boostMeteorData = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                // Full boost value: 0.1 of 1000 removes 100.
                enemyPopulation = enemyPopulation - (long)(boostMeteorData.value * mapSpecie.population);

                if (enemyPopulation < 0)
                {
                    enemyPopulation = 0;
                }

                StartCoroutine(MeteorStrike());
            }
            //wave boost
            if (droneBoostId == "boostWave")
            {
                Boost boostWaveData = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                // Full boost value, clamped at zero below.
                enemyPopulation = enemyPopulation - (long)(boostWaveData.value * mapSpecie.population);

                if (enemyPopulation < 0)
                {
                    enemyPopulation = 0;
                }

                StartCoroutine(WaveStrike());
            }
        }
    }
    #endregion

    /// <summary>
    /// Applies the time since the last save to cooldowns and population. A stored "0", which is
    /// also the default when nothing was saved, skips all of it.
    /// </summary>
    void CalculatePassive()
    {
        string localTime = PlayerPrefs.GetString("PLAYER_PREFS_TIME_WAR", "0");
        // The stored text is parsed as a long, so any non-numeric text makes long.Parse throw.
        long localWarDateTime = long.Parse(localTime);

        if (localWarDateTime != 0)
        {
            long currentWarTime = GetLongTime();
            // Milliseconds become whole seconds. For example, a save at 1,000,000 and a load at
            // 1,125,500 give 125 seconds.
            int secondsPassed = (int)((currentWarTime - localWarDateTime) / 1000);

            //boosts
            if (boostClickAutoCooldown > secondsPassed)
            {
                // A cooldown of 300 seconds with 125 seconds passed leaves 175. With 300 or more
                // seconds passed it becomes 0.
                boostClickAutoCooldown = boostClickAutoCooldown - secondsPassed;
            }
            else
            {
                boostClickAutoCooldown = 0;
            }

            if (boostRageCooldown > secondsPassed)
            {
                boostRageCooldown = boostRageCooldown - secondsPassed;
            }
            else
            {
                boostRageCooldown = 0;
            }

            if (boostMeteorCooldown > secondsPassed)
            {
                boostMeteorCooldown = boostMeteorCooldown - secondsPassed;
            }
            else
            {
                boostMeteorCooldown = 0;
            }

            if (boostWaveCooldown > secondsPassed)
            {
                boostWaveCooldown = boostWaveCooldown - secondsPassed;
            }
            else
            {
                boostWaveCooldown = 0;
            }

            //cap for resources
            if (secondsPassed > GameShareData.SECONDS_MAX_PASSIVE)
            {
                // Offline damage is capped at SECONDS_MAX_PASSIVE seconds. It is applied only when
                // the population is below the map's full population, so a war not yet damaged gets
                // none.
                if (enemyPopulation < mapSpecie.population)
                {
                    enemyPopulation = enemyPopulation - (long)(GameShareData.SECONDS_MAX_PASSIVE * damagePerSecond);
                }
            }
            else
            {
                if (enemyPopulation < mapSpecie.population)
                {
                    // For example, 125 seconds at 10 damage removes 1250. A result at or below
                    // zero is caught by the check in OnPostLoad, which finishes the war.
                    enemyPopulation = enemyPopulation - (long)(secondsPassed * damagePerSecond);
                }
            }
        }
    }

    long GetLongTime()
    {
        // Milliseconds since the Unix epoch, in the same unit that OnDisable saves and
        // CalculatePassive compares.
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    /// <summary>
    /// One passive tick: damage and cooldown countdown while enemies remain, otherwise the finished
    /// bar and FinishWar. State is mirrored to GameRoot either way.
    /// </summary>
    void WarPassive()
    {
        if (enemyPopulation > 0)
        {
            // Deals one tick of damagePerSecond, truncated to a whole number, and clamps at zero.
            enemyPopulation = enemyPopulation - (long)damagePerSecond;
            if (enemyPopulation < 0)
            {
                enemyPopulation = 0;
            }
            //show progress
            string barPopulation = enemyPopulation + "/" + mapSpecie.population;
            float barValue = (float)enemyPopulation / mapSpecie.population;
            warView.RenderBarEnemyPopulation(barPopulation, barValue);

            //boosts cooldown
            if (boostClickAutoCooldown > 0)
            {
                // Each tick takes timeValue off the cooldown and lets the view redraw it. The
                // button itself is unlocked by the timers in InitCooldowns or OnMessage.
                boostClickAutoCooldown = boostClickAutoCooldown - timeValue;
                warView.BoostClickAutoCooldown(boostClickAutoCooldown);
            }

            if (boostRageCooldown > 0)
            {
                boostRageCooldown = boostRageCooldown - timeValue;
                warView.BoostRageCooldown(boostRageCooldown);
            }

            if (boostMeteorCooldown > 0)
            {
                boostMeteorCooldown = boostMeteorCooldown - timeValue;
                warView.BoostMeteorCooldown(boostMeteorCooldown);
            }

            if (boostWaveCooldown > 0)
            {
                boostWaveCooldown = boostWaveCooldown - timeValue;
                warView.BoostWaveCooldown(boostWaveCooldown);
            }
        }
        else
        {
            // Zero enemies left: draws the finished bar and starts FinishWar.
            string barHealth = 0 + "/" + mapSpecie.population;
            warView.RenderBarEnemyPopulation(barHealth, 1);
            StartCoroutine(FinishWar());
        }

        // Copying every tick keeps GameRoot current even before OnDisable runs.
        GameRoot.Instance.enemyPopulation = enemyPopulation;
        GameRoot.Instance.boostClickAutoCooldown = boostClickAutoCooldown;
        GameRoot.Instance.boostRageCooldown = boostRageCooldown;
        GameRoot.Instance.boostMeteorCooldown = boostMeteorCooldown;
        GameRoot.Instance.boostWaveCooldown = boostWaveCooldown;
    }

    /// <summary>
    /// Resets damage to the base attribute value. This is also how rage ends, since the rage timers
    /// call it.
    /// </summary>
    void InitDamage()
    {
        // Reads the damage attribute for the current level.
        Attribute currectAttribute = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
        damagePerSecond = currectAttribute.value;
    }

    /// <summary>
    /// Fetches the prefabs loaded in OnLoad and stores them in warriorObj and enemyObj for the
    /// spawn loops, then places the first warriors.
    /// </summary>
    IEnumerator InitWarriors()
    {
        // The warrior is chosen the same way as in OnLoad, so GetPrefab finds the prefab that was
        // loaded.
        Character warriorChar = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        warriorObj = ResourceManager.Instance.GetPrefab(warriorChar.prefabProfil);

        mapSpecie = XmlManager.Instance.GetSpecieById(currentMapWar);
        Character enemyChar = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);

        //ragnarok match
        if (currentMapWar == "ragnarok")
        {
            // Names of enemy prefabs, from which SpawnEnemies picks one at random for each spawn
            // on this map.
            availableRagnarokPrefabs = XmlManager.Instance.GetEnemySpeciesForRagnarok();
        }

        // Fetches the enemy prefab loaded in OnLoad.
        enemyObj = ResourceManager.Instance.GetPrefab(enemyChar.prefabProfil);

        // Five warriors appear, one per frame, before the periodic spawner adds more; like that
        // spawner, they do not come to a war already won.
        for(int i=0; i<5; i++)
        {
            // Waiting a frame between spawns spreads the five instantiations over five frames.
            yield return new WaitForEndOfFrame();
            if (enemyPopulation > 0)
            {
                Vector2 warriorPos = new Vector2(UnityEngine.Random.Range(-4.5f, -3.5f), UnityEngine.Random.Range(spawnMinY, spawnMaxY));
                StartCoroutine(SpawnWarriorCoroutine(warriorObj, warriorPos, rotationWarrior, "warrior"));
            }
        }
    }

    /// <summary>
    /// Adds one warrior every spawnPeriod seconds at a random point on the left side, from x -4.5
    /// to -3.5.
    /// </summary>
    IEnumerator SpawnWarriors()
    {
        while (true)
        {
            float posY = UnityEngine.Random.Range(spawnMinY, spawnMaxY);
            Vector2 warriorPos = new Vector2(UnityEngine.Random.Range(-4.5f, -3.5f), posY);
            StartCoroutine(SpawnWarriorCoroutine(warriorObj, warriorPos, rotationWarrior, "warrior"));
            yield return new WaitForSeconds(spawnPeriod);
        }
    }

    /// <summary>
    /// Adds enemies on the right side, from x 3.5 to 4.5, faster when warriors outnumber them.
    /// </summary>
    IEnumerator SpawnEnemies()
    {
        while (true)
        {
            float posY = UnityEngine.Random.Range(spawnMinY, spawnMaxY);
            Vector2 enemyPos = new Vector2(UnityEngine.Random.Range(3.5f, 4.5f), posY);

            //ragnarok match
            if (currentMapWar == "ragnarok")
            {
                // On a ragnarok map each spawn picks a random prefab from
                // availableRagnarokPrefabs.
                enemyObj = ResourceManager.Instance.GetPrefab(availableRagnarokPrefabs[UnityEngine.Random.Range(0, availableRagnarokPrefabs.Count)]);
                StartCoroutine(SpawnWarriorCoroutine(enemyObj, enemyPos, rotationEnemy, "enemy"));
            }
            else
            {
                StartCoroutine(SpawnWarriorCoroutine(enemyObj, enemyPos, rotationEnemy, "enemy"));
            }

            // The ratio of warriors to enemies, at least 1, with 0.01 keeping the divisor above
            // zero. For example, 10 warriors and 4 enemies give 2.49, so the wait is 1.5 / 2.49 ≈
            // 0.6 seconds. With no enemies the factor is 1000 and the next spawn comes almost at
            // once.
            float factor = Mathf.Max(1, warriorContainer.childCount / (enemyContainer.childCount + 0.01f));
            yield return new WaitForSeconds(spawnPeriod / factor);
        }
    }

    /// <summary>
    /// Instantiates one character at the end of the frame. Because it is parented with
    /// worldPositionStays false, spawnPos and the rotation become local to the container.
    /// </summary>
    IEnumerator SpawnWarriorCoroutine(GameObject warriorPrefab, Vector2 spawnPos, Vector3 rotation, string characterId)
    {
        yield return new WaitForEndOfFrame();
        GameObject warriorTemp = Instantiate(warriorPrefab, spawnPos, Quaternion.identity);
        warriorTemp.transform.localEulerAngles = rotation;

        if (characterId == "warrior")
        {
            warriorTemp.transform.SetParent(warriorContainer, false);
            // Warriors take warriorScale at spawn, which is how rage enlarges only new warriors.
            // Enemies keep the prefab's scale.
            warriorTemp.transform.localScale = warriorScale;
        }
        else
        {
            warriorTemp.transform.SetParent(enemyContainer, false);
        }

        // Tags the instance as "warrior" or "enemy" for its WarriorBehaviour.
        warriorTemp.GetComponent<WarriorBehaviour>().characterId = characterId;
    }

    /// <summary>
    /// Hands the scene prefab loaded in OnLoad to the view.
    /// </summary>
    void InitWorld()
    {
        GameObject worldObject = ResourceManager.Instance.GetPrefab(mapSpecie.scenePrefab);
        warView.RefreshScene(worldObject);
    }

    /// <summary>
    /// Schedules one unlock per boost after its remaining cooldown. A cooldown of 0 fires almost at
    /// once and leaves the button usable.
    /// </summary>
    void InitCooldowns()
    {
        Observable.Timer(TimeSpan.FromSeconds(boostClickAutoCooldown)).Subscribe(_ =>
        {
            warView.boostClickAuto.interactable = true;
            warView.boostClickAutoDuration.fillAmount = 0;
            warView.boostClickAutoCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostRageCooldown)).Subscribe(_ =>
        {
            warView.boostRage.interactable = true;
            warView.boostRageDuration.fillAmount = 0;
            warView.boostRageCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostMeteorCooldown)).Subscribe(_ =>
        {
            warView.boostMeteor.interactable = true;
            warView.boostMeteorDuration.fillAmount = 0;
            warView.boostMeteorCooldown.enabled = false;
        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostWaveCooldown)).Subscribe(_ =>
        {
            warView.boostWave.interactable = true;
            warView.boostWaveDuration.fillAmount = 0;
            warView.boostWaveCooldown.enabled = false;
        }).AddTo(disposables);
    }

    /// <summary>
    /// Plays the meteor visual only, since callers subtract its damage themselves.
    /// </summary>
    IEnumerator MeteorStrike()
    {
        //fmod sound
        if (AudioService.Instance.GetSoundStatus())
        {
            RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL EXPLOSION", Vector3.zero);
        }

        // The meteor starts at (-4, 5, 0). Parenting with worldPositionStays true keeps it at that
        // world point.
        GameObject meteor = Instantiate(meteorPrefab, new Vector3(-4, 5, 0), Quaternion.identity);
        meteor.transform.SetParent(boostContainer, true);
        // The flight takes 0.5 seconds. On arrival it plays the smoke animation and publishes
        // EVENT_METEOR_STRIKE.
        meteor.transform.DOMove(new Vector3(0.4f, -0.5f, 0), 0.5f).OnComplete(() =>
        {
            meteor.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.SetAnimation(0, "meteoboost_smoke", false);
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_METEOR_STRIKE, null));
        });

        // The meteor is removed 2 seconds after launch, whether or not its animation has finished.
        Destroy(meteor, 2);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Shows the wave animation, publishes EVENT_WAVE 0.8 seconds in, then hides the wave.
    /// </summary>
    IEnumerator WaveStrike()
    {
        //fmod sound
        if (AudioService.Instance.GetSoundStatus())
        {
            RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL TSUNAMI", Vector3.zero);
        }

        wave.SetActive(true);
        wave.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.SetAnimation(0, "animation", false);
        yield return new WaitForSeconds(0.8f);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAVE, null));
        wave.SetActive(false);
    }

    void DestroyDamage(GameObject damageTemp)
    {
        Destroy(damageTemp);
    }

    /// <summary>
    /// Creates one floating number showing the current damage, truncated, so 12.7 shows "-12". It
    /// rises 150 units over 1.5 seconds while fading, and is destroyed when the move ends.
    /// </summary>
    IEnumerator SpawnDamageCoroutine(Vector2 damagePos, Color col)
    {
        yield return new WaitForEndOfFrame();
        GameObject damageTemp = Instantiate(damageTextPrefab);
        damageTemp.transform.SetParent(damageParent, false);
        damageTemp.GetComponent<Text>().text = "-" + (int)damagePerSecond;
        damageTemp.GetComponent<Text>().color = col;
        // Overwrites damagePos with the point local to damageParent, so anchoredPosition below is
        // in that rect's space.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(damageParent, damagePos, mainCamera, out damagePos);

        RectTransform damageTransform = damageTemp.transform as RectTransform;
        damageTransform.anchoredPosition = damagePos;

        Vector2 movePos = new Vector2(damagePos.x, damagePos.y + 150);

        damageTemp.GetComponent<Text>().DOFade(0, 1.75f);
        damageTransform.DOAnchorPos(movePos, 1.5f).OnComplete(() =>
        {
            DestroyDamage(damageTemp);
        });
    }

    /// <summary>
    /// Runs every dronePeriod seconds and walks droneSequence. Slot 0 launches a free drone, and
    /// slot 1 offers an ad drone only if an ad is ready, otherwise that slot passes with no drone.
    /// After 16 slots the reset adds one more free launch, so a cycle is 17 ticks, or 680 seconds.
    /// </summary>
    void LaunchDrone()
    {
        if (availableBoosts.Count >= 1)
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
                    //check ads
                    if (BGMediationService.Instance.IsAvailable())
                    {
                        // The boost chosen here is the one EVENT_ADS_START grants if the player
                        // watches the ad.
                        droneBoostId = availableBoosts[UnityEngine.Random.Range(0, availableBoosts.Count)];

                        if (droneBoostId == "boostClickAuto")
                        {
                            // Each message text names the boost chosen above, so the ad offer
                            // matches the reward.
                            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a auto-click boost!"));
                        }
                        if (droneBoostId == "boostRage")
                        {
                            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a rage boost!"));
                        }
                        if (droneBoostId == "boostMeteor")
                        {
                            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a meteor boost!"));
                        }
                        if (droneBoostId == "boostWave")
                        {
                            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a wave boost!"));
                        }

                        currentNumberForDrone++;
                    }
                    else
                    {
                        //if no ad available, continue, just a new tune
                        currentNumberForDrone++;
                    }
                }
            }
            else
            {
                // Past the end of the sequence: the cursor returns to the start and this tick
                // still launches a free drone.
                currentNumberForDrone = 0;
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE, null));
            }
        }
    }

    /// <summary>
    /// Ends the war: logs the enemy, fades sound effects, signals the other objects, clears all
    /// three containers, swaps to the boss view, and finally disables this component.
    /// </summary>
    IEnumerator FinishWar()
    {
        //analytics
        BGGameAnalytics.Instance.LogWarEnd(mapSpecie.characterId);

        AudioService.Instance.FadeOutSFX();
        yield return new WaitForEndOfFrame();
        // Published a frame after the fade starts, for the listeners that play the smoke and
        // remove fighters.
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_GREEN_SMOKE, null));
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_KILL_EVERYONE, null));

        //destroy all prefabs
        foreach (Transform warrior in warriorContainer)
        {
            // Destroy runs at the end of the frame, so the children being looped over are not
            // removed during the loop.
            Destroy(warrior.gameObject);
        }
        foreach (Transform enemy in enemyContainer)
        {
            Destroy(enemy.gameObject);
        }
        foreach (Transform boost in boostContainer)
        {
            Destroy(boost.gameObject);
        }

        //render canvas
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DISABLE_DRONE, null));
        // Hides the war UI and has the view render the boss fight, after the drone has been turned
        // off.
        warCanvas.SetActive(false);
        warView.RenderBossFight();

        yield return new WaitForEndOfFrame();
        // Disabling the component runs OnDisable, which stops every timer and spawner and saves
        // the final population and cooldowns.
        this.enabled = false;
    }
}
