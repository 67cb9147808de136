/// <summary>
/// Lazily created single instance that caches the string forms of block animation states,
/// lower-cased block colours and bomb names, so lookups return stored strings instead of calling
/// ToString each time.
/// </summary>
public class GameEnumHelper
{
    static GameEnumHelper instance;

    public static GameEnumHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameEnumHelper();
            }
            return instance;
        }
    }

    string[] m_blockAnimStateStrs = new string[14];
    string[] m_blockColorsStrs = new string[47];
    string[] m_bombStrs = new string[7];


    /// <summary>
    /// Arrays are filled by counting up from each enum's None value to the fixed lengths 14 and 47;
    /// lookups index by the enum's integer value, so a value outside those ranges throws.
    /// </summary>
    private GameEnumHelper()
    {
        for (BlockAnimState state = BlockAnimState.None; (int)state < m_blockAnimStateStrs.Length; state++)
        {
            m_blockAnimStateStrs[(int)state] = state.ToString();
        }

        for (TBlockColor color = TBlockColor.None; (int)color < m_blockColorsStrs.Length; color++)
        {
            m_blockColorsStrs[(int)color] = color.ToString().ToLower();
        }
        for (int i = 0; i < m_bombStrs.Length; ++i)
        {
            // Produces bomb0 through bomb6; GetBombStr accepts indexes 0 to 6.
            m_bombStrs[i] = "bomb" + i;
        }
    }

    public string GetBlockAnimStateStr(BlockAnimState state)
    {
        return m_blockAnimStateStrs[(int)state];
    }

    public string GetBlockColorStr(TBlockColor color)
    {
        return m_blockColorsStrs[(int)color];
    }

    public string GetBombStr(int index)
    {
        return m_bombStrs[index];
    }
}
