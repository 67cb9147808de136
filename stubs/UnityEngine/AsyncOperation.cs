// Stand-in for UnityEngine.AsyncOperation and UnityEngine.ResourceRequest (Unity engine): loads finish at once here,
// so both are done when returned.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation() { }

        public bool isDone { get { return true; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) { this.asset = asset; }

        public Object asset { get; private set; }
    }
}
