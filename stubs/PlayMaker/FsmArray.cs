// Stand-in for HutongGames.PlayMaker.FsmArray (PlayMaker): an array variable holding its values as objects.
namespace HutongGames.PlayMaker
{
    public class FsmArray : NamedVariable
    {
        object[] m_values = new object[0];

        public object[] Values { get { return m_values; } set { m_values = value ?? new object[0]; } }

        public int Length { get { return m_values.Length; } }

        public object Get(int index)
        {
            return m_values[index];
        }
    }
}
