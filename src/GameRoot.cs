/*
 * Keeps one game controller alive across scene loads: the first copy restores saved progress from
 * PlayerPrefs in Awake, and Start then picks the first scene from that progress. Other code reads
 * and changes progress through the public properties, and SaveProgress writes them back under
 * fixed keys when the object is disabled, on quit and on pause. Scene changes go through
 * SwitchScene and SwitchScreenBack, which keep one step of history. A per-frame subscription
 * handles the Escape key, counts down the double-press exit window and adds up time spent in the
 * current scene for analytics.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameRoot : MonoBehaviour {
   /// <summary>
   /// Flag read by CanSelect: 0 or a missing key allows selection, Select stores 1 and RemoveSelect
   /// stores 0 again.
   /// </summary>
   private const string PLAYER_PREFS_SELECT = "PLAYER_PREFS_SELECT";
   /// <summary>
   /// InitProgress and SaveProgress share these key strings, so changing one means values saved
   /// under the old key are no longer read.
   /// </summary>
   private const string PLAYER_PREFS_LEVEL = "PLAYER_PREFS_LEVEL:0";
   private const string PLAYER_PREFS_LEVEL_PATH = "PLAYER_PREFS_LEVEL_PATH:0";
   private const string PLAYER_PREFS_SCORE = "PLAYER_PREFS_SCORE:0";
   private const string PLAYER_PREFS_LEVEL_HEALTH = "PLAYER_PREFS_LEVEL_HEALTH";
   private const string PLAYER_PREFS_LEVEL_DAMAGE = "PLAYER_PREFS_LEVEL_DAMAGE";
   private const string PLAYER_PREFS_SCORE_HEALTH = "PLAYER_PREFS_SCORE_HEALTH";
   private const string PLAYER_PREFS_SCORE_DAMAGE = "PLAYER_PREFS_SCORE_DAMAGE";
   private const string PLAYER_PREFS_POPULATION_COUNT = "PLAYER_PREFS_POPULATION_COUNT";
   private const string PLAYER_PREFS_CURRENT_MAP_WAR = "PLAYER_PREFS_CURRENT_MAP_WAR";
   private const string PLAYER_PREFS_ENEMY_POPULATION = "PLAYER_PREFS_ENEMY_POPULATION";
   private const string PREFS_WARRIOR_POPULATION = "PREFS_WARRIOR_POPULATION";
   private const string PREFS_WARRIOR_POPULATION_TOTAL = "PREFS_WARRIOR_POPULATION_TOTAL";
   private const string PREFS_ADDITIONAL_PPS = "PREFS_ADDITIONAL_PPS";
   private const string PLAYER_PREFS_CAN_REBORN = "PLAYER_PREFS_CAN_REBORN";
   /// <summary>
   /// Attribute name passed to XmlManager.GetAttributeByLevel when BossNotify estimates the war
   /// duration.
   /// </summary>
   private const string DAMAGE = "damage";

   /// <summary>
   /// Set only by the first GameRoot to wake; later copies destroy their own GameObject.
   /// </summary>
   public static GameRoot Instance { get; private set; }
   /// <summary>
   /// Persisted under PREFS_ADDITIONAL_PPS along with the other progress.
   /// </summary>
   public float populationPerSecond;
   /// <summary>
   /// Start resets watchAdCount to 0 and isFirstLaunch to true; neither is saved.
   /// </summary>
   public float watchAdCount;
   public bool isFirstLaunch;
   /// <summary>
   /// While true, Escape publishes EVENT_CLOSE_WINDOWS instead of going back a scene.
   /// </summary>
   [HideInInspector]
   public bool windowIsActive;
   
   /// <summary>
   /// One step of scene history: SwitchScene overwrites it, so going back returns only to the scene
   /// just left.
   /// </summary>
   private string scenePrevious;
   private string sceneCurrent;
   /// <summary>
   /// Seconds left in which a second back press quits; set to 2 by the first press and counted down
   /// each frame.
   /// </summary>
   private float exitDuration;

   /// <summary>
   /// Seconds spent in the current scene, logged and reset to 0 on each scene change.
   /// </summary>
   private float timeOnLevel;

   private void Awake()
   {
      if (Instance != null && Instance != this) {
         Destroy(gameObject);
      } else {
         Instance = this;
         DontDestroyOnLoad(gameObject);
         // XmlManager is initialised first because InitProgress asks it for the "init" specie's
         // population as the default population count.
         XmlManager.Instance.Init();
         InitProgress();
      }
   }

   #region PlayerPrefs
   
   /// <summary>
   /// Progress held in memory; changes reach disk only when SaveProgress runs.
   /// </summary>
   public int level { get; set; }
   public int levelPath { get; set; }
   public int levelHealth { get; set; }
   public int levelDamage { get; set; }
   public int relics { get; set; }
   public float score { get; set; }
   public float scoreHealth { get; set; }
   public float scoreDamage { get; set; }
   
   public float boostHealthCooldown { get; set; }
   public float boostHealthAutoCooldown { get; set; }
   public float boostAdCooldown { get; set; }
   public float boostDamageCooldown { get; set; }
   public float boostDamageAutoCooldown { get; set; }
   public float boostClickAutoCooldown { get; set; }
   public float boostRageCooldown { get; set; }
   public float boostMeteorCooldown { get; set; }
   public float boostWaveCooldown { get; set; }
   
   // creature ad time
   public float creatureAdDuration { get; set; }
   public float boostPopulationTimeLeft { get; set; }
   public float boostAdLevelingTimeLeft { get; set; }
   
   // leveling
   public int levelBoostHealth { get; set; }
   public int levelBoostHealthAuto { get; set; }
   public int levelBoostAd { get; set; }
   public int levelBoostDamage { get; set; }
   public int levelBoostDamageAuto { get; set; }
   public int levelBoostClickAuto { get; set; }
   public int levelBoostRage { get; set; }
   public int levelBoostMeteor { get; set; }
   public int levelBoostWave { get; set; }
   public string currentMapWar { get; set; }
   public string recentlyConquered { get; set; }
   /// <summary>
   /// The long values are stored as strings, since PlayerPrefs has no long setter, and read back
   /// with long.Parse.
   /// </summary>
   public long populationCount { get; set; }
   public long enemyPopulation { get; set; }
   public long warriorPopulation { get; set; }  
   public long warriorPopulationTotal { get; set; }   
   public int canReborn { get; set; }
   #endregion
   
   /// <summary>
   /// Chooses the first scene from saved progress and records its name in sceneCurrent.
   /// </summary>
   private void Init() {
      BGPlayServices.Instance.Init();
      BGGameAnalytics.Instance.Init();
      
      // Levels up to and including the level count go to Creature; with 10 levels, level 10 loads
      // Creature and level 11 moves on to the conquest check.
      if (level <= XmlManager.Instance.GetLevelCount()) 
         SceneManager.LoadSceneAsync(sceneCurrent = "Creature").AsAsyncOperationObservable();
      else {
         List<MapSpecie> listMapSpecies =  XmlManager.Instance.GetSpecies();
         int countConquered = 0;
         for (int i = 0; i < listMapSpecies.Count; i++) {
            // Adds each specie's stored "mapSave" value, 0 when the key is missing, so the total
            // is a sum of values rather than a count of keys; a total of 2 or more loads Leveling,
            // anything less loads Map.
            countConquered += PlayerPrefs.GetInt("mapSave" + listMapSpecies[i].id);
         }
         if (countConquered >= 2) {
            SceneManager.LoadSceneAsync(sceneCurrent = "Leveling").AsAsyncOperationObservable();
         } else {
            SceneManager.LoadSceneAsync(sceneCurrent = "Map").AsAsyncOperationObservable();
         }
      }
   }

   /// <summary>
   /// Init runs first so sceneCurrent already names the first scene when it is copied into
   /// scenePrevious below.
   /// </summary>
   private void Start() {
      Init();
      FacebookManager.Instance.Init();
      DOTween.Init(true, true, LogBehaviour.ErrorsOnly);
      
      // Clears notifications left by BossNotify from the last session.
      BGPlayServices.Instance.CancelAllLocalNotifications();

      exitDuration = 0;
      
      // Both fields name the first scene here, so a back press in the first scene goes to the
      // exit prompt rather than to another scene.
      scenePrevious = sceneCurrent;

      isFirstLaunch = true;

      watchAdCount = 0;

      // Clocks
      Observable.EveryUpdate()
         .Subscribe(_ => {
            if (Input.GetKeyDown(KeyCode.Escape)) {
               if (!windowIsActive)
                  SwitchScreenBack();
               else {
                  MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLOSE_WINDOWS, null));
               }
            }
               
            // The countdown can end slightly below zero; SwitchScreenBack only tests for <= 0.
            if (exitDuration > 0)
               exitDuration -= Time.deltaTime;
            timeOnLevel += Time.deltaTime;
         })
         .AddTo(this);
   }

   /// <summary>
   /// Asking for the scene already current does nothing, including no analytics and no reload.
   /// </summary>
   public void SwitchScene(string sceneName) {
      if (sceneCurrent != sceneName) {
         scenePrevious = sceneCurrent;
         sceneCurrent = sceneName;
         
         MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_SWITCH_SCENE, sceneCurrent));
         
         BGGameAnalytics.Instance.LogSwitchScene(sceneCurrent);
         // The time is logged under the scene being left, which is why scenePrevious is updated
         // before this call and timeOnLevel is reset only after it.
         BGGameAnalytics.Instance.LogSceneTime(scenePrevious, timeOnLevel);
         timeOnLevel = 0;
         
         // The loading screen event and asset unload come before the synchronous LoadScene that
         // replaces the scene.
         MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, true));
         ResourceManager.Instance.UnloadAssets();
         
         SceneManager.LoadScene(sceneCurrent);
      }
   }

   /// <summary>
   /// Reloads the active scene by build index; sceneCurrent, scenePrevious, timeOnLevel and
   /// analytics stay as they are.
   /// </summary>
   public void ReloadScene() {
      MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_CLOSE_PANEL, null));
      ResourceManager.Instance.UnloadAssets();
      SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
   }
   
   /// <summary>
   /// Goes back one step unless there is nowhere to go or the previous scene is War; otherwise a
   /// first press shows a toast and a second press within 2 seconds quits. Example: after Map to
   /// Leveling, back loads Map and leaves both fields as Map, so the next press shows the toast.
   /// </summary>
   public void SwitchScreenBack() {      
      if (sceneCurrent != scenePrevious && scenePrevious != "War") {
         BGGameAnalytics.Instance.LogSceneTime(sceneCurrent, timeOnLevel);
         timeOnLevel = 0;
         
         // scenePrevious is left unchanged, so both fields now match and a further back press
         // falls to the exit prompt.
         sceneCurrent = scenePrevious;
         MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_SWITCH_SCENE, sceneCurrent));
         BGGameAnalytics.Instance.LogSwitchScene(sceneCurrent);

         MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_LOAD_SCREEN, true));
         ResourceManager.Instance.UnloadAssets();
         SceneManager.LoadScene(sceneCurrent);
      } else {
         if (exitDuration <= 0) {
            MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_TOAST, "Press once again to exit"));
            exitDuration = 2;
         } else {
            Application.Quit();
         }
      }
   }

   public string GetCurrentSceneName() {
      return sceneCurrent;
   }

   /// <summary>
   /// True while the flag is 0 or was never saved.
   /// </summary>
   public bool CanSelect()
   {
      if (PlayerPrefs.GetInt(PLAYER_PREFS_SELECT, 0) == 0)
         return true;
      else
         return false;
   }

   public void Select()
   {
      PlayerPrefs.SetInt(PLAYER_PREFS_SELECT, 1);
      PlayerPrefs.Save();
   }

   public void RemoveSelect()
   {
      PlayerPrefs.SetInt(PLAYER_PREFS_SELECT, 0);
      PlayerPrefs.Save();
   }

   /// <summary>
   /// Defaults for a fresh install: levels and boost levels start at 1, score at -1, cooldowns and
   /// timers at 0, and currentMapWar at null.
   /// </summary>
   private void InitProgress() {
      relics = PlayerPrefs.GetInt("relics", 0);
       
      level = PlayerPrefs.GetInt(PLAYER_PREFS_LEVEL, 1);
      levelPath = PlayerPrefs.GetInt(PLAYER_PREFS_LEVEL_PATH, 1);
      score = PlayerPrefs.GetFloat(PLAYER_PREFS_SCORE, -1);
      levelHealth = PlayerPrefs.GetInt(PLAYER_PREFS_LEVEL_HEALTH, 1);
      levelDamage = PlayerPrefs.GetInt(PLAYER_PREFS_LEVEL_DAMAGE, 1);
      scoreHealth = PlayerPrefs.GetFloat(PLAYER_PREFS_SCORE_HEALTH, 0);
      scoreDamage = PlayerPrefs.GetFloat(PLAYER_PREFS_SCORE_DAMAGE, 0);
      
      boostHealthCooldown = PlayerPrefs.GetFloat("boostHealthCooldown", 0);
      boostHealthAutoCooldown = PlayerPrefs.GetFloat("boostHealthAutoCooldown", 0);
      boostAdCooldown = PlayerPrefs.GetFloat("boostAdCooldown", 0);
      boostDamageCooldown = PlayerPrefs.GetFloat("boostDamageCooldown", 0);
      boostDamageAutoCooldown = PlayerPrefs.GetFloat("boostDamageAutoCooldown", 0);
      boostClickAutoCooldown = PlayerPrefs.GetFloat("boostClickAutoCooldown", 0);
      boostRageCooldown = PlayerPrefs.GetFloat("boostRageCooldown", 0);
      boostMeteorCooldown = PlayerPrefs.GetFloat("boostMeteorCooldown", 0);
      boostWaveCooldown = PlayerPrefs.GetFloat("boostWaveCooldown", 0);
      // Some keys differ from their property names, such as "boostCreatureAdDuration" and
      // "boostMapPopulationTimeLeft"; SaveProgress must use the same strings.
      creatureAdDuration = PlayerPrefs.GetFloat("boostCreatureAdDuration", 0);
      boostPopulationTimeLeft = PlayerPrefs.GetFloat("boostMapPopulationTimeLeft", 0);
      boostAdLevelingTimeLeft = PlayerPrefs.GetFloat("boostAdLevelingTimeLeft", 0);

      levelBoostHealth = PlayerPrefs.GetInt("boostHealthLevel", 1);
      levelBoostHealthAuto = PlayerPrefs.GetInt("boostHealthAutoLevel", 1);
      levelBoostAd = PlayerPrefs.GetInt("boostAdLevel", 1);
      levelBoostDamage = PlayerPrefs.GetInt("boostDamageLevel", 1);
      levelBoostDamageAuto = PlayerPrefs.GetInt("boostDamageAutoLevel", 1); 
      levelBoostClickAuto = PlayerPrefs.GetInt("boostClickAutoLevel", 1); 
      levelBoostRage = PlayerPrefs.GetInt("boostRageLevel", 1);
      levelBoostMeteor = PlayerPrefs.GetInt("boostMeteorLevel", 1);
      levelBoostWave = PlayerPrefs.GetInt("boostWaveLevel", 1);
      // With no saved value, the "init" specie's population is turned into text and parsed back as
      // the starting count.
      populationCount = long.Parse(PlayerPrefs.GetString(PLAYER_PREFS_POPULATION_COUNT, XmlManager.Instance.GetSpecieById("init").population.ToString()));
      currentMapWar = PlayerPrefs.GetString(PLAYER_PREFS_CURRENT_MAP_WAR, null);
      enemyPopulation = long.Parse(PlayerPrefs.GetString(PLAYER_PREFS_ENEMY_POPULATION, "0"));
      warriorPopulation = long.Parse(PlayerPrefs.GetString(PREFS_WARRIOR_POPULATION, "0"));
      warriorPopulationTotal = long.Parse(PlayerPrefs.GetString(PREFS_WARRIOR_POPULATION_TOTAL, "0"));
      populationPerSecond = PlayerPrefs.GetFloat(PREFS_ADDITIONAL_PPS, 0);
      canReborn = PlayerPrefs.GetInt(PLAYER_PREFS_CAN_REBORN, 0);
   }
   
   /// <summary>
   /// Writes every value InitProgress reads under the same keys, then Save flushes them to disk.
   /// </summary>
   public void SaveProgress() {
      PlayerPrefs.SetInt("relics", relics);
      
      PlayerPrefs.SetInt(PLAYER_PREFS_LEVEL, level);
      PlayerPrefs.SetInt(PLAYER_PREFS_LEVEL_PATH, levelPath);
      PlayerPrefs.SetFloat(PLAYER_PREFS_SCORE, score);
      PlayerPrefs.SetInt(PLAYER_PREFS_LEVEL_HEALTH, levelHealth);
      PlayerPrefs.SetInt(PLAYER_PREFS_LEVEL_DAMAGE, levelDamage);
      PlayerPrefs.SetFloat(PLAYER_PREFS_SCORE_HEALTH, scoreHealth);
      PlayerPrefs.SetFloat(PLAYER_PREFS_SCORE_DAMAGE, scoreDamage);
      
      PlayerPrefs.SetFloat("boostHealthCooldown", boostHealthCooldown);
      PlayerPrefs.SetFloat("boostHealthAutoCooldown", boostHealthAutoCooldown);
      PlayerPrefs.SetFloat("boostAdCooldown", boostAdCooldown);
      PlayerPrefs.SetFloat("boostDamageCooldown", boostDamageCooldown);
      PlayerPrefs.SetFloat("boostDamageAutoCooldown", boostDamageAutoCooldown);  
      PlayerPrefs.SetFloat("boostClickAutoCooldown", boostClickAutoCooldown);  
      PlayerPrefs.SetFloat("boostRageCooldown", boostRageCooldown);
      PlayerPrefs.SetFloat("boostMeteorCooldown", boostMeteorCooldown);
      PlayerPrefs.SetFloat("boostWaveCooldown", boostWaveCooldown);
      PlayerPrefs.SetFloat("boostCreatureAdDuration", creatureAdDuration);
      PlayerPrefs.SetFloat("boostMapPopulationTimeLeft", boostPopulationTimeLeft);
      PlayerPrefs.SetFloat("boostAdLevelingTimeLeft", boostAdLevelingTimeLeft);

      PlayerPrefs.SetInt("boostHealthLevel", levelBoostHealth);
      PlayerPrefs.SetInt("boostHealthAutoLevel", levelBoostHealthAuto);
      PlayerPrefs.SetInt("boostAdLevel", levelBoostAd);
      PlayerPrefs.SetInt("boostDamageLevel", levelBoostDamage);
      PlayerPrefs.SetInt("boostDamageAutoLevel", levelBoostDamageAuto);  
      PlayerPrefs.SetInt("boostClickAutoLevel", levelBoostClickAuto);
      PlayerPrefs.SetInt("boostRageLevel", levelBoostRage);  
      PlayerPrefs.SetInt("boostMeteorLevel", levelBoostMeteor);  
      PlayerPrefs.SetInt("boostWaveLevel", levelBoostWave);  
      
      PlayerPrefs.SetString(PLAYER_PREFS_POPULATION_COUNT, populationCount.ToString());
      PlayerPrefs.SetString(PLAYER_PREFS_CURRENT_MAP_WAR, currentMapWar);
      PlayerPrefs.SetString(PLAYER_PREFS_ENEMY_POPULATION, enemyPopulation.ToString());
      PlayerPrefs.SetString(PREFS_WARRIOR_POPULATION, warriorPopulation.ToString());
      PlayerPrefs.SetString(PREFS_WARRIOR_POPULATION_TOTAL, warriorPopulationTotal.ToString());
      PlayerPrefs.SetFloat(PREFS_ADDITIONAL_PPS, populationPerSecond);
      PlayerPrefs.SetInt(PLAYER_PREFS_CAN_REBORN, canReborn);
      
      PlayerPrefs.Save();
   }

   /// <summary>
   /// Estimates the war's remaining seconds as enemyPopulation divided by the damage value at
   /// levelDamage, truncated to int, and schedules a notification when that is below
   /// SECONDS_MAX_PASSIVE. Example: 1000 enemies and damage 30 give 33.3, so 33 seconds. Only runs
   /// while a war map is recorded and enemies remain.
   /// </summary>
   private void BossNotify() {
      if (!string.IsNullOrEmpty(currentMapWar) && enemyPopulation > 0) {
         Attribute attributeDamage = XmlManager.Instance.GetAttributeByLevel(DAMAGE, levelDamage);
         float damageValue = attributeDamage.value;
         int warDuration = (int)(enemyPopulation / damageValue);
         if (warDuration < GameShareData.SECONDS_MAX_PASSIVE) {
            BGPlayServices.Instance.ScheduleLocalNotification("The war is over", warDuration);
         }
      }
   }

   private void OnDisable() {
      // Progress is also saved when this object is disabled or destroyed; a second copy that
      // destroys itself in Awake holds no progress and saves nothing.
      if (Instance == this)
         SaveProgress();
   }

   private void OnApplicationQuit() {
      SaveProgress();
      BossNotify();
   }

   /// <summary>
   /// Only pausing saves and schedules; resuming, with pauseStatus false, does nothing here.
   /// </summary>
   private void OnApplicationPause(bool pauseStatus) {
      if (pauseStatus) {
         SaveProgress();
         BossNotify();
      }
   }
}
