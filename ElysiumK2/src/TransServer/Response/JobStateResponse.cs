/*
 * Adds an array of jobs to the base result code and errors. Each job gives its id, its creation
 * time as a string, its input file name, an integer status and a licence-busy flag.
 */
namespace Elysium.K2.TransServer.Response
{
  public class JobStateResponse: TransServerResponse
  {
    public JobStateResponse.Job[] jobs
    {
      get;
      set;
    }

    public class Job
    {
      public int id
      {
        get;
        set;
      }

      public string created_at
      {
        get;
        set;
      }

      public string input_filename
      {
        get;
        set;
      }

      public int status
      {
        get;
        set;
      }

      public bool licence_busy
      {
        get;
        set;
      }
    }
  }
}
