using Xunit;

// The engine stand-in keeps its objects, time and saved prefs in static state, as Unity does:
// every test class that runs game code joins this collection, so they run one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}
