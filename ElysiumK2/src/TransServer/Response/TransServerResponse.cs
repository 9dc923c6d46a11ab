/*
 * Base for the response types: a result code string plus error entries, each a message with
 * location strings.
 */
namespace Elysium.K2.TransServer.Response
{
  public class TransServerResponse
  {
    public string result_code { get; set; }
    public TransServerResponse.Error[] errors { get; set; }
    public class Error
    {
      public string message { get; set; }
      public string[] location { get; set; }
    }
  }
}
