/*
 * Asks for MIME type information by scenario id or job id, both nullable.
 */
namespace Elysium.K2.TransServer.Request
{
  public class MimeTypeInfoRequest
  {
    public int? scenario_id
    {
      get;
      set;
    }

    public int? job_id
    {
      get;
      set;
    }
  }
}
