/*
 * Runs a timed war in which a map's enemy population is worn down by taps, a passive hit each
 * tick, four boosts and drone rewards, while warriors and enemies spawn on opposite sides. Awake
 * copies saved state from GameRoot and OnLoad requests assets; play starts only when an
 * EVENT_POST_LOAD message calls OnPostLoad, which applies time spent away and starts the spawners
 * and the repeating WarPassive and LaunchDrone timers. Every subscription shares one
 * CompositeDisposable that OnDisable disposes before writing progress back. When the population
 * reaches zero, FinishWar clears the field, grants relics and saves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UniRx;
using DG.Tweening;

public class RagnarokController: MonoBehaviour
{
    /// <summary>
    /// Fixed first argument to every GetCharacterByLevelPath call here, so OnLoad, OnPostLoad,
    /// InitWarriors and FinishWar resolve the same hero character for a given levelPath.
    /// </summary>
    const int              LEVEL_PREFAB                     = 7;

    #region PROPERTIES
    public RagnarokView        ragnarokView                 = null;

    // parents
    public Transform        warriorContainer                = null;
    /// <summary>
    /// SpawnEnemies divides by this container's child count to set its spawn rate, and FinishWar
    /// empties it.
    /// </summary>
    public Transform        enemyContainer                  = null;
    /// <summary>
    /// Meteors are parented here so that FinishWar can destroy any still in flight.
    /// </summary>
    public Transform        boostContainer                  = null;

    // powers
    public GameObject       meteorPrefab                    = null;
    /// <summary>
    /// A scene object that is shown and hidden rather than instantiated; OnPostLoad hides it and
    /// WaveStrike shows it for 0.8 s.
    /// </summary>
    public GameObject       wave                            = null;

    // text
    public Camera           mainCamera                      = null;
    /// <summary>
    /// Instantiated once for each hit; the copy destroys itself when its rise animation completes.
    /// </summary>
    public GameObject       damageTextPrefab                = null;
    /// <summary>
    /// Screen points are converted into local points of this rect, and both damage numbers and the
    /// relic label are parented to it.
    /// </summary>
    public RectTransform    damageParent                    = null;

    // relics
    public GameObject       relicPrefab                     = null;

    // progress
    public GameObject       ragnarokCanvas                  = null;
    #endregion

    #region PRIVATE
    /// <summary>
    /// These three levels and the map id are copied from GameRoot in Awake and only read
    /// afterwards.
    /// </summary>
    int                     levelDamage                     = 0;
    int                     levelHealth                     = 0;
    int                     levelPath                       = 0;
    string                  currentMapWar                   = null;

    // damage
    float                   damagePerSecond                 = 0;

    // populations
    long                    enemyPopulation                 = 0;
    /// <summary>
    /// Lowered by ragnarokDamage on each WarPassive tick; its ratio to warriorPopulationTotal
    /// drives the player bar.
    /// </summary>
    long                    warriorPopulation               = 0;
    long                    warriorPopulationTotal          = 0;

    /// <summary>
    /// Its population is the denominator of the boss bar and the base that meteor and wave
    /// fractions are taken from.
    /// </summary>
    MapSpecie               mapSpecie                       = null;

    // levels for boosts
    int                     levelBoostClickAuto             = 0;
    /// <summary>
    /// Each boost level selects which Boost record GetBoost returns, and with it that boost's
    /// duration, cooldown and value.
    /// </summary>
    int                     levelBoostRage                  = 0;
    int                     levelBoostMeteor                = 0;
    int                     levelBoostWave                  = 0;

    // for game objects
    GameObject              warriorObj                      = null;
    GameObject              enemyObj                        = null;
    /// <summary>
    /// Vertical band, in container-local units, within which both sides spawn.
    /// </summary>
    float                   spawnMaxY                       = 2.5f;
    float                   spawnMinY                       = -2.5f;

    /// <summary>
    /// Warriors are turned 180 degrees around Y, so they are mirrored relative to enemies, which
    /// keep the zero rotation below.
    /// </summary>
    Vector3                 rotationWarrior                 = new Vector3(0f, 180f, 0f);
    Vector3                 rotationEnemy                   = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// Read at the moment each warrior spawns, so the 1.4 rage scale affects only warriors created
    /// while rage is active.
    /// </summary>
    Vector3                 warriorScale                    = new Vector3(1f, 1f, 1f);

    // timers
    float                   boostClickAutoCooldown          = 0;
    float                   boostRageCooldown               = 0;
    float                   boostMeteorCooldown             = 0;
    float                   boostWaveCooldown               = 0;

    /// <summary>
    /// Taken from mapSpecie.bossDamage and subtracted from warriorPopulation on every WarPassive
    /// tick.
    /// </summary>
    float                   ragnarokDamage                  = 0;

    /// <summary>
    /// Boost ids unlocked for the current health and damage levels. Drones pick from it at random,
    /// and an empty list disables LaunchDrone.
    /// </summary>
    List<string>            availableBoosts                 = null;
    /// <summary>
    /// Prefab names used as random enemies when the map id is "ragnarok".
    /// </summary>
    List<string>            availableRagnarokPrefabs        = null;

    /// <summary>
    /// Serves both as the WarPassive timer period and as the amount each cooldown drops per tick.
    /// It stays 0 until OnPostLoad sets it to 1.
    /// </summary>
    float                   timeValue                       = 0;
    List<Color>             textColors                      = null;

    /// <summary>
    /// Holds every timer, spawner and message subscription, so one Dispose in OnDisable stops them
    /// all.
    /// </summary>
    CompositeDisposable disposables                         = null;

    // drone
    float                   dronePeriod                     = 40f;
    /// <summary>
    /// Schedule read by LaunchDrone, one entry per 40 s launch, where 0 means a free drone and 1 an
    /// ad drone. After the 16th entry one extra free launch resets the index, so a full cycle is 17
    /// launches, about 680 s.
    /// </summary>
    int[]                   droneSequence                   = { 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1, 0, 1, 0, 1, 1 };
    int                     currentNumberForDrone           = 0;
    /// <summary>
    /// Written by LaunchDrone when it offers an ad drone and read when EVENT_ADS_START arrives. A
    /// free-drone click overwrites it, and before any pick the default below is used.
    /// </summary>
    string                  droneBoostId                    = "boostClickAuto";

    // period for spawning warriors
    float                   spawnPeriod                     = 1.5f;

    /// <summary>
    /// Guards FinishWar from starting twice, since the tap handler, WarPassive and OnPostLoad can
    /// each find the population at zero.
    /// </summary>
    bool                    isWarFinished                   = default;
    #endregion

    #region MONO

    /// <summary>
    /// Builds the palette for floating damage numbers; each number takes one of these seven colors
    /// at random.
    /// </summary>
    public RagnarokController() : base() {
        this.textColors = new List<Color>();
        this.textColors.Add(BGColor.HexToColor("49BEB8FF"));
        this.textColors.Add(BGColor.HexToColor("B746C6FF"));
        this.textColors.Add(BGColor.HexToColor("83C2D0FF"));
        this.textColors.Add(BGColor.HexToColor("235766FF"));
        this.textColors.Add(BGColor.HexToColor("DF4745FF"));
        this.textColors.Add(BGColor.HexToColor("75114EFF"));
        this.textColors.Add(BGColor.HexToColor("7C362DFF"));
    }

    /// <summary>
    /// Runs before OnEnable, which needs the disposables created here. Awake restores the war from
    /// GameRoot, hides boost buttons that are not unlocked and requests assets through OnLoad.
    /// </summary>
    private void Awake() {
        disposables                     = new CompositeDisposable();

        levelPath                       = GameRoot.Instance.levelPath;
        levelDamage                     = GameRoot.Instance.levelDamage;
        levelHealth                     = GameRoot.Instance.levelHealth;
        currentMapWar                   = GameRoot.Instance.currentMapWar;

        // populations
        enemyPopulation                 = GameRoot.Instance.enemyPopulation;
        warriorPopulation               = GameRoot.Instance.warriorPopulation;
        warriorPopulationTotal          = GameRoot.Instance.warriorPopulationTotal;

        // load levelUpgrade
        levelBoostClickAuto             = GameRoot.Instance.levelBoostClickAuto;
        levelBoostRage                  = GameRoot.Instance.levelBoostRage;
        levelBoostMeteor                = GameRoot.Instance.levelBoostMeteor;
        levelBoostWave                  = GameRoot.Instance.levelBoostWave;

        ragnarokCanvas.gameObject.SetActive(true);

        // The unlock list depends on the health and damage levels together with the "War" context
        // string.
        availableBoosts                 = XmlManager.Instance.GetAvailableBoosts(levelHealth, levelDamage, "War");
        mapSpecie                       = XmlManager.Instance.GetSpecieById(currentMapWar);
        // The boss hit on warriors per tick comes from the map record, not from any level.
        ragnarokDamage                  = mapSpecie.bossDamage;

        // hide available boost using
        if (!availableBoosts.Contains("boostClickAuto")) {
            ragnarokView.boostClickAuto.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostRage")) {
            ragnarokView.boostRage.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostMeteor")) {
            ragnarokView.boostMeteor.gameObject.SetActive(false);
        }
        if (!availableBoosts.Contains("boostWave")) {
            ragnarokView.boostWave.gameObject.SetActive(false);
        }

        // These are the raw values saved at the last exit; CalculatePassive subtracts the time
        // away later, in OnPostLoad.
        boostClickAutoCooldown          = GameRoot.Instance.boostClickAutoCooldown;
        boostRageCooldown               = GameRoot.Instance.boostRageCooldown;
        boostMeteorCooldown             = GameRoot.Instance.boostMeteorCooldown;
        boostWaveCooldown               = GameRoot.Instance.boostWaveCooldown;

        // OnLoad only starts asynchronous loads; nothing is spawned until EVENT_POST_LOAD arrives.
        OnLoad();
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Requests every sprite and prefab the war needs. The synchronous GetPrefab calls in
    /// InitWarriors, InitWorld, SpawnEnemies and FinishWar read these assets, which is why those
    /// methods run from OnPostLoad rather than from here.
    /// </summary>
    private void OnLoad() {
        mapSpecie                       = XmlManager.Instance.GetSpecieById(currentMapWar);
        // Loaded for every map, though SpawnEnemies only uses the list when the map id is
        // "ragnarok".
        availableRagnarokPrefabs        = XmlManager.Instance.GetEnemySpeciesForRagnarok();

        // warriors initialization
        Character heroChar              = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);

        // load character UI
        Character characterUI           = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        // The enemy character comes from the map record, while the hero comes from levelPath.
        Character enemyCharUI           = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);
        ResourceManager.Instance.LoadSpriteAsync(characterUI.preview);
        ResourceManager.Instance.LoadSpriteAsync(enemyCharUI.preview);

        ResourceManager.Instance.LoadPrefabAsync(characterUI.prefabUI);
        ResourceManager.Instance.LoadPrefabAsync(heroChar.prefabProfil);
        ResourceManager.Instance.LoadPrefabAsync(mapSpecie.scenePrefab);

        // load prefabs for ragnarok 
        for (int i = 0; i < availableRagnarokPrefabs.Count; i++) {
            ResourceManager.Instance.LoadPrefabAsync(availableRagnarokPrefabs[i]);
        }
    }

    /// <summary>
    /// The order matters. InitDamage must come before CalculatePassive, because offline damage is
    /// scaled by damagePerSecond. CalculatePassive must come before InitCooldowns and the zero
    /// check, so that both see the reduced values. InitWarriors runs synchronously up to its first
    /// yield and sets warriorObj and enemyObj before the spawners start.
    /// </summary>
    private void OnPostLoad() {
        StartCoroutine(InitWarriors());
        InitDamage();
        InitWorld();
        CalculatePassive();
        InitCooldowns();

        // Offline damage alone can end the war, in which case the finish sequence starts straight
        // away and no spawners are started.
        if (enemyPopulation <= 0) {
            isWarFinished                   = true;
            ragnarokView.RenderBarBossHealth(1);
            StartCoroutine(FinishWar());
        } else {
            // Wrapping the endless spawner coroutines as observables lets the dispose in OnDisable
            // stop them.
            Observable.FromCoroutine(SpawnWarriors).Subscribe().AddTo(disposables);
            Observable.FromCoroutine(SpawnEnemies).Subscribe().AddTo(disposables);
        }
        wave.SetActive(false);
        // Must be set before the WarPassive timer below is created, because that timer reads it as
        // its period.
        timeValue                       = 1f;

        // game-analytics
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "war population"));

        // init UI
        // The boss bar shows remaining enemies over the map's full population. 250 of 1000 gives
        // 0.25.
        float valueBossBar              = (float)enemyPopulation / (float)mapSpecie.population;

        ragnarokView.RenderBarBossHealth(valueBossBar);

        // Reuses the variable for the player side, so 800 of 1000 warriors left gives 0.8.
        valueBossBar                    = (float)warriorPopulation / (float)warriorPopulationTotal;
        ragnarokView.RenderBarPlayerHealth(valueBossBar);
        
        // war passive
        Observable.Timer(TimeSpan.FromSeconds(timeValue)).RepeatSafe().Subscribe(_ => { WarPassive(); }).AddTo(disposables);

        // drone
        Observable.Timer(TimeSpan.FromSeconds(dronePeriod)).RepeatSafe().Subscribe(_ => { LaunchDrone(); }).AddTo(disposables);

        // render current sprites
        Character heroChar              = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        Character enemyChar             = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);
        // The same hero and enemy lookups as OnLoad, now used to render their previews.
        ragnarokView.RenderImages(heroChar, enemyChar);

        // set view load to false
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

    /// <summary>
    /// Four filters forward to OnMessage, which dispatches again on msg.id, and the fifth starts
    /// the war through OnPostLoad. All of them are added to the CompositeDisposable created in
    /// Awake.
    /// </summary>
    private void OnEnable() {
        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_CLICK_AREA)
            .Subscribe(msg => { OnMessage(msg); })
            .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_WAR_BOOST)
            .Subscribe(msg => { OnMessage(msg); })
            .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_ADS_START)
            .Subscribe(msg => { OnMessage(msg); })
            .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED)
            .Subscribe(msg => { OnMessage(msg); })
            .AddTo(disposables);

        // load and return
        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_POST_LOAD)
            .Subscribe(msg => { OnPostLoad(); })
            .AddTo(disposables);
    }

    /// <summary>
    /// Disposing first stops timers, spawners and boosts so that nothing changes the state while it
    /// is saved. warriorPopulation is not written here because WarPassive writes it on every tick.
    /// </summary>
    private void OnDisable() {
        disposables.Dispose();

        // Milliseconds since the Unix epoch, stored as text; CalculatePassive parses it on the
        // next visit to measure the time away.
        PlayerPrefs.SetString("PLAYER_PREFS_TIME_WAR", GetLongTime().ToString());

        GameRoot.Instance.enemyPopulation                   = enemyPopulation;

        GameRoot.Instance.boostClickAutoCooldown            = boostClickAutoCooldown;
        GameRoot.Instance.boostRageCooldown                 = boostRageCooldown;
        GameRoot.Instance.boostMeteorCooldown               = boostMeteorCooldown;
        GameRoot.Instance.boostWaveCooldown                 = boostWaveCooldown;

        GameRoot.Instance.SaveProgress();
    }

    /// <summary>
    /// Handles taps, boost buttons, free-drone clicks and ad starts. Each boost branch looks up its
    /// Boost by id and level, applies the effect, and either starts or skips a cooldown depending
    /// on the path.
    /// </summary>
    public void OnMessage(MessageBase msg) {
        if (msg.id == GameShareData.EVENT_CLICK_AREA) {

            // A tap removes the truncated damagePerSecond, clamped at zero. For example, 5 left
            // with 12.7 damage gives 5 - 12 = -7, which is set to 0.
            if (enemyPopulation > 0) {
                enemyPopulation -= (long)damagePerSecond;
                if (enemyPopulation < 0) {
                    enemyPopulation = 0;
                }

                // The tap's screen position arrives boxed in msg.data; when data is null the hit
                // still counts but no number is shown.
                if (msg.data != null) {
                    Vector2 stampPos = (Vector2)msg.data;
                    StartCoroutine(SpawnDamageCoroutine(stampPos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));
                }

                float valueBossBar = (float)enemyPopulation / (float)mapSpecie.population;
                
                ragnarokView.RenderBarBossHealth(valueBossBar);

            } else if (!isWarFinished) {

                    isWarFinished                           = true;
                    ragnarokView.RenderBarBossHealth(0f);

                    StartCoroutine(FinishWar());
            }
        } else if (msg.id == GameShareData.EVENT_WAR_BOOST) {

            // boost used for click
            string id                       = (string)msg.data;
            // autoclick boost
            if (id == "boostClickAuto") {
                // game-analytics
                BGGameAnalytics.Instance.LogBoostClick("boostClickAuto");

                // Storing the cooldown lets WarPassive count it down and lets OnDisable persist
                // it.
                Boost boost                 = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);
                boostClickAutoCooldown      = boost.cooldown;

                // Hits every 0.5 s until boost.duration seconds have passed, so a duration of 10
                // gives about 20 hits, each clamped at zero.
                Observable.Timer(TimeSpan.FromSeconds(0.5)).RepeatSafe().Take(TimeSpan.FromSeconds(boost.duration))
                    .Do(_ => {
                        enemyPopulation     -= (long)damagePerSecond;
                        if (enemyPopulation < 0) {
                            enemyPopulation = 0;
                        }

                        // Auto hits have no tap position, so each number appears at a random point
                        // in a fixed screen box.
                        Vector2 randomStampPos                      = new Vector2(UnityEngine.Random.Range(100f, 900f), UnityEngine.Random.Range(500f, 1500f));
                        StartCoroutine(SpawnDamageCoroutine(randomStampPos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                        float valueBossBar          = (float)enemyPopulation / (float)mapSpecie.population;
                        ragnarokView.RenderBarBossHealth(valueBossBar);
                    }).Subscribe().AddTo(disposables);

                // activate boost after cooldown finished
                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ => {
                    // Re-enables the button once the full cooldown has passed, independently of
                    // the countdown that WarPassive shows.
                    ragnarokView.boostClickAuto.interactable                    = true;
                    ragnarokView.boostClickAutoDuration.fillAmount              = 0;
                    ragnarokView.boostClickAutoCooldown.enabled                 = false;

                }).AddTo(disposables);

                // The button is locked at once, while the view animates the active duration.
                ragnarokView.boostClickAuto.interactable            = false;
                ragnarokView.BoostClickAuto(boost.duration);
            }

            // boost rage
            if (id == "boostRage") {
                // audio
                if (AudioService.Instance.GetSoundStatus()) {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", new Vector3(0, 0, 0));
                }

                // game-analytics
                BGGameAnalytics.Instance.LogBoostClick("boostRage");

                // The "scale" message comes back into OnMessage through the EVENT_WAR_BOOST
                // subscription, where it matches no boost id and so changes nothing here.
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                Boost boost             = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                Attribute attribute     = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
                // Rage multiplies damage only while it is still at its base attribute value, so a
                // second rage during an active one does not stack. For example, base 10 with a
                // value of 2.7 gives (int)2.7 = 2, so the damage becomes 20.
                if (damagePerSecond == attribute.value) {
                    damagePerSecond = (int)boost.value * damagePerSecond;
                }

                boostRageCooldown       = boost.cooldown;

                warriorScale            = new Vector3(1.4f, 1.4f, 1.4f);
                // When the duration ends, the scale for new warriors returns to 1 and InitDamage
                // resets the damage to base, removing the multiplier.
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ => {
                    warriorScale        = new Vector3(1f, 1f, 1f);
                    InitDamage();
                }).AddTo(disposables);

                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ => {
                    ragnarokView.boostRage.interactable                 = true;
                    ragnarokView.boostRageDuration.fillAmount           = 0;
                    ragnarokView.boostRageCooldown.enabled              = false;

                }).AddTo(disposables);

                ragnarokView.boostRage.interactable                     = false;
                ragnarokView.BoostRage(boost.duration);
            }

            // meteor boost
            if (id == "boostMeteor") {
                // game-analytics
                BGGameAnalytics.Instance.LogBoostClick("boostMeteor");

                Boost boost                 = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                boostMeteorCooldown         = boost.cooldown;

                // Removes a fraction of the map's full population, so a value of 0.1 on 1000
                // removes 100. There is no clamp here; a result at or below zero ends the war on
                // the next tap or WarPassive tick.
                enemyPopulation             -= (long)(boost.value * mapSpecie.population);

                // Only the visual and the EVENT_METEOR_STRIKE message follow, because the damage
                // has already been applied above.
                StartCoroutine(MeteorStrike());

                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ => {
                    ragnarokView.boostMeteor.interactable               = true;
                    ragnarokView.boostMeteorDuration.fillAmount         = 0;
                    ragnarokView.boostMeteorCooldown.enabled            = false;

                }).AddTo(disposables);

                ragnarokView.boostMeteor.interactable                   = false;
                ragnarokView.BoostMeteor(boost.duration);
            }

            // wave boost
            if (id == "boostWave") {
                // game-analytics
                BGGameAnalytics.Instance.LogBoostClick("boostWave");

                Boost boost                 = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                boostWaveCooldown           = boost.cooldown;

                // Works like the meteor: a fraction of the full population is removed without a
                // clamp, and WaveStrike supplies the visual and the event.
                enemyPopulation             -= (long)(boost.value * mapSpecie.population);
                StartCoroutine(WaveStrike());

                Observable.Timer(TimeSpan.FromSeconds(boost.cooldown)).Subscribe(_ => {
                    ragnarokView.boostWave.interactable                 = true;
                    ragnarokView.boostWaveDuration.fillAmount           = 0;
                    ragnarokView.boostWaveCooldown.enabled              = false;

                }).AddTo(disposables);

                ragnarokView.boostWave.interactable                     = false;
                ragnarokView.BoostWave(boost.duration);
            }
        } else if (msg.id == GameShareData.EVENT_FREE_DRONE_CLICKED) {
            // The free drone offers no boost, so one is picked at random here. The 1020 path
            // grants half strength: half the duration and half the population fraction.
            droneBoostId                    = availableBoosts[UnityEngine.Random.Range(0, availableBoosts.Count)];
            
            // auto boost
            if (droneBoostId == "boostClickAuto") {
                // Drone rewards set no cooldown. This timer only restores the button's look when
                // the half-length effect ends.
                Boost boost                 = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);
                Observable.Timer(TimeSpan.FromSeconds(boost.duration / 2f)).Subscribe(_ => {

                    // If a cooldown from an earlier press is still running, the button stays off
                    // and the cooldown overlay returns. The countdown in WarPassive and the timer
                    // from that press or from InitCooldowns handle re-enabling.
                    if (boostClickAutoCooldown > 0) {
                        ragnarokView.boostClickAutoDuration.fillAmount      = 1f;
                        ragnarokView.boostClickAutoCooldown.enabled         = true;

                    } else {
                        ragnarokView.boostClickAutoDuration.fillAmount      = 0;
                        ragnarokView.boostClickAutoCooldown.enabled         = false;
                        ragnarokView.boostClickAuto.interactable            = true;
                    }

                }).AddTo(disposables);

                ragnarokView.boostClickAuto.interactable            = false;
                ragnarokView.BoostClickAuto(boost.duration);

                // Half-length auto-click: a duration of 10 gives about 10 hits. The number shown
                // is damagePerSecond even when the clamp removes less.
                Observable.Timer(TimeSpan.FromSeconds(0.5)).RepeatSafe().Take(TimeSpan.FromSeconds(boost.duration / 2))
                    .Do(_ => {
                        enemyPopulation                 -= (long)damagePerSecond;

                        // damage text
                        Vector2 randomStampPos          = new Vector2(UnityEngine.Random.Range(100f, 900f), UnityEngine.Random.Range(500f, 1500f));
                        StartCoroutine(SpawnDamageCoroutine(randomStampPos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                        if (enemyPopulation < 0) {
                            enemyPopulation             = 0;
                        }

                        float valueBossBar              = (float)enemyPopulation / (float)mapSpecie.population;
                        // update bossbar
                        ragnarokView.RenderBarBossHealth(valueBossBar);

                    }).Subscribe().AddTo(disposables);
            }

            // rage boost
            if (droneBoostId == "boostRage") {
                // audio
                if (AudioService.Instance.GetSoundStatus()) {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", new Vector3(0, 0, 0));
                }

                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                Boost boost                                 = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                Attribute attribute                         = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
                // Uses the same base-value check as the button, so a drone rage never stacks on an
                // active rage.
                if (damagePerSecond == attribute.value) {
                    damagePerSecond = (int)boost.value * damagePerSecond;
                }

                warriorScale                                = new Vector3(1.4f, 1.4f, 1.4f);
                // Rage from the drone lasts half the duration before the scale and damage are
                // restored.
                Observable.Timer(TimeSpan.FromSeconds(boost.duration / 2f)).Subscribe(_ => {
                    warriorScale                            = new Vector3(1f, 1f, 1f);
                    InitDamage();

                    if (boostRageCooldown > 0) {
                        ragnarokView.boostRageDuration.fillAmount           = 1f;
                        ragnarokView.boostRageCooldown.enabled              = true;

                    } else {
                        ragnarokView.boostRageDuration.fillAmount           = 0;
                        ragnarokView.boostRageCooldown.enabled              = false;
                        ragnarokView.boostRage.interactable                 = true;
                    }

                }).AddTo(disposables);

                ragnarokView.boostRage.interactable                     = false;
                ragnarokView.BoostRage(boost.duration);
            }

            if (droneBoostId == "boostMeteor") {
                Boost boost                                 = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                // Half fraction with a clamp: a value of 0.1 on a population of 1000 removes 0.05
                // × 1000 = 50.
                enemyPopulation                             -= (long)(boost.value / 2f * mapSpecie.population);
                if (enemyPopulation < 0) {
                    enemyPopulation                         = 0;
                }
                StartCoroutine(MeteorStrike());
            }

            if (droneBoostId == "boostWave") {
                Boost boost                                 = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                enemyPopulation                             -= (long)(boost.value / 2f * mapSpecie.population);
                if (enemyPopulation < 0) {
                    enemyPopulation                         = 0;
                }
                StartCoroutine(WaveStrike());
            }
        } else if (msg.id == GameShareData.EVENT_ADS_START) {
            // Reward after an ad, at full strength, for the boost that LaunchDrone chose when it
            // offered the ad drone. Like the free drone, it sets no cooldown.
            if (droneBoostId == "boostClickAuto") {
                Boost boost                                 = XmlManager.Instance.GetBoost("boostClickAuto", levelBoostClickAuto);

                // The button's look is restored after the full duration instead of half.
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ => {

                    if (boostClickAutoCooldown > 0) {
                        ragnarokView.boostClickAutoDuration.fillAmount      = 1f;
                        ragnarokView.boostClickAutoCooldown.enabled         = true;

                    } else {
                        ragnarokView.boostClickAutoDuration.fillAmount      = 0;
                        ragnarokView.boostClickAutoCooldown.enabled         = false;
                        ragnarokView.boostClickAuto.interactable            = true;
                    }

                }).AddTo(disposables);

                ragnarokView.boostClickAuto.interactable            = false;
                ragnarokView.BoostClickAuto(boost.duration);

                // The full-length auto-click, with the same per-tick clamp and bar update as the
                // button path.
                Observable.Timer(TimeSpan.FromSeconds(0.5)).RepeatSafe().Take(TimeSpan.FromSeconds(boost.duration))
                    .Do(_ => {
                        enemyPopulation                 -= (long)damagePerSecond;

                        // damage text
                        Vector2 eventDamagePos          = new Vector2(UnityEngine.Random.Range(100f, 900f), UnityEngine.Random.Range(500f, 1500f));
                        StartCoroutine(SpawnDamageCoroutine(eventDamagePos, textColors[UnityEngine.Random.Range(0, textColors.Count)]));

                        if (enemyPopulation < 0) {
                            enemyPopulation       = 0;
                        }

                        float valueBossBar              = (float)enemyPopulation / (float)mapSpecie.population;
                        // update bossbar
                        ragnarokView.RenderBarBossHealth(valueBossBar);

                    }).Subscribe().AddTo(disposables);
            }

            // rage boost
            if (droneBoostId == "boostRage") {
                // audio
                if (AudioService.Instance.GetSoundStatus()) {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL BIG SCALE", new Vector3(0, 0, 0));
                }

                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_BOOST, "scale"));

                Boost boost                                 = XmlManager.Instance.GetBoost("boostRage", levelBoostRage);

                Attribute attribute                         = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
                // Uses the same base-value check, so this reward also cannot stack on an active
                // rage.
                if (damagePerSecond == attribute.value) {
                    damagePerSecond = (int)boost.value * damagePerSecond;
                }

                warriorScale                                = new Vector3(1.4f, 1.4f, 1.4f);
                Observable.Timer(TimeSpan.FromSeconds(boost.duration)).Subscribe(_ => {
                    warriorScale                            = new Vector3(1f, 1f, 1f);
                    InitDamage();

                    if (boostRageCooldown > 0) {
                        ragnarokView.boostRageDuration.fillAmount           = 1f;
                        ragnarokView.boostRageCooldown.enabled              = true;

                    } else {
                        ragnarokView.boostRageDuration.fillAmount           = 0;
                        ragnarokView.boostRageCooldown.enabled              = false;
                        ragnarokView.boostRage.interactable                 = true;
                    }

                }).AddTo(disposables);

                ragnarokView.boostRage.interactable                     = false;
                ragnarokView.BoostRage(boost.duration);
            }

            if (droneBoostId == "boostMeteor") {
                Boost boost                                 = XmlManager.Instance.GetBoost("boostMeteor", levelBoostMeteor);
                // Removes the full fraction of the population, clamped at zero, unlike the button
                // path.
                enemyPopulation                             -= (long)(boost.value * mapSpecie.population);

                if (enemyPopulation < 0) {
                    enemyPopulation = 0;
                }

                StartCoroutine(MeteorStrike());
            }

            if (droneBoostId == "boostWave") {
                Boost boost                                 = XmlManager.Instance.GetBoost("boostWave", levelBoostWave);
                enemyPopulation                             -= (long)(boost.value * mapSpecie.population);

                if (enemyPopulation < 0) {
                    enemyPopulation = 0;
                }

                StartCoroutine(WaveStrike());
            }
        }
    }
   
    /// <summary>
    /// Applies the time since the last exit to the war. Elapsed seconds are (now − saved) / 1000,
    /// truncated; for example, 90 500 ms gives 90 s. A stored "0", which is the default once
    /// FinishWar has deleted the key, skips all of this.
    /// </summary>
    private void CalculatePassive() {
        string lastGetTime              = PlayerPrefs.GetString("PLAYER_PREFS_TIME_WAR", "0");
        long lastTimeLong               = long.Parse(lastGetTime);
        if (lastTimeLong != 0) {
            long currentTime            = GetLongTime();
            int subTimeSeconds          = (int)((currentTime - lastTimeLong) / 1000L);
            // update cooldown
            if (boostClickAutoCooldown > subTimeSeconds) {
                boostClickAutoCooldown  -= subTimeSeconds;
            } else {
                boostClickAutoCooldown  = 0;
            }

            if (boostRageCooldown > subTimeSeconds) {
                boostRageCooldown       -= subTimeSeconds;
            } else {
                boostRageCooldown       = 0;
            }

            if (boostMeteorCooldown > subTimeSeconds) {
                boostMeteorCooldown     -= subTimeSeconds;
            } else {
                boostMeteorCooldown     = 0;
            }

            if (boostWaveCooldown > subTimeSeconds) {
                boostWaveCooldown       -= subTimeSeconds;
            } else {
                boostWaveCooldown       = 0;
            }
            

            // update enemy population, maximum cost of time is 18h
            if (subTimeSeconds > GameShareData.SECONDS_MAX_PASSIVE) {
                // Offline damage applies only when some enemies have already been lost, so a war
                // still at full population gets none. For example, 90 s at 12.5 damage removes
                // 1125.
                if (enemyPopulation < mapSpecie.population) {
                    // There is no clamp; a negative result is caught by the enemyPopulation <= 0
                    // check in OnPostLoad that runs right after.
                    enemyPopulation     -= (long)(GameShareData.SECONDS_MAX_PASSIVE * damagePerSecond);
                }
            } else {
                if (enemyPopulation < mapSpecie.population) {
                    enemyPopulation     -= (long)(subTimeSeconds * damagePerSecond);
                }
            }
        }
    }

    /// <summary>
    /// Milliseconds elapsed since 1970-01-01 in UTC, the same unit that OnDisable stores and
    /// CalculatePassive compares.
    /// </summary>
    private long GetLongTime() {
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    /// <summary>
    /// One passive tick. While enemies remain, both sides lose their per-tick damage, both bars are
    /// redrawn and the cooldowns count down. Otherwise the finish starts once. The state is written
    /// to GameRoot on every tick, so a save keeps the latest values.
    /// </summary>
    private void WarPassive() {
        if (enemyPopulation > 0) {

            enemyPopulation         -= (long)damagePerSecond;
            if (enemyPopulation < 0) {
                enemyPopulation     = 0;
            }
            // Warriors take the boss hit on every tick that enemies remain, with no clamp.
            warriorPopulation       -= (long)ragnarokDamage;

            float valueBossBar      = (float)enemyPopulation / (float)mapSpecie.population;
            ragnarokView.RenderBarBossHealth(valueBossBar);
            
            valueBossBar            = (float)warriorPopulation / (float)warriorPopulationTotal;
            ragnarokView.RenderBarPlayerHealth(valueBossBar);

            // Cooldowns only count down while enemies remain. A value of 0.5 ends at -0.5, which
            // every > 0 check here treats as ready.
            if (boostClickAutoCooldown > 0) {
                boostClickAutoCooldown                  -= timeValue;
                ragnarokView.BoostClickAutoCooldown(boostClickAutoCooldown);
            }

            if (boostRageCooldown > 0) {
                boostRageCooldown                       -= timeValue;
                ragnarokView.BoostRageCooldown(boostRageCooldown);
            }

            if (boostMeteorCooldown > 0) {
                boostMeteorCooldown                     -= timeValue;
                ragnarokView.BoostMeteorCooldown(boostMeteorCooldown);
            }

            if (boostWaveCooldown > 0) {
                boostWaveCooldown                       -= timeValue;
                ragnarokView.BoostWaveCooldown(boostWaveCooldown);
            }
        } else if (!isWarFinished) {

                isWarFinished                           = true;
                ragnarokView.RenderBarBossHealth(0f);

                StartCoroutine(FinishWar());
        }

        // save populations
        GameRoot.Instance.enemyPopulation               = enemyPopulation;

        GameRoot.Instance.boostClickAutoCooldown        = boostClickAutoCooldown;
        GameRoot.Instance.boostRageCooldown             = boostRageCooldown;
        GameRoot.Instance.boostMeteorCooldown           = boostMeteorCooldown;
        GameRoot.Instance.boostWaveCooldown             = boostWaveCooldown;

        GameRoot.Instance.warriorPopulation             = warriorPopulation;
    }

    /// <summary>
    /// Sets the damage back to the base value for the damage level, which also removes any rage
    /// multiplier. OnPostLoad and the end of each rage both call it.
    /// </summary>
    private void InitDamage() {
        Attribute attribute             = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
        damagePerSecond                 = attribute.value;
    }

    /// <summary>
    /// Resolves warriorObj and enemyObj, which both spawners read. The code before the first yield
    /// runs inside StartCoroutine, so these are set before the spawners start.
    /// </summary>
    IEnumerator InitWarriors() {
        // warriors
        Character warriorChar           = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        warriorObj                      = ResourceManager.Instance.GetPrefab(warriorChar.prefabProfil);

        // enemy in 'current map'
        mapSpecie                       = XmlManager.Instance.GetSpecieById(currentMapWar);
        Character enemyChar             = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);
        
        // case especial, if the current map is ragnarok
        if (currentMapWar == "ragnarok") {

            // On the ragnarok map, SpawnEnemies replaces enemyObj with a random prefab from this
            // list on each spawn.
            availableRagnarokPrefabs    = XmlManager.Instance.GetEnemySpeciesForRagnarok();
        }

        enemyObj                        = ResourceManager.Instance.GetPrefab(enemyChar.prefabProfil);

        // Five warriors appear, one per frame, before the periodic spawner adds more; like that
        // spawner, they do not come to a war already won.
        for (int i = 0; i < 5; i++) {
            yield return new WaitForEndOfFrame();
            if (enemyPopulation > 0) {
                // Warriors spawn on the left, at x between -4.5 and -3.5, and at a random height
                // within the band.
                Vector2 warriorPos      = new Vector2(UnityEngine.Random.Range(-4.5f, -3.5f), UnityEngine.Random.Range(spawnMinY, spawnMaxY));
                StartCoroutine(SpawnWarriorCoroutine(warriorObj, warriorPos, rotationWarrior, "warrior"));
            }
        }
    }

    /// <summary>
    /// Adds one warrior on the left every spawnPeriod seconds until the subscription is disposed.
    /// </summary>
    IEnumerator SpawnWarriors() {
        while (true) {
            float posY                  = UnityEngine.Random.Range(spawnMinY, spawnMaxY);
            Vector2 warriorPos          = new Vector2(UnityEngine.Random.Range(-4.5f, -3.5f), posY);

            StartCoroutine(SpawnWarriorCoroutine(warriorObj, warriorPos, rotationWarrior, "warrior"));
            yield return new WaitForSeconds(spawnPeriod);
        }
    }

    /// <summary>
    /// Adds one enemy on the right, at x between 3.5 and 4.5, and shortens the wait when warriors
    /// outnumber enemies.
    /// </summary>
    IEnumerator SpawnEnemies() {
        while (true) {
            float posY                  = UnityEngine.Random.Range(spawnMinY, spawnMaxY);
            Vector2 enemyPos            = new Vector2(UnityEngine.Random.Range(3.5f, 4.5f), posY);

            // case especial 'ragnarok'
            if (currentMapWar == "ragnarok") {
                // randomize current elemens of ragnarok
                enemyObj                = ResourceManager.Instance.GetPrefab(availableRagnarokPrefabs[UnityEngine.Random.Range(0, availableRagnarokPrefabs.Count)]);
                
                StartCoroutine(SpawnWarriorCoroutine(enemyObj, enemyPos, rotationEnemy, "enemy"));
            } else {
                
                StartCoroutine(SpawnWarriorCoroutine(enemyObj, enemyPos, rotationEnemy, "enemy"));
            }

            // The ratio of warriors to enemies, never below 1; the 0.01 keeps the division defined
            // when there are no enemies. For example, 10 warriors and 4 enemies give about 2.49,
            // so the wait is 1.5 / 2.49 ≈ 0.6 s. With no enemies it becomes 10 / 0.01 = 1000.
            float factorDifficult       = Mathf.Max(1, warriorContainer.childCount / (enemyContainer.childCount + 0.01f));
            yield return new WaitForSeconds(spawnPeriod / factorDifficult);
        }
    }

    /// <summary>
    /// Creates one unit at the end of the frame. Parenting with worldPositionStays false keeps
    /// spawnPos as the local position inside the container. The prefab must carry a
    /// WarriorBehaviour, which receives "warrior" or "enemy".
    /// </summary>
    IEnumerator SpawnWarriorCoroutine(GameObject warriorPrefab, Vector2 spawnPos, Vector3 rotation, string characterId) {
        yield return new WaitForEndOfFrame();
        GameObject warriorTemp          = Instantiate(warriorPrefab, spawnPos, Quaternion.identity);
        warriorTemp.transform.localEulerAngles = rotation;

        // warriors or enemies
        if (characterId == "warrior") {
            warriorTemp.transform.SetParent(warriorContainer, false);
            // Only warriors take warriorScale, so enemies keep the scale of their prefab.
            warriorTemp.transform.localScale    = warriorScale;
        } else {
            warriorTemp.transform.SetParent(enemyContainer, false);
        }

        // init warrior bheaviour script
        warriorTemp.GetComponent<WarriorBehaviour>().characterId   = characterId;
    }

    /// <summary>
    /// Hands the map's scene prefab, which OnLoad requested, to the view to display.
    /// </summary>
    void InitWorld() {
        GameObject scenePrefab          = ResourceManager.Instance.GetPrefab(mapSpecie.scenePrefab);
        ragnarokView.RefreshScene(scenePrefab);
        scenePrefab = null;
    }

    /// <summary>
    /// Re-enables each boost button once its remaining cooldown has passed after loading; a zero
    /// cooldown enables it almost at once.
    /// </summary>
    void InitCooldowns() {
       Observable.Timer(TimeSpan.FromSeconds(boostClickAutoCooldown)).Subscribe(_ => {
            ragnarokView.boostClickAuto.interactable                      = true;
            ragnarokView.boostClickAutoDuration.fillAmount                = 0;
            ragnarokView.boostClickAutoCooldown.enabled                   = false;

        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostRageCooldown)).Subscribe(_ => {
            ragnarokView.boostRage.interactable                 = true;
            ragnarokView.boostRageDuration.fillAmount           = 0;
            ragnarokView.boostRageCooldown.enabled              = false;

        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostMeteorCooldown)).Subscribe(_ => {
            ragnarokView.boostMeteor.interactable               = true;
            ragnarokView.boostMeteorDuration.fillAmount         = 0;
            ragnarokView.boostMeteorCooldown.enabled            = false;

        }).AddTo(disposables);

        Observable.Timer(TimeSpan.FromSeconds(boostWaveCooldown)).Subscribe(_ => {
            ragnarokView.boostWave.interactable                 = true;
            ragnarokView.boostWaveDuration.fillAmount           = 0;
            ragnarokView.boostWaveCooldown.enabled              = false;

        }).AddTo(disposables);
    }

    /// <summary>
    /// Plays the meteor effect. The meteor flies from (-4, 5) to (0.4, -0.5) in 0.5 s, switches to
    /// its smoke animation on arrival and publishes EVENT_METEOR_STRIKE, and it is destroyed 2 s
    /// after launch.
    /// </summary>
    IEnumerator MeteorStrike() {

        // audio
        if (AudioService.Instance.GetSoundStatus()) {
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL EXPLOSION", new Vector3(0, 0, 0));
        }

        GameObject meteor               = Instantiate(meteorPrefab, new Vector3(-4, 5, 0), Quaternion.identity);
        // Keeps the world position when parenting, so the flight starts at the point given above.
        meteor.transform.SetParent(boostContainer, true);
        meteor.transform.DOMove(new Vector3(0.4f, -0.5f, 0), 0.5f).OnComplete(() => {

            meteor.transform.GetComponent<Spine.Unity.SkeletonAnimation>()
                        .AnimationState.SetAnimation(0, "meteoboost_smoke", false);

            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_METEOR_STRIKE, null));
        });
        Destroy(meteor, 2f);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Shows the wave and plays its animation once; 0.8 s later it publishes EVENT_WAVE and hides
    /// the wave again.
    /// </summary>
    IEnumerator WaveStrike() {

        // audio
        if (AudioService.Instance.GetSoundStatus()) {
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/BATTLE SKILL TSUNAMI", new Vector3(0, 0, 0));
        }

        wave.SetActive(true);
        wave.transform.GetComponent<Spine.Unity.SkeletonAnimation>()
                        .AnimationState.SetAnimation(0, "animation", false);

        yield return new WaitForSeconds(0.8f);
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAVE, null));
        wave.SetActive(false);
    }

    /// <summary>
    /// Shared end-of-tween cleanup for both damage numbers and the relic label.
    /// </summary>
    void DestroyDamage(GameObject damageTemp) {
        Destroy(damageTemp);
    }

    /// <summary>
    /// Shows a floating "-N" number, where N is the truncated damagePerSecond. The screen point is
    /// converted into damageParent's local space through mainCamera, and the text rises 150 units
    /// over 1.5 s while fading, then is destroyed when the move completes.
    /// </summary>
    IEnumerator SpawnDamageCoroutine(Vector2 damagePos, Color col) {
        yield return new WaitForEndOfFrame();
        GameObject damageTemp           = Instantiate(damageTextPrefab);
        damageTemp.transform.SetParent(damageParent, false);

        // set data
        damageTemp.GetComponent<Text>().text    = "-" + (int)damagePerSecond;
        // set color
        damageTemp.GetComponent<Text>().color = col;

        // refresh position
        RectTransformUtility.ScreenPointToLocalPointInRectangle(damageParent, damagePos, mainCamera, out damagePos);
        RectTransform damageTransform   = damageTemp.transform as RectTransform;
        damageTransform.anchoredPosition = damagePos;

        Vector2 movePos                 = new Vector2(damagePos.x, damagePos.y + 150f);
        // insert fade
        damageTemp.GetComponent<Text>().DOFade(0, 1.75f);
        
        damageTransform.DOAnchorPos(movePos, 1.5f).OnComplete(() => {
            DestroyDamage(damageTemp);
        });
    }

    /// <summary>
    /// Advances through droneSequence once per call. A 0 entry launches a free drone. A 1 entry
    /// launches an ad drone for a random boost, but only when ads are available; otherwise the step
    /// passes without a launch. With no unlocked boosts nothing happens and the index stays where
    /// it is.
    /// </summary>
    private void LaunchDrone() {
        if (availableBoosts.Count >= 1) {

            if (currentNumberForDrone < droneSequence.Length) {

                if (droneSequence[currentNumberForDrone] == 0) {
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE, null));
                    currentNumberForDrone++;

                } else if (BGMediationService.Instance.IsAvailable()) {
                    // drone boosts, randomize
                    droneBoostId                    = availableBoosts[UnityEngine.Random.Range(0, availableBoosts.Count)];

                    if (droneBoostId == "boostClickAuto") {
                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a auto-click boost!"));
                    }

                    if (droneBoostId == "boostRage") {
                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a rage boost!"));
                    }

                    if (droneBoostId == "boostMeteor") {
                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a meteor boost!"));
                    }

                    if (droneBoostId == "boostWave") {
                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_AD, "Watch the ad to get a wave boost!"));
                    }

                    currentNumberForDrone++;
                } else {
                    currentNumberForDrone++;
                }
            } else {
                // Past the last entry, the index wraps to 0 and this call launches a free drone.
                currentNumberForDrone           = 0;
                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_DRONE_LAUNCH_FREE, null));
            }
        }
    }

    /// <summary>
    /// Ends the war. It publishes EVENT_KILL_EVERYONE, removes every unit and meteor, and floats a
    /// "+relics" label. After one frame it saves the cooldowns, marks the map as conquered, adds
    /// the relics, clears the current map, then shows the result panel and logs the end.
    /// </summary>
    IEnumerator FinishWar() {
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_KILL_EVERYONE, null));

        // clear enemies
        foreach (Transform warrior in warriorContainer) {
            // Destroy takes effect at the end of the frame, so removing children here does not
            // disturb the enumeration.
            Destroy(warrior.gameObject);
        }
        
        foreach (Transform enemy in enemyContainer) {
            Destroy(enemy.gameObject);
        }

        foreach (Transform boost in boostContainer) {
            Destroy(boost.gameObject);
        }

        // spawn relics
        Vector2 spawnposition           = new Vector2(0f, 0f);
        GameObject relicTemp            = Instantiate(relicPrefab);
        relicTemp.transform.SetParent(damageParent, false);

        // set data
        relicTemp.transform.GetChild(0).GetComponent<Text>().text    = "+" + mapSpecie.relics;

        // refresh position
        RectTransformUtility.ScreenPointToLocalPointInRectangle(damageParent, spawnposition, mainCamera, out spawnposition);
        RectTransform relicTransform    = relicTemp.transform as RectTransform;
        relicTransform.anchoredPosition = Vector2.zero;

        Vector2 movePos                 = new Vector2(0f, 500f);
        // insert fade
        relicTemp.GetComponent<Text>().DOColor(Color.clear, 2f);
        
        // The label rises 500 units over 1 s and is destroyed when the rise ends, while its color
        // tween runs for 2 s.
        relicTransform.DOAnchorPos(movePos, 1f).OnComplete(() => {
            DestroyDamage(relicTemp);
        });

        yield return new WaitForEndOfFrame();

        // save populations
        GameRoot.Instance.enemyPopulation               = enemyPopulation;

        GameRoot.Instance.boostClickAutoCooldown        = boostClickAutoCooldown;
        GameRoot.Instance.boostRageCooldown             = boostRageCooldown;
        GameRoot.Instance.boostMeteorCooldown           = boostMeteorCooldown;
        GameRoot.Instance.boostWaveCooldown             = boostWaveCooldown;
        
        // save current winner and clear map
        GameRoot.Instance.recentlyConquered             = currentMapWar;

        // add relic to panel war
        GameRoot.Instance.relics                        += mapSpecie.relics;

        // set static data
        currentMapWar                                   = null;
        // Clearing the map id in GameRoot as well means the next load of this controller does not
        // resume this war.
        GameRoot.Instance.currentMapWar                 = currentMapWar;

        // save prefs for save conquered species    
        PlayerPrefs.SetInt("mapSave" + mapSpecie.id, 1);
        // clear temp war time
        PlayerPrefs.DeleteKey("PLAYER_PREFS_TIME_WAR");

        GameRoot.Instance.SaveProgress();

        // show panel window
        Character character             = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        GameObject prefabUI             = ResourceManager.Instance.GetPrefab(character.prefabUI);

        // play victory audio
        if (AudioService.Instance.GetSoundStatus()) {
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/FX VICTORY", new Vector3(0, 0, 0));
        }

        // The result panel uses the hero's UI prefab, which OnLoad requested.
        ragnarokView.ShowPanelPreview(prefabUI);

        // game-analytics
        BGGameAnalytics.Instance.LogWarEnd(mapSpecie.characterId);
    }

    #endregion
}
