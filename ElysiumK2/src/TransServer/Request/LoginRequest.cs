/*
 * Carries the login name and password that are sent to log in.
 */
namespace Elysium.K2.TransServer.Request
{
    public class LoginRequest
    {
        public string login_name { get; set; }
        public string password { get; set; }
    }
}
