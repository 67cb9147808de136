// Stand-in for BestHTTP.HTTPRequestStates (BestHTTP plug-in): where a request stands; the callback sees
// Finished (with a response) or one of the failed states (with a null response).
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }
}
