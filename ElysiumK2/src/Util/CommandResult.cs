/*
 * Plain holder for a command's exit code, standard output and standard error.
 */
namespace Elysium.K2.Util
{
    public class CommandResult
    {
		public int ExitCode { get; set; }
		public string StandardOutput { get; set; }
		public string StandardError { get; set; }
	}
}
