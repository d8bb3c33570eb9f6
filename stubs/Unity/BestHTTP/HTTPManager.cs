// Stand-in for BestHTTP's HTTPManager (global settings; the one the scripts set has no effect here).
namespace BestHTTP
{
    public static class HTTPManager
    {
        public static bool UseAlternateSSLDefaultValue { get; set; }
    }
}
