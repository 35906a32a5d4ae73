/*
 * Runs a single boss fight scene from setup to result. Start reads the player's levels and the
 * current map entry, sets damage and health, spawns both fighters and starts async asset loads;
 * the EVENT_POST_LOAD message then starts the fight two seconds later. While isFighting is true,
 * each click message lowers the boss's health and a repeating timer lowers the player's health.
 * The first health check that finds zero or below clears isFighting, which turns every later click
 * and timer tick into a no-op. A win grants relics, saves progress and shows the victory panel,
 * while a loss returns to the leveling scene. BossView draws every bar and result panel.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs one boss fight: the player deals damage per EVENT_CLICK_AREA message, the boss deals
/// bossDamage every damagePeriod seconds, and the first side whose health reaches zero or below
/// ends the fight.
/// </summary>
public class BossController : MonoBehaviour
{
    public BossView bossView;
    public Transform warriorContainer;

    public GameObject bossCanvas;
    public Camera mainCamera;
    public GameObject damageTextPrefab;
    public GameObject relicPrefab;
    public RectTransform damageParent;

    public Button btnMap;

    /// <summary>
    /// Holds both broker subscriptions and the repeating damage timer, so disposing it in OnDisable
    /// stops all three together.
    /// </summary>
    private CompositeDisposable disposables;

    private float playerHealth;
    private float bossHealth;
    private float playerCurrentHealth;
    private float bossCurrentHealth;
    /// <summary>
    /// Seconds between boss hits on the player.
    /// </summary>
    private float damagePeriod = 1;
    private float damage;
    private float bossDamage;

    private GameObject warriorPlayer;
    private GameObject warriorEnemy;

    private MapSpecie mapSpecie;

    /// <summary>
    /// Fixed level that is passed with levelPath to look up the player's character for prefabs,
    /// preview and victory UI.
    /// </summary>
    private const int LEVEL_PREFAB = 7;
    private int levelPath;
    private string currentMapWar;
    private int levelDamage;
    private int levelHealth;

    /// <summary>
    /// Guards all health changes: it is set only in InitBossScene and cleared when either side
    /// dies.
    /// </summary>
    private bool isFighting;

    /// <summary>
    /// One of these seven colours is picked at random for each floating damage number.
    /// </summary>
    private List<Color> textColors = new List<Color>{
        BGColor.HexToColor("49BEB8FF"),
        BGColor.HexToColor("B746C6FF"),
        BGColor.HexToColor("83C2D0FF"),
        BGColor.HexToColor("235766FF"),
        BGColor.HexToColor("DF4745FF"),
        BGColor.HexToColor("75114EFF"),
        BGColor.HexToColor("7C362DFF")
    };

    void OnEnable()
    {
        disposables = new CompositeDisposable();

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_CLICK_AREA)
            .Subscribe(msg =>
            {
                OnMessage(msg);
            })
            .AddTo(disposables);

        MessageBroker.Default.Receive<MessageBase>()
            .Where(msg => msg.id == GameShareData.EVENT_POST_LOAD)
            .Subscribe(msg =>
            {
                OnPostLoad();
            })
            .AddTo(disposables);
    }

    void OnDisable()
    {
        disposables.Dispose();
    }

    void Start()
    {
        AudioService.Instance.MusicSwitchScene("Boss");

        // Child 0 stays hidden for two seconds, then plays a looping animation; it is hidden again
        // when either side wins.
        transform.GetChild(0).gameObject.SetActive(false);

        Observable.Timer(System.TimeSpan.FromSeconds(2)).Subscribe(_ =>
        {
            transform.GetChild(0).gameObject.SetActive(true);
            transform.GetChild(0).gameObject.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.SetAnimation(0, "idle2_smoki_stars", true);
        }).AddTo(this);

        levelPath = GameRoot.Instance.levelPath;
        currentMapWar = GameRoot.Instance.currentMapWar;
        levelDamage = GameRoot.Instance.levelDamage;
        levelHealth = GameRoot.Instance.levelHealth;

        // Must run before InitDamage and InitHealth, which read the boss values from mapSpecie.
        mapSpecie = XmlManager.Instance.GetSpecieById(currentMapWar);

        btnMap.OnClickAsObservable().Subscribe(_ =>
        {
            OnClick(btnMap.GetInstanceID());
        });

        InitDamage();
        // Both max values must be set before the current health copies are taken below.
        InitHealth();

        // Warrior references are assigned at the end of this frame; the fight flag turns on at
        // least two seconds after EVENT_POST_LOAD, so Die and Idle find them set.
        SpawnWarriors();

        playerCurrentHealth = playerHealth;
        bossCurrentHealth = bossHealth;

        // Starts async loads of the preview sprite and UI prefab; the fight itself begins only
        // when EVENT_POST_LOAD arrives.
        OnLoad();
    }

    private void OnLoad()
    {
        var character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        ResourceManager.Instance.LoadSpriteAsync(character.preview);
        ResourceManager.Instance.LoadPrefabAsync(character.prefabUI);
    }

    private void OnPostLoad()
    {
        StartCoroutine(InitBossScene());
    }

    public void OnMessage(MessageBase msg)
    {
        switch (msg.id)
        {
            case GameShareData.EVENT_CLICK_AREA:
                if (isFighting)
                {
                    // Example: bossHealth 100 and damage 10 give 70 after three clicks, so
                    // fillAmount is 0.7. Overkill makes the fraction negative.
                    bossCurrentHealth -= damage;
                    float fillAmount = bossCurrentHealth / bossHealth;
                    bossView.RenderBarBossHealth(fillAmount);

                    if (msg.data != null)
                    {
                        // msg.data carries the click's screen position and is unboxed to Vector2;
                        // with null data the damage is still applied, but no number is shown.
                        Vector2 pos = (Vector2) msg.data;
                        // Random.Range with int arguments excludes the upper bound, so every index
                        // from 0 to 6 can be picked.
                        StartCoroutine(SpawnDamageCoroutine(pos, textColors[Random.Range(0, textColors.Count)]));
                    }

                    if (AudioService.Instance.GetSoundStatus())
                        FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/BOSS FIGHT/PUNCH MULTI 2", Vector3.zero);

                    CheckHealthBoss();
                }
                break;
        }
    }

    private void OnClick(int buttonId)
    {
        // Buttons are matched by instance ID, so only btnMap switches to the Map scene.
        if (buttonId == btnMap.GetInstanceID())
        {
            GameRoot.Instance.SwitchScene("Map");
        }
    }

    private void TakeDamage()
    {
        // The repeating timer keeps running after the fight ends; this check makes those ticks do
        // nothing.
        if (isFighting)
        {
            playerCurrentHealth -= bossDamage;
            float fillAmount = playerCurrentHealth / playerHealth;
            bossView.RenderBarPlayerHealth(fillAmount);

            if (AudioService.Instance.GetSoundStatus())
                FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/BOSS FIGHT/PUNCH MULTI 2", Vector3.zero);

            CheckHealthPlayer();
        }
    }

    private void CheckHealthPlayer()
    {
        // Because isFighting is cleared here, a later boss check cannot also fire, so only one
        // outcome is recorded.
        if (playerCurrentHealth <= 0)
        {
            warriorPlayer.GetComponent<BossBehaviour>().Die();
            warriorEnemy.GetComponent<BossBehaviour>().Idle();
            isFighting = false;

            BGGameAnalytics.Instance.LogBossLose(mapSpecie.characterId);

            StartCoroutine(ReloadBossFight());
        }
    }

    private void CheckHealthBoss()
    {
        if (bossCurrentHealth <= 0)
        {
            warriorEnemy.GetComponent<BossBehaviour>().Die();
            warriorPlayer.GetComponent<BossBehaviour>().Idle();

            // Both end paths clear isFighting, so clicks and timer ticks already queued change no
            // health.
            transform.GetChild(0).gameObject.SetActive(false);

            isFighting = false;
            BGGameAnalytics.Instance.LogBossWin(mapSpecie.characterId);

            StartCoroutine(FinishBossFight());
        }
    }

    private void InitDamage()
    {
        var attr = XmlManager.Instance.GetAttributeByLevel("damage", levelDamage);
        damage = attr.value;

        // Player damage comes from the attribute table at the player's damage level; boss damage
        // comes from the map entry.
        bossDamage = mapSpecie.bossDamage;
    }

    private void InitHealth()
    {
        var attr = XmlManager.Instance.GetAttributeByLevel("health", levelHealth);
        playerHealth = attr.value;

        bossHealth = mapSpecie.bossHealth;
    }

    private void SpawnWarriors()
    {
        var playerChar = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        var playerPrefab = ResourceManager.Instance.GetPrefab(playerChar.prefabProfil);

        var enemyChar = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);
        var enemyPrefab = ResourceManager.Instance.GetPrefab(enemyChar.prefabProfil);

        // Both fighters spawn 2.5 units from the centre and walk one unit inward to face each
        // other at plus or minus 1.5.
        Vector2 playerInitPos = new Vector2(-2.5f, -2.5f);
        Vector2 enemyInitPos = new Vector2(2.5f, -2.5f);
        Vector2 playerDestination = new Vector2(-1.5f, -2.5f);
        Vector2 enemyDestination = new Vector2(1.5f, -2.5f);

        // The player is turned 180 degrees on Y so it faces the enemy.
        StartCoroutine(SpawnWarriorCoroutine(playerPrefab, playerInitPos, new Vector3(0, 180, 0), "player", playerDestination));
        StartCoroutine(SpawnWarriorCoroutine(enemyPrefab, enemyInitPos, new Vector3(0, 0, 0), "enemy", enemyDestination));
    }

    private IEnumerator SpawnWarriorCoroutine(GameObject warriorPrefab, Vector2 spawnPos, Vector3 rotation, string side, Vector2 destination)
    {
        yield return new WaitForEndOfFrame();

        GameObject warriorTemp = Instantiate(warriorPrefab, spawnPos, Quaternion.identity);
        // SetParent with worldPositionStays false keeps the local values, so spawnPos ends up
        // relative to warriorContainer.
        warriorTemp.transform.SetParent(warriorContainer, false);
        warriorTemp.transform.localEulerAngles = rotation;
        warriorTemp.transform.localScale = new Vector3(2.5f, 2.5f, 1);
        // Turning off WarriorBehaviour and adding BossBehaviour hands movement to the boss-fight
        // logic, which walks toward destination.
        warriorTemp.GetComponent<WarriorBehaviour>().enabled = false;
        BossBehaviour bossBehaviour = warriorTemp.AddComponent<BossBehaviour>();
        bossBehaviour.destination = destination;

        if (side == "player")
            warriorPlayer = warriorTemp;

        if (side == "enemy")
            warriorEnemy = warriorTemp;
    }

    private IEnumerator InitBossScene()
    {
        yield return new WaitForSeconds(2f);

        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TUTORIAL, "boss bars"));

        bossCanvas.SetActive(true);

        isFighting = true;

        var character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        var boss = XmlManager.Instance.GetCharacterById(mapSpecie.characterId);
        bossView.RenderImages(character, boss);

        // The timer fires once after damagePeriod, and RepeatSafe resubscribes it, so the player
        // takes bossDamage about once per second.
        Observable.Timer(System.TimeSpan.FromSeconds(damagePeriod)).RepeatSafe()
            .Subscribe(_ =>
                {
                    TakeDamage();
                })
            .AddTo(disposables);
    }

    private IEnumerator ReloadBossFight()
    {
        transform.GetChild(0).gameObject.SetActive(false);
        isFighting = false;
        // Waits 3.5 seconds, then shows the loss text, which blinks for two seconds in BossView
        // before the scene changes.
        yield return new WaitForSeconds(3.5f);

        bossView.RenderBossLoss();

        yield return new WaitForSeconds(2f);

        GameRoot.Instance.SwitchScene("Leveling");
    }

    private void DestroyDamage(GameObject damageTemp)
    {
        Destroy(damageTemp);
    }

    private IEnumerator SpawnDamageCoroutine(Vector2 damagePos, Color col)
    {
        yield return new WaitForEndOfFrame();

        GameObject damageTemp = Instantiate(damageTextPrefab);
        damageTemp.transform.SetParent(damageParent, false);
        // The cast truncates, so a damage of 12.7 shows as -12.
        damageTemp.GetComponent<Text>().text = "-" + (int)damage;
        damageTemp.GetComponent<Text>().color = col;

        // Turns the screen-space click into local coordinates of damageParent so the text appears
        // under the cursor.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(damageParent, damagePos, mainCamera, out damagePos);
        RectTransform damageTransform = damageTemp.transform as RectTransform;
        damageTransform.anchoredPosition = damagePos;
        Vector2 movePos = new Vector2(damagePos.x, damagePos.y + 150f);

        damageTemp.GetComponent<Text>().DOFade(0.0f, 1.75f);
        // The text rises 150 units and is destroyed when this 1.5 second move ends, before the
        // 1.75 second fade has finished.
        damageTransform.DOAnchorPos(movePos, 1.5f).OnComplete(() =>
            {
                DestroyDamage(damageTemp);
            });
    }

    private IEnumerator FinishBossFight()
    {
        isFighting = false;

        Vector2 spawnposition = new Vector2(0, 0);
        GameObject relicTemp = Instantiate(relicPrefab);
        relicTemp.transform.SetParent(damageParent, false);
        // The first child's text shows the relic reward, for example "+5" when mapSpecie.relics is
        // 5.
        relicTemp.transform.GetChild(0).GetComponent<Text>().text = "+" + mapSpecie.relics;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(damageParent, spawnposition, mainCamera, out spawnposition);
        RectTransform relicTransform = relicTemp.transform as RectTransform;
        relicTransform.anchoredPosition = Vector2.zero;
        Vector2 movePos = new Vector2(0f, 500f);

        relicTemp.GetComponent<Text>().DOColor(Color.clear, 2f);
        // The relic label rises 500 units from the parent's centre and is destroyed after one
        // second, partway through its two-second colour fade.
        relicTransform.DOAnchorPos(movePos, 1.0f).OnComplete(() => { DestroyDamage(relicTemp); });

        yield return new WaitForEndOfFrame();

        if (currentMapWar == "spider")
            GameRoot.Instance.canReborn = 1;

        // Rewards are applied, the map is cleared and marked conquered, then SaveProgress stores
        // the result.
        GameRoot.Instance.relics += mapSpecie.relics;
        GameRoot.Instance.recentlyConquered = currentMapWar;
        currentMapWar = null;
        GameRoot.Instance.currentMapWar = currentMapWar;

        // A per-map flag under the key "mapSave" plus the map id marks this map as beaten.
        PlayerPrefs.SetInt("mapSave" + mapSpecie.id, 1);
        GameRoot.Instance.SaveProgress();

        yield return new WaitForSeconds(3.5f);

        var character = XmlManager.Instance.GetCharacterByLevelPath(LEVEL_PREFAB, levelPath);
        // The prefab named by prefabUI was requested in OnLoad before the fight began.
        GameObject prefabUI = ResourceManager.Instance.GetPrefab(character.prefabUI);

        if (AudioService.Instance.GetSoundStatus())
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/OTHER/FX VICTORY", Vector3.zero);

        bossView.ShowPanelPreview(prefabUI);
    }
}
