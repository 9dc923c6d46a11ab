/*
 * Adds no members, so a stop reply carries only the base result code and errors.
 */
namespace Elysium.K2.TransServer.Response
{
  public class JobStopResponse: TransServerResponse
  {
  }
}
