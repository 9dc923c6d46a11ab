/*
 * Distinguishes a command that never started from one that ended abnormally while running.
 */
namespace Elysium.K2.Util
{
    public enum CommandExceptionState
    {
        FailedToStart,
        AbendedWhileRunning,
    }
}
