// Stand-in for BestHTTP.HTTPMethods (BestHTTP plug-in): the HTTP verb of a request.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
        Put,
        Delete
    }
}
