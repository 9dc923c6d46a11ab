/*
 * Names, by integer id, the job that a stop request targets.
 */
namespace Elysium.K2.TransServer.Request
{
  public class JobStopRequest
  {
    public int job_id
    {
      get;
      set;
    }
  }
}
