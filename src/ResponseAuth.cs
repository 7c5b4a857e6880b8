/*
 * Plain holder for an authentication reply's code, message and token.
 */
namespace Launcher
{
    public class ResponseAuth
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Token { get; set; }
    }
}
