/// <summary>
/// Holds compile-time constants shared across the game: integer event codes, resource folder
/// prefixes, scene names, and string keys for stored levels, scores, boosts, timers, map and war
/// state. It has no methods or state, so callers only compare or look up by these values. Each
/// value has to stay unique within its group, and a key string has to stay unchanged once data has
/// been stored under it.
/// </summary>
public class GameShareData
{
    /// <summary>
    /// Measured in seconds: 18 × 60 × 60 = 64800, so any time compared with it has to be in seconds
    /// too.
    /// </summary>
    public const int SECONDS_MAX_PASSIVE    = 64800; /* 18 hours */

    /// <summary>
    /// Event codes run 1003 to 1045 with no gaps; a new event should take an unused number so two
    /// events never share one code.
    /// </summary>
    public const int EVENT_CLICK_AREA = 1003;
    public const int EVENT_CLICK_EVOLUTION = 1004;
    public const int EVENT_CLICK_AD_BOOST  = 1005;
    public const int EVENT_CLICK_REBORN = 1006;
    public const int EVENT_ADS_READY = 1007;
    public const int EVENT_ADS_START = 1008;
    public const int EVENT_INIT_CONTAINER = 1009;
    public const int EVENT_TOAST = 1010;
    public const int EVENT_PIE_CONTROLL_HIDE = 1011;
    public const int EVENT_SETTINGS = 1012;
    public const int EVENT_BLUR = 1013;
    public const int EVENT_LEVELING_BOOST = 1014;
    public const int EVENT_BOOST_UPGRADE = 1015;
    public const int EVENT_MAP_CLICK = 1016;
    public const int EVENT_MAP_ATTACK = 1017;
    public const int EVENT_WAR_FIND = 1018;
    public const int EVENT_WAR_BOOST = 1019;
    public const int EVENT_FREE_DRONE_CLICKED = 1020;
    public const int EVENT_METEOR_STRIKE = 1021;
    public const int EVENT_WAVE = 1022;
    public const int EVENT_DRONE_LAUNCH_AD = 1023;
    public const int EVENT_DRONE_LAUNCH_FREE   = 1024;
    public const int EVENT_DRONE_LAUNCH_RATE_US   = 1025;
    public const int EVENT_KILL_EVERYONE   = 1026;
    public const int EVENT_RATE_US   = 1027;
    public const int EVENT_CLOSE_WINDOWS   = 1028;
    public const int EVENT_SWITCH_SCENE = 1029;
    public const int EVENT_GREEN_SMOKE = 1030;
    public const int EVENT_INVITE_FRIEND = 1031;
    public const int EVENT_TUTORIAL = 1032;
    public const int EVENT_DISABLE_DRONE = 1033;
    public const int EVENT_TUTORIAL_FINISH = 1034;
    public const int EVENT_TUTORIAL_STEP = 1035;
    public const int EVENT_RATE_US_RATED = 1036;
    public const int EVENT_LOAD_SCREEN = 1037;
    public const int EVENT_POST_LOAD = 1038;
    public const int EVENT_CLOSE_PANEL = 1039;
    public const int EVENT_APPLICATION_PAUSED = 1040;
    public const int EVENT_DOOR_BREAKING = 1041;
    public const int EVENT_LEVEL_FINISHED = 1042;
    public const int EVENT_RESET_SCORE = 1043;
    public const int EVENT_MAP_PREVIEW = 1044;
    public const int EVENT_TOP_BAR = 1045;
    
    /// <summary>
    /// Container commands use their own 2001–2003 range, so none of them equals any of the
    /// 1003–1045 event codes above.
    /// </summary>
    public const int EVT_CONTAINER_COMAND_UNLOCK    = 2001;
    public const int EVT_CONTAINER_COMAND_UNLOCKED   = 2002;
    public const int EVT_CONTAINER_COMAND_LOCK  = 2003;


    /* PATHS */
    public const string PREFAB_PATH         = "Prefabs/";
    /// <summary>
    /// Both prefixes end in a slash, so a name is appended directly: SPRITE_PATH + "icon" gives
    /// "Sprites/icon".
    /// </summary>
    public const string SPRITE_PATH         = "Sprites/";

    /* RELICS */
    public const string RELICS              = "relics";

    /* SCENES */
    public const string SCENE_EVOLUTION     = "Evolution";
    /// <summary>
    /// Being const, these strings are copied into calling code at compile time, so changing one
    /// needs every assembly that uses it rebuilt.
    /// </summary>
    public const string SCENE_CREATURE      = "Creature";
    public const string SCENE_LEVELING      = "Leveling";
    public const string SCENE_MAP           = "Map";
    public const string SCENE_WAR           = "War";
    public const string SCENE_BOSS          = "Boss";

    /* PLAYER PREFS */
    public const string PLAYER_PREFS_LEVEL      = "PLAYER_PREFS_LEVEL:0";
    /// <summary>
    /// These three keys carry a ":0" suffix that the keys below lack, so "PLAYER_PREFS_LEVEL:0" and
    /// "PLAYER_PREFS_LEVEL_HEALTH" are unrelated keys; altering the suffix makes values stored
    /// under the old key unreachable.
    /// </summary>
    public const string PLAYER_PREFS_LEVEL_PATH = "PLAYER_PREFS_LEVEL_PATH:0";
    public const string PLAYER_PREFS_SCORE      = "PLAYER_PREFS_SCORE:0";

    public const string PLAYER_PREFS_LEVEL_HEALTH = "PLAYER_PREFS_LEVEL_HEALTH";
    public const string PLAYER_PREFS_LEVEL_DAMAGE = "PLAYER_PREFS_LEVEL_DAMAGE";

    public const string PLAYER_PREFS_SCORE_HEALTH = "PLAYER_PREFS_SCORE_HEALTH";
    public const string PLAYER_PREFS_SCORE_DAMAGE = "PLAYER_PREFS_SCORE_DAMAGE";

    public const string PLAYER_PREFS_PLAYED_TIME = "PLAYER_PREFS_PLAYED_TIME";

    public const string PLAYER_PREFS_RATE_US = "PLAYER_PREFS_RATE_US";

    public const string PLAYER_PREFS_SELECT = "PLAYER_PREFS_SELECT";

    /// <summary>
    /// Lowercase, so an exact comparison with "Health" or "Damage", as LevelUpEffect.ShowEffect
    /// does, matches neither value.
    /// </summary>
    public const string ATTRIBUTE_HEALTH = "health";
    public const string ATTRIBUTE_DAMAGE = "damage";

    /* BOOST TAGS */
    public const string BOOST_HEALTH            = "boostHealth";
    /// <summary>
    /// The _AUTO tags are separate strings, not flags on the base tag.
    /// </summary>
    public const string BOOST_HEALTH_AUTO       = "boostHealthAuto";
    public const string BOOST_DAMAGE            = "boostDamage";
    public const string BOOST_DAMAGE_AUTO       = "boostDamageAuto";
    public const string BOOST_AD_MAP            = "boostAdMap";
    public const string BOOST_AD_LEVELING       = "boostAdLeveling";
    public const string BOOST_CLICK_AUTO        = "boostClickAuto";
    public const string BOOST_RAGE              = "boostRage";
    public const string BOOST_WAVE              = "boostWave";
    public const string BOOST_METEOR            = "boostMeteor";

    /// <summary>
    /// Cooldown keys append "Cooldown" to a boost tag, except "boostAdCooldown", for which no
    /// "boostAd" tag exists.
    /// </summary>
    public const string BOOST_CLICK_AUTO_COOLDOWN        = "boostClickAutoCooldown";
    public const string BOOST_RAGE_COOLDOWN        = "boostRageCooldown";
    public const string BOOST_WAVE_COOLDOWN        = "boostWaveCooldown";
    public const string BOOST_METEOR_COOLDOWN = "boostMeteorCooldown";
    public const string BOOST_HEALTH_COOLDOWN       = "boostHealthCooldown";
    public const string BOOST_HEALTH_AUTO_COOLDOWN  = "boostHealthAutoCooldown";
    public const string BOOST_AD_COOLDOWN           = "boostAdCooldown";
    public const string BOOST_DAMAGE_COOLDOWN       = "boostDamageCooldown";
    public const string BOOST_DAMAGE_AUTO_COOLDOWN  = "boostDamageAutoCooldown";

    public const string BOOST_CREATURE_AD_DURATION  = "boostCreatureAdDuration";

    /// <summary>
    /// Time-left keys exist only for the map population and ad leveling boosts.
    /// </summary>
    public const string BOOST_MAP_POPULATION_TIME_LEFT  = "boostMapPopulationTimeLeft";
    public const string BOOST_AD_LEVELING_TIME_LEFT  = "boostAdLevelingTimeLeft";

    /// <summary>
    /// Level keys follow the same rule of appending "Level" to a tag, with "boostAdLevel" again
    /// having no matching "boostAd" tag.
    /// </summary>
    public const string BOOST_HEALTH_LEVEL = "boostHealthLevel";
    public const string BOOST_HEALTH_AUTO_LEVEL = "boostHealthAutoLevel";
    public const string BOOST_AD_LEVEL = "boostAdLevel";
    public const string BOOST_DAMAGE_LEVEL = "boostDamageLevel";
    public const string BOOST_DAMAGE_AUTO_LEVEL = "boostDamageAutoLevel";
    public const string BOOST_CLICK_AUTO_LEVEL = "boostClickAutoLevel";
    public const string BOOST_RAGE_LEVEL = "boostRageLevel";
    public const string BOOST_METEOR_LEVEL = "boostMeteorLevel";
    public const string BOOST_WAVE_LEVEL = "boostWaveLevel";

    /* PRICE */
    public const string PLAYER_PREFS_POPULATION_COUNT = "PLAYER_PREFS_POPULATION_COUNT";

    /* MAP */
    public const string PLAYER_PREFS_CURRENT_MAP_WAR = "PLAYER_PREFS_CURRENT_MAP_WAR";
    public const string PLAYER_PREFS_ENEMY_POPULATION = "PLAYER_PREFS_ENEMY_POPULATION";

    /* WAR */
    public const string PREFS_WARRIOR_POPULATION = "PREFS_WARRIOR_POPULATION";
    /// <summary>
    /// These war keys start with "PREFS_" rather than "PLAYER_PREFS_"; the prefix is part of the
    /// key string, so it must be written exactly.
    /// </summary>
    public const string PREFS_WARRIOR_POPULATION_TOTAL = "PREFS_WARRIOR_POPULATION_TOTAL";

    public const string PLAYER_PREFS_TIME_WAR = "PLAYER_PREFS_TIME_WAR";
    public const string PLAYER_PREFS_TIME_POPULATION = "PLAYER_PREFS_TIME_POPULATION";
    public const string PLAYER_PREFS_TIME_LEVELING = "PLAYER_PREFS_TIME_LEVELING";
    public const string PLAYER_PREFS_CAN_REBORN = "PLAYER_PREFS_CAN_REBORN";

    public const string PREFS_ADDITIONAL_PPS = "PREFS_ADDITIONAL_PPS";

    public const string MAP_SAVE                  = "mapSave";

    /* Drone types */
    public const string BOOST_TYPE_MANUAL = "manual";
    /// <summary>
    /// BOOST_TYPE_* and DRONE_TYPE_* share no value, so a string from one set never matches the
    /// other.
    /// </summary>
    public const string BOOST_TYPE_AUTO = "auto";

    /* Drone boost types */
    public const string DRONE_TYPE_AD = "ad";
    public const string DRONE_TYPE_FREE = "free";
    /// <summary>
    /// The value contains a space, which is part of the string and must match exactly wherever it
    /// is compared.
    /// </summary>
    public const string DRONE_TYPE_RATE_US = "rate us";
}
