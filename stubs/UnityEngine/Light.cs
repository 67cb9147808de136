// Stand-in for UnityEngine.Light (Unity engine): a light component; lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }
}
