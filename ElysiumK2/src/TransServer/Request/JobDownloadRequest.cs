/*
 * Carries the job id, the target directory and three flags that choose job output, logs and
 * component output.
 */
namespace Elysium.K2.TransServer.Request
{
  public class JobDownloadRequest
  {
    public int job_id
    {
      get;
      set;
    }

    public string download_dir
    {
      get;
      set;
    }

    public bool job_output_flg
    {
      get;
      set;
    }

    public bool log_flg
    {
      get;
      set;
    }

    public bool component_output_flg
    {
      get;
      set;
    }
  }
}
