using Xunit;

// The engine stand-in keeps its objects, time and saved prefs in static state, as Unity does:
// every test class that runs game code joins this collection, so they run one at a time. Before the
// first, the static state is read, so that each start can put it back (Player.Start).
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection : ICollectionFixture<EngineCollection.InitialState>
{
    public class InitialState
    {
        public InitialState()
        {
            Player.Statics.Capture();
        }
    }
}
