/// <summary>
/// Pairs a level with a level path number and has no behavior of its own.
/// </summary>
public class EvolutionData
{
    public int level;
    public int levelPath;    
}
