/*
 * Runs the evolution-tree screen, where the player picks a branch, buys boosts with relics and can
 * reborn. On enable it listens on MessageBroker for boost upgrades, friend invites and the
 * post-load event. Start reads the level state from GameRoot, may start a tutorial or an
 * auto-scroll, wires the reborn button and requests the sprites. When post-load arrives, the
 * scroll content's children are indexed by name and the characters' containers are styled. Clicks
 * then use that shared dictionary to commit a branch and change scene after four seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

public class EvolutionViewController : MonoBehaviour {

    public GameObject panelEvolution;
    public GameObject scrollViewContent;
    public Button btReborn;
    public Text txtReborn;

    /// <summary>
    /// Children of scrollViewContent keyed by GameObject name. Character preview names, button ids
    /// and "select" are looked up here. It stays null until OnPostLoad has run InitContainers.
    /// </summary>
    Dictionary<string, GameObject> scrollContainers;
    int level;
    /// <summary>
    /// Copied from GameRoot in Start. OnClick overwrites it when a branch is chosen. pathCount is
    /// only scratch space, reused by InitCharacters and OnClick.
    /// </summary>
    int levelPath;
    int levelCount;
    int pathCount;

    public CompositeDisposable disposables = new CompositeDisposable();

    void OnEnable() {
        // A fresh container is made on every enable because the previous one was disposed in
        // OnDisable, and a disposed CompositeDisposable cannot hold new subscriptions.
        disposables = new CompositeDisposable();
        // All three subscriptions filter the same MessageBase stream by id. Boost and invite
        // messages both go to OnMessage, which branches on the id again.
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_BOOST_UPGRADE)
            .Subscribe(msg => OnMessage(msg))
            .AddTo(disposables);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_INVITE_FRIEND)
            .Subscribe(msg => OnMessage(msg))
            .AddTo(disposables);
        MessageBroker.Default.Receive<MessageBase>().Where(msg => msg.id == GameShareData.EVENT_POST_LOAD)
            .Subscribe(msg => OnPostLoad())
            .AddTo(disposables);
    }

    void OnDisable() {
        disposables.Dispose();
    }

	// Use this for initialization
	void Start () {
        // levelCount is the highest level, so level == levelCount below means the player is at the
        // top of the tree.
        levelCount = XmlManager.Instance.GetLevelCount();
        level = GameRoot.Instance.level;
        levelPath = GameRoot.Instance.levelPath;

        if (level == 3) {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "scroll evolution tree"));
        }
        // The auto-scroll, and the "select branch" tutorial it publishes when done, happen only
        // when the player is at the last level and a choice is still open.
        if (level == levelCount && GameRoot.Instance.CanSelect()) {
            AutoScrollToTheTop();
        }
        if (GameRoot.Instance.canReborn == 1) {
            txtReborn.gameObject.SetActive(true);
            // This subscription is made once per Start, and only when reborn is available at that
            // moment.
            btReborn.OnClickAsObservable().Subscribe(_ => Reborn());
        }

        // Only requests loading. The sprites are read with GetSprite later in InitCharacters and
        // OnClick, which run only after EVENT_POST_LOAD arrives.
        OnLoad();
	}

    void OnLoad() {
        // Six base sprites plus their "_preview" variants, twelve requests in all.
        ResourceManager.Instance.LoadSpriteAsync("boar");
        ResourceManager.Instance.LoadSpriteAsync("bull");
        ResourceManager.Instance.LoadSpriteAsync("eagle");
        ResourceManager.Instance.LoadSpriteAsync("elephant");
        ResourceManager.Instance.LoadSpriteAsync("elk");
        ResourceManager.Instance.LoadSpriteAsync("wolf");
        ResourceManager.Instance.LoadSpriteAsync("boar_preview");
        ResourceManager.Instance.LoadSpriteAsync("bull_preview");
        ResourceManager.Instance.LoadSpriteAsync("eagle_preview");
        ResourceManager.Instance.LoadSpriteAsync("elephant_preview");
        ResourceManager.Instance.LoadSpriteAsync("elk_preview");
        ResourceManager.Instance.LoadSpriteAsync("wolf_preview");
    }

    // post load

    void OnPostLoad() {
        // The order matters: InitContainers builds scrollContainers, which InitCharacters reads.
        // The load screen is hidden only after both have run.
        InitContainers();
        InitCharacters();
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, false));
    }

    // message

    public void OnMessage(MessageBase msg) {
        // Each boost branch follows the same rule: it upgrades only if the current level is below
        // the XML level count and the next level's cost fits in relics. For example,
        // levelBoostDamage 2, count 5, level-3 cost 100 and relics 150 give relics 50 and level 3.
        // With relics 90 nothing changes. The "invite friends" tutorial is published for every
        // boost message, successful or not.
        if (msg.id == GameShareData.EVENT_BOOST_UPGRADE) {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "invite friends"));
            // msg.data must be a string here. An unknown id matches no branch, but progress is
            // still saved below.
            var id = (string)msg.data;
            Debug.Log(id);
            if (id == "boostHealth") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostHealth");
                if (GameRoot.Instance.levelBoostHealth < count) {
                    var boost = XmlManager.Instance.GetBoost("boostHealth", GameRoot.Instance.levelBoostHealth + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostHealth++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostHealthAuto") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostHealthAuto");
                if (GameRoot.Instance.levelBoostHealthAuto < count) {
                    var boost = XmlManager.Instance.GetBoost("boostHealthAuto", GameRoot.Instance.levelBoostHealthAuto + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostHealthAuto++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostDamage") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostDamage");
                if (GameRoot.Instance.levelBoostDamage < count) {
                    var boost = XmlManager.Instance.GetBoost("boostDamage", GameRoot.Instance.levelBoostDamage + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostDamage++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostDamageAuto") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostDamageAuto");
                if (GameRoot.Instance.levelBoostDamageAuto < count) {
                    var boost = XmlManager.Instance.GetBoost("boostDamageAuto", GameRoot.Instance.levelBoostDamageAuto + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostDamageAuto++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostClickAuto") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostClickAuto");
                if (GameRoot.Instance.levelBoostClickAuto < count) {
                    var boost = XmlManager.Instance.GetBoost("boostClickAuto", GameRoot.Instance.levelBoostClickAuto + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostClickAuto++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostRage") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostRage");
                if (GameRoot.Instance.levelBoostRage < count) {
                    var boost = XmlManager.Instance.GetBoost("boostRage", GameRoot.Instance.levelBoostRage + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostRage++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostMeteor") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostMeteor");
                if (GameRoot.Instance.levelBoostMeteor < count) {
                    var boost = XmlManager.Instance.GetBoost("boostMeteor", GameRoot.Instance.levelBoostMeteor + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostMeteor++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            } else if (id == "boostWave") {
                var count = XmlManager.Instance.GetBoostLevelCount("boostWave");
                if (GameRoot.Instance.levelBoostWave < count) {
                    var boost = XmlManager.Instance.GetBoost("boostWave", GameRoot.Instance.levelBoostWave + 1);
                    if (boost.cost <= GameRoot.Instance.relics) {
                        GameRoot.Instance.relics -= boost.cost;
                        GameRoot.Instance.levelBoostWave++;
                        // sound
                        if (AudioService.Instance.GetSoundStatus()) {
                            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/UPGRADE 4", Vector3.zero);
                        }
                    }
                }
            }
        } else if (msg.id == GameShareData.EVENT_INVITE_FRIEND) {
            // For invites, msg.data is an int relic count that is added directly and logged to
            // analytics.
            var count = (int)msg.data;
            GameRoot.Instance.relics += count;
            BGGameAnalytics.Instance.LogInviteFriends(count);
        }

        // Runs for both message kinds, even when no upgrade was bought.
        GameRoot.Instance.SaveProgress();
    }

    // init

    void InitContainers() {
        // The dictionary is rebuilt on each call. Two children with the same name make Add throw.
        scrollContainers = new Dictionary<string, GameObject>();
        GameObject container;
        for (var i = 0; i < scrollViewContent.transform.childCount; i++) {
            container = scrollViewContent.transform.GetChild(i).gameObject;
            var button = container.GetComponent<Button>();
            // buttonId is declared inside the loop, so each listener closure captures its own
            // child's name rather than the last one.
            var buttonId = container.name;
            if (button != null) {
                button.onClick.AddListener(delegate { OnClick(buttonId); });
            }
            // Children without a Button are still indexed, so InitCharacters can style them.
            scrollContainers.Add(container.name, container);
        }
    }

    void InitCharacters() {
        Character character;
        GameObject container;
        ScrollContainerBehaviour behaviour;
        // Levels start at 2 and paths run from 1 to pathCount inclusive.
        for (var i = 2; i <= levelCount; i++) {
            pathCount = XmlManager.Instance.GetPathCountByLevel(i);
            for (var j = 1; j <= pathCount; j++) {
                character = XmlManager.Instance.GetCharacterByLevelPath(i, j);
                // Characters with the id "ragnarok" are skipped, and so are characters whose
                // preview name matches no child container.
                if (character.id != "ragnarok" &&scrollContainers.ContainsKey(character.preview)) {
                    container = scrollContainers[character.preview];
                    behaviour = container.GetComponent<ScrollContainerBehaviour>();
                    // At the current level, a single path unlocks. With several paths and an open
                    // choice, the "select" container unlocks and each option shows its preview.
                    // Otherwise the chosen path unlocks and the others show a preview. Lower
                    // levels unlock only the path whose index equals the current levelPath, and
                    // higher levels lock. Example: at level 4 with path 2, level 3 path 2 unlocks,
                    // level 3 path 1 is left untouched, and level 5 locks.
                    if (i == level) {
                        if (pathCount == 1) {
                            behaviour.Unlock();
                        } else if (GameRoot.Instance.CanSelect()) {
                            // Requires a child named "select"; without one the indexer throws
                            // KeyNotFoundException.
                            var containerSelect = scrollContainers["select"];
                            var behaviourSelect = containerSelect.GetComponent<ScrollContainerBehaviour>();
                            behaviourSelect.Unlock();
                            var sprite = ResourceManager.Instance.GetSprite(character.charPreview);
                            behaviour.SetPreview(sprite);
                        } else if (j == levelPath) {
                            behaviour.SetUnlock();
                        } else {
                            var sprite = ResourceManager.Instance.GetSprite(character.charPreview);
                            behaviour.SetPreview(sprite);
                        }
                    } else if (i < level && j == levelPath) {
                        behaviour.SetUnlock();
                    } else if (i > level) {
                        behaviour.SetLock();
                    }
                }
            }
        }
    }

    // logic

    void OnClick(string buttonId) {
        // sound
        AudioService.Instance.PlayButton();
        // At level 3 a click on "fish" starts the switch to the Creature scene, and the branch
        // logic below still runs.
        if (level == 3 && buttonId == "fish") {
            GameRoot.Instance.SwitchScene("Creature");
        }
        // A branch is committed only when a choice is open, the current level has more than one
        // path, and the clicked button's character belongs to the current level.
        if (GameRoot.Instance.CanSelect()) {
            pathCount = XmlManager.Instance.GetPathCountByLevel(level);
            if (pathCount > 1) {
                var character = XmlManager.Instance.GetCharacterById(buttonId);
                if (character.level == level) {
                    levelPath = character.levelPath;
                    GameRoot.Instance.levelPath = levelPath;
                    var container = scrollContainers[character.preview];
                    var behaviour = container.GetComponent<ScrollContainerBehaviour>();
                    // This looks up character.preview as the sprite name, whereas InitCharacters
                    // uses charPreview.
                    var sprite = ResourceManager.Instance.GetSprite(character.preview);
                    behaviour.UnlockSpecial(sprite);
                    MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVT_CONTAINER_COMAND_UNLOCKED, null));
                    // save
                    GameRoot.Instance.Select();
                    if (GameRoot.Instance.canReborn == 1) {
                        GameRoot.Instance.level++;
                        Observable.Timer(TimeSpan.FromSeconds(4))
                            .Subscribe(_ => GameRoot.Instance.SwitchScene("Map"));
                    } else {
                        Observable.Timer(TimeSpan.FromSeconds(4))
                            .Subscribe(_ => GameRoot.Instance.SwitchScene("Creature"));
                    }
                    // sound
                    var specie = XmlManager.Instance.GetSpecieById(character.id);
                    if (AudioService.Instance.GetSoundStatus()) {
                        FMODUnity.RuntimeManager.PlayOneShot(specie.signatureSound, Vector3.zero);
                    }
                    // analytics
                    BGGameAnalytics.Instance.LogSelectBranch(character.id);
                }
            }
        }
    }

    void AutoScrollToTheTop() {
        // Tweens the content's anchored position to (0, -810) over 4 seconds, then starts the
        // "select branch" tutorial.
        scrollViewContent.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, -810), 4).OnComplete(delegate {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "select branch"));
        });
    }

    void Reborn() {
        // Clears the selection and puts the player back at the top level on path 1 with stats and
        // timers reset. Population starts from the "init" species.
        GameRoot.Instance.RemoveSelect();
        GameRoot.Instance.level = levelCount;
        GameRoot.Instance.levelPath = 1;
        GameRoot.Instance.levelHealth = 1;
        GameRoot.Instance.levelDamage = 1;
        GameRoot.Instance.scoreHealth = 0;
        GameRoot.Instance.scoreDamage = 0; 
        GameRoot.Instance.populationCount = XmlManager.Instance.GetSpecieById("init").population;
        GameRoot.Instance.currentMapWar = null;
        GameRoot.Instance.enemyPopulation = 0;
        GameRoot.Instance.warriorPopulation = 0;
        GameRoot.Instance.warriorPopulationTotal = 0;
        GameRoot.Instance.boostPopulationTimeLeft = 0;
        GameRoot.Instance.boostAdLevelingTimeLeft = 0;
        var species = XmlManager.Instance.GetSpecies();
        MapSpecie specie;
        float conqueredPps = 0.0f;
        for (var i = 0; i < species.Count; i++) {
            specie = species[i];
            // A PlayerPrefs value of 1 under "mapSave" plus the species id marks a conquered
            // species. Its pps is added and the flag is cleared. Each pps is cast to long first,
            // so 2.5 and 4 add 6.
            var status = PlayerPrefs.GetInt("mapSave" + specie.id, 0);
            if (status == 1) {
                conqueredPps += (long)specie.pps;
                PlayerPrefs.SetInt("mapSave" + specie.id, 0);
            }

        }
        PlayerPrefs.SetInt("select branch", 0);
        GameRoot.Instance.populationPerSecond += conqueredPps;
        GameRoot.Instance.SaveProgress();
        // Progress is saved before the reload, so the reset values survive the scene reload.
        GameRoot.Instance.ReloadScene();
    }
}
