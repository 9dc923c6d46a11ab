/*
 * Adds the id and unique alias of a registered job lot to the base result code and errors.
 */
namespace Elysium.K2.TransServer.Response
{
  public class JobLotRegistResponse: TransServerResponse
  {
    public JobLotRegistResponse.JobLot job_lot
    {
      get;
      set;
    }

    public class JobLot
    {
      public int id
      {
        get;
        set;
      }

      public string unique_alias
      {
        get;
        set;
      }
    }
  }
}
