/// <summary>
/// Groups public constants for use elsewhere and holds no state or behaviour: two string keys,
/// eleven float boost values and three integer level path ids from 1 to 3. The tap values fall from
/// 0.16 to 0.08, while the X values rise from 0.001 to 0.2.
/// </summary>
public class GameBalance
{
    public const string PREFS_LEVEL = "PLAYER_PREFS_LEVEL";
    public const string PREFS_SCORE = "PLAYER_PREFS_SCORE";

    public const float BOOST_TAP_1 = 0.16f;
    public const float BOOST_TAP_2 = 0.14f;
    public const float BOOST_TAP_3 = 0.12f;
    public const float BOOST_TAP_4 = 0.09f;
    public const float BOOST_TAP_5 = 0.08f;
    public const float BOOST_CONST = 0.015f;
    public const float BOOST_X1 = 0.001f;
    public const float BOOST_X2 = 0.05f;
    public const float BOOST_X3 = 0.1f;
    public const float BOOST_X4 = 0.15f;
    public const float BOOST_X5 = 0.2f;

    public const int LEVEL_PATH_01 = 1;
    public const int LEVEL_PATH_02 = 2;
    public const int LEVEL_PATH_03 = 3;
}
