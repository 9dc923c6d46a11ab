/*
 * Holds the job id for a state query; being int?, it may be null.
 */
namespace Elysium.K2.TransServer.Request
{
    public class JobStateRequest
    {
        public int? job_id { get; set; }
    }
}
