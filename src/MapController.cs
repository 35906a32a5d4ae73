/*
 * Runs the world map scene. It loads map sprites and restores population from GameRoot and
 * PlayerPrefs. It credits population earned while the player was away, adds population on a
 * one-second tick, and turns map messages into previews or the start of a war. OnEnable subscribes
 * to the broker, and Start copies saved state and requests sprites. The EVENT_POST_LOAD message
 * then builds the map, starts the tick and hides the load screen. The subscriptions and the tick
 * share one CompositeDisposable, which OnDisable disposes before it saves the exit time and
 * progress.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FMODUnity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using Facebook.Unity;

public class MapController : MonoBehaviour
{
    public MapView mapView;

    // Save state
    long populationCount;
    /// <summary>
    /// Population added per tick. It starts from the GameRoot value, and InitWorld then adds the
    /// pps of each conquered species.
    /// </summary>
    float populationPerSecond;
    /// <summary>
    /// Offline gain worked out by CalculatePassive, without the boost bonus. The welcome panel
    /// shows it, and a watched ad adds it a second time.
    /// </summary>
    long populationIncrease;
    /// <summary>
    /// Id of the species at war. Null or empty means no war. Attacks are refused while it is set,
    /// and clicking that species resumes the war.
    /// </summary>
    string currentMapWar;
    float timeValue = 1f;

    /// <summary>
    /// Map ids of species not yet revealed. Clicks on these open no preview.
    /// </summary>
    List<string> hiddenMapIds = new List<string>();

    // Temp state
    MapSpecie selectMapSpecie;

    // Level
    int levelPath;
    const int LEVEL_PREFAB = 7;

    // Character
    Character character;

    // System
    CompositeDisposable disposables;
    /// <summary>
    /// Seconds of doubled population left. Each tick spends one, and time away spends the
    /// overlapping seconds.
    /// </summary>
    float boostPopulationTimeLeft;

    #region Manage

    void Start()
    {
        // Marks the init species as conquered, so InitWorld always counts the starting region
        // under the key mapSave plus its id.
        PlayerPrefs.SetInt("mapSaveinit", 1);

        // These copies are the values CalculatePassive and the tick build on. PopulationPerSecond
        // is raised later by InitWorld.
        levelPath = GameRoot.Instance.levelPath;
        populationCount = GameRoot.Instance.populationCount;
        currentMapWar = GameRoot.Instance.currentMapWar;
        boostPopulationTimeLeft = GameRoot.Instance.boostPopulationTimeLeft;
        populationPerSecond = GameRoot.Instance.populationPerSecond;

        OnLoad();
    }

    /// <summary>
    /// Requests every sprite the map will need; completion is signalled by the
    /// EVENT_POST_LOAD message that OnEnable routes to OnPostLoad.
    /// </summary>
    void OnLoad()
    {
        var characters = XmlManager.Instance.GetCharacters();
        for (int i = 0; i < characters.Count; i++)
        {
            // The map icon and preview of every character are requested, because InitPopulation
            // and InitWorld may use either one for any character.
            ResourceManager.Instance.LoadSpriteAsync("map_icon_" + characters[i].id);
            ResourceManager.Instance.LoadSpriteAsync(characters[i].preview);
        }

        ResourceManager.Instance.LoadSpriteAsync("map_icon_unknown");
        ResourceManager.Instance.LoadSpriteAsync("crown");
    }

    void OnPostLoad()
    {
        // Order matters. InitPopulation sets character, which InitWorld reads. InitWorld must
        // raise populationPerSecond before CalculatePassive multiplies it by the time away.
        InitPopulation();
        InitWorld();
        CalculatePassive();

        // Timer fires once after one second, and RepeatSafe resubscribes when it completes. This
        // gives a tick about once per second until disposables is disposed.
        Observable
                    .Timer(TimeSpan.FromSeconds(1))
                    .RepeatSafe()
                    .Subscribe(_ => {
                        PopulationPassive();
                    })
                    .AddTo(disposables);

        // Only on the first launch: an ad is fetched if none is ready, and the welcome panel shows
        // the offline gain.
        if (GameRoot.Instance.isFirstLaunch)
        {
            GameRoot.Instance.isFirstLaunch = false;

            if (!BGMediationService.Instance.IsAvailable())
            {
                BGMediationService.Instance.Fetch();
            }

            mapView.WelcomePanelShow(character, populationIncrease);
        }

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

    void OnEnable()
    {
        // A new container is needed on each enable because OnDisable disposed the last one. Unity
        // calls OnEnable before Start, so these handlers exist before Start requests the sprites
        // whose load ends in EVENT_POST_LOAD.
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase>()
                    .Where(msg => msg.id == GameShareData.EVENT_MAP_CLICK)
                    .Subscribe(msg => OnMessage(msg))
                    .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
                    .Where(msg => msg.id == GameShareData.EVENT_MAP_ATTACK)
                    .Subscribe(msg => OnMessage(msg))
                    .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
                    .Where(msg => msg.id == GameShareData.EVENT_CLOSE_WINDOWS)
                    .Subscribe(msg => OnMessage(msg))
                    .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
                    .Where(msg => msg.id == GameShareData.EVENT_ADS_START)
                    .Subscribe(msg => OnMessage(msg))
                    .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
                    .Where(msg => msg.id == GameShareData.EVENT_POST_LOAD)
                    .Subscribe(msg => OnPostLoad())
                    .AddTo(disposables);
    }

    void OnDisable()
    {
        // Disposing first stops the tick, so population cannot change after the exit time and
        // progress are saved.
        disposables.Dispose();

        // Exit time in milliseconds. CalculatePassive reads it on the next load to measure time
        // away.
        PlayerPrefs.SetString("PLAYER_PREFS_TIME_POPULATION", GetLongTime().ToString());
        GameRoot.Instance.boostPopulationTimeLeft = boostPopulationTimeLeft;
        GameRoot.Instance.SaveProgress();
    }

    public void OnMessage(MessageBase msg)
    {
        if (msg.id == GameShareData.EVENT_MAP_CLICK)
        {
            var mapId = (string)msg.data;

            // Kept in a field so a later EVENT_MAP_ATTACK acts on the species clicked last.
            selectMapSpecie = XmlManager.Instance.GetSpecieByMap(mapId);

            // A stored 1 means conquered. The default is 0.
            var conquer = PlayerPrefs.GetInt("mapSave" + selectMapSpecie.id, 0);

            if (conquer == 0)
            {
                // The species whose character is the player's own is shown under the walrus id and
                // sound. InitWorld applies the same swap.
                if (selectMapSpecie.characterId == character.id)
                {
                    selectMapSpecie.id = "walrus";
                    selectMapSpecie.characterId = "walrus";
                    selectMapSpecie.signatureSound = "event:/ANIMAL SIGNATURE SOUNDS/WALRUS";
                }

                // With no war, or a war against another species, an unhidden region opens a
                // preview, and ragnarok passes true. Clicking the species currently at war goes
                // straight back into that war.
                if (string.IsNullOrEmpty(currentMapWar))
                {
                    if (!hiddenMapIds.Contains(mapId))
                    {
                        if (selectMapSpecie.id == "ragnarok")
                        {
                            mapView.ShowPanelPreview(selectMapSpecie, character, true);
                        }
                        else
                        {
                            mapView.ShowPanelPreview(selectMapSpecie, character, false);
                        }
                    }
                }
                else if (currentMapWar == selectMapSpecie.id)
                {
                    StartWar();
                }
                else
                {
                    if (!hiddenMapIds.Contains(mapId))
                    {
                        if (selectMapSpecie.id == "ragnarok")
                        {
                            mapView.ShowPanelPreview(selectMapSpecie, character, true);
                        }
                        else
                        {
                            mapView.ShowPanelPreview(selectMapSpecie, character, false);
                        }
                    }
                }
            }
            else
            {
                // A conquered region shows the player's own panel instead of an enemy preview.
                mapView.ShowPanelPreviewSelf(character);
            }
        }
        else if (msg.id == GameShareData.EVENT_MAP_ATTACK)
        {
            // Only one war may be active at a time.
            if (string.IsNullOrEmpty(currentMapWar))
            {
                if (selectMapSpecie.id == "ragnarok")
                {
                    // Ragnarok costs relics, not population. For example, 10 relics at cost 8
                    // leaves 2. The int cast drops any fraction of the cost.
                    if (GameRoot.Instance.relics - selectMapSpecie.populationCost >= 0)
                    {
                        currentMapWar = selectMapSpecie.id;

                        GameRoot.Instance.relics -= (int)selectMapSpecie.populationCost;

                        // The whole current population goes to war as warriors, and GameRoot's
                        // population count is set to zero.
                        GameRoot.Instance.warriorPopulationTotal = populationCount;
                        GameRoot.Instance.warriorPopulation = populationCount;
                        GameRoot.Instance.populationCount = 0;
                        GameRoot.Instance.enemyPopulation = selectMapSpecie.population;

                        BGGameAnalytics.Instance.LogWarStart(selectMapSpecie.characterId);

                        StartWar();
                    }
                }
                else
                {
                    // Population 500 at cost 300 leaves 200 and starts the war. A cost of 600
                    // shows a toast instead.
                    if (populationCount - selectMapSpecie.populationCost >= 0)
                    {
                        populationCount -= (long)selectMapSpecie.populationCost;
                        GameRoot.Instance.enemyPopulation = selectMapSpecie.population;

                        // Synced to GameRoot before StartWar saves progress.
                        GameRoot.Instance.populationCount = populationCount;

                        currentMapWar = selectMapSpecie.id;

                        BGGameAnalytics.Instance.LogWarStart(selectMapSpecie.characterId);

                        StartWar();
                    }
                    else
                    {
                        mapView.HidePanelPreview();

                        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Not enough population!"));
                    }
                }
            }
            else
            {
                mapView.HidePanelPreview();

                MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "You have already one active war!"));
            }
        }
        else if (msg.id == GameShareData.EVENT_CLOSE_WINDOWS)
        {
            mapView.HidePanelPreview();
            mapView.windowWatchAd.SetActive(false);
        }
        else if (msg.id == GameShareData.EVENT_ADS_START)
        {
            // A watched ad: the panel shows double the offline gain, and the gain is added a
            // second time. The button is disabled so the ad bonus can't be claimed twice from the
            // panel.
            BGGameAnalytics.Instance.LogBoostClick("boostAdMap");
            mapView.WelcomePanelShow(character, populationIncrease * 2);
            mapView.watchButton.interactable = false;
            populationCount += populationIncrease;
        }

    }

    #endregion

    #region Passive

    void CalculatePassive()
    {
        // The default "0" means no exit time was ever stored, so no offline credit is given.
        var timePref = PlayerPrefs.GetString("PLAYER_PREFS_TIME_POPULATION", "0");

        var timePrevious = long.Parse(timePref);

        if (timePrevious != 0)
        {
            var timeCurrent = GetLongTime();

            // Milliseconds to whole seconds; a clock set back counts as no time away.
            var timeInactive = (int)((timeCurrent - timePrevious) / 1000);

            if (timeInactive < 0)
            {
                timeInactive = 0;
            }

            // Time away is capped. Clamped to 0 and SECONDS_MAX_PASSIVE, 125.5 s away gives 125 s
            // unless the cap is smaller.
            if (timeInactive > GameShareData.SECONDS_MAX_PASSIVE)
            {
                timeInactive = GameShareData.SECONDS_MAX_PASSIVE;
            }

            // The result is truncated toward zero. For example, 125 s at pps 2.5 gives 312.
            populationIncrease = (long)(timeInactive * populationPerSecond);
            populationCount += populationIncrease;

            // Boost doubles the gain for the seconds it overlaps. With 60 s of boost and 125 s
            // away, 60 × 2.5 = 150 more is added and the boost ends. With 200 s of boost, another
            // 312 is added and 75 s remain.
            if (boostPopulationTimeLeft > 0)
            {
                if (boostPopulationTimeLeft < timeInactive)
                {
                    populationCount += (long)(boostPopulationTimeLeft * populationPerSecond);
                    boostPopulationTimeLeft = 0;
                }
                else
                {
                    populationCount += (long)(timeInactive * populationPerSecond);
                    boostPopulationTimeLeft -= timeInactive;
                }

                GameRoot.Instance.boostPopulationTimeLeft = boostPopulationTimeLeft;
            }
        }
    }

    long GetLongTime()
    {
        // Milliseconds since the Unix epoch, in UTC, so time-zone changes don't affect the offline
        // calculation.
        return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
    }

    /// <summary>
    /// Called once per tick. The rate is truncated per tick, so pps 1.4 adds 1, or 2 while boosted.
    /// A pps below 1 adds nothing unless boosted.
    /// </summary>
    void PopulationPassive()
    {
        if (boostPopulationTimeLeft > 0)
        {
            populationCount += (long)(populationPerSecond * 2);
            boostPopulationTimeLeft -= 1;

            GameRoot.Instance.boostPopulationTimeLeft = boostPopulationTimeLeft;
        }
        else
        {
            populationCount += (long)(populationPerSecond);
        }

        GameRoot.Instance.populationCount = populationCount;
        mapView.RenderPopulationCount(populationCount);
    }

    #endregion

    #region Init

    void InitPopulation()
    {
        // The player's character is picked by the level path. InitWorld and the click handler
        // compare species against it.
        character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);

        Sprite sprite = ResourceManager.Instance.GetSprite(character.preview);

        mapView.RenderPopulationIcon(sprite);
        mapView.RenderPopulationCount(populationCount);

        sprite = null;
    }

    void InitWorld()
    {
        var species = XmlManager.Instance.GetSpecies();

        // Ascending population orders regions from weakest to strongest.
        species.Sort(delegate (MapSpecie x, MapSpecie y)
        {
            return x.population.CompareTo(y.population);
        });

        var init = XmlManager.Instance.GetSpecieById("init");

        // Init is moved to the front whatever its population, so it is processed first and can
        // reveal its neighbours.
        species.Remove(init);
        species.Insert(0, init);

        List<string> conqueredIds = new List<string>();

        int conqueredCount = 0;

        for (int i = 0; i < species.Count; i++)
        {
            var specie = species[i];

            if (specie.characterId == character.id)
            {
                specie.id = "walrus";
                specie.characterId = "walrus";
            }

            var conquer = PlayerPrefs.GetInt("mapSave" + specie.id, 0);

            if (conquer == 1)
            {
                conqueredCount++;

                var crown = false;

                // Each conquered species adds its pps to the live rate.
                populationPerSecond += specie.pps;

                conqueredIds.Add(specie.mapId);

                // The crown marks the most recently conquered species once. Clearing
                // recentlyConquered keeps it from showing on later loads.
                if (!string.IsNullOrEmpty(GameRoot.Instance.recentlyConquered) && GameRoot.Instance.recentlyConquered == specie.characterId)
                {
                    GameRoot.Instance.recentlyConquered = null;
                    crown = true;
                }

                // Conquered regions are drawn in one fixed colour with the player's icon. Init is
                // left out of the scroll list.
                mapView.RenderSpecieMap(specie.mapId, "96b750", false, crown, "map_icon_" + character.id);

                if (species[i].id != "init")
                {
                    mapView.AddScrollItem(specie, true);
                }
            }
            else
            {
                var isActive = false;

                // Check if conqueror was conquered some species
                MapConqueror mapConqueror = XmlManager.Instance.GetMapConqueror(specie.mapId);

                // A region is revealed when a shownBy id is already in conqueredIds. That list
                // grows in sorted order, so only regions processed earlier count. Except also
                // removes duplicate ids, so a repeated id in shownByIds makes the counts differ
                // too.
                if (mapConqueror.shownByIds.Count != mapConqueror.shownByIds.Except(conqueredIds).ToList().Count)
                {
                    // The region at war is marked active.
                    if (!string.IsNullOrEmpty(currentMapWar) && currentMapWar == specie.characterId)
                    {
                        isActive = true;
                    }

                    Character character = XmlManager.Instance.GetCharacterById(specie.characterId);
                    mapView.RenderSpecieMap(specie.mapId, character.color, isActive, false, "map_icon_" + specie.id);

                    mapView.AddScrollItem(specie, false);
                }
                else
                {
                    Character character = XmlManager.Instance.GetCharacterById(specie.characterId);
                    // Unrevealed regions get the unknown icon and are recorded, so clicks on them
                    // are ignored.
                    mapView.RenderSpecieMap(specie.mapId, character.color, isActive, false, "map_icon_unknown");

                    hiddenMapIds.Add(specie.mapId);
                }
            }
        }

        // Tutorial hints fire only for exactly one or exactly two conquered regions, the init
        // region included.
        if (conqueredCount == 1)
        {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "map population"));
        }

        if (conqueredCount == 2)
        {
          MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "map increase"));
        }
    }

    void StartWar()
    {
        // The attack sound plays only when sound is enabled.
        if (AudioService.Instance.GetSoundStatus())
        {
            RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/ATTACK BUTTON");
        }

        // The war id is stored and saved before the scene switch, so the War scene and later loads
        // can see it.
        GameRoot.Instance.currentMapWar = currentMapWar;
        GameRoot.Instance.SaveProgress();
        mapView.HidePanelPreview();
        GameRoot.Instance.SwitchScene("War");
    }

    #endregion
}
