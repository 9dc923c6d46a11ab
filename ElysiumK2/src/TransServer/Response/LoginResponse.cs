/*
 * Adds the authenticity token returned by a login to the base response.
 */
namespace Elysium.K2.TransServer.Response
{
  public class LoginResponse : TransServerResponse
  {
    public string authenticity_token { get; set; }
  }
}
