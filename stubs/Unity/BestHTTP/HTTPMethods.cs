// Stand-in for BestHTTP's HTTPMethods (the request verbs).
namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Post,
        Put,
        Delete
    }
}
