/// <summary>
/// Random number source for the game, seeded through the MyRandom base constructor.
/// </summary>
public class GameRandom : MyRandom
{
    public GameRandom(string name, int seed) : base(seed)
    {

    }

    public void DeepCopy(GameRandom copy)
    {
        
    }
}
