/*
 * Starts a caller-prepared Process, gathers its output and error lines in two buffers as they
 * arrive, and returns them with the exit code once the child ends. Start must come before
 * WaitForExit, and Dispose releases the Process, which this class then owns.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Elysium.K2.Util
{
    /// <summary>
    /// Runs a prepared Process with its output and error read in the background, so a full pipe
    /// never blocks the child. Failures surface as CommandException with a CommandExceptionState.
    /// </summary>
    public class AsyncProcess : IDisposable
    {
        private readonly StringBuilder output = new StringBuilder();
        private readonly StringBuilder error = new StringBuilder();

        public Process Process { get; }

        public AsyncProcess(Process process)
        {
            Process = process;
            // The handlers run on other threads and a null Data marks the end of a stream, so
            // lines are appended under the buffer's lock and the end marker is skipped.
            Process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            Process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (error) error.AppendLine(e.Data); };
        }

        public bool HasExited => Process.HasExited;

        public void Start()
        {
            try
            {
                Process.Start();
                // StartInfo needs UseShellExecute false and both streams redirected; otherwise
                // this throws and is reported as FailedToStart.
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }
            catch (Exception e)
            {
                throw new CommandException("failed to start " + Process.StartInfo.FileName, e) { State = CommandExceptionState.FailedToStart };
            }
        }

        public CommandResult WaitForExit()
        {
            try
            {
                // The overload without a timeout also waits until the redirected streams are fully
                // read, so the buffers are complete when they are copied.
                Process.WaitForExit();
                lock (output) lock (error)
                    return new CommandResult
                    {
                        ExitCode = Process.ExitCode,
                        StandardOutput = output.ToString(),
                        StandardError = error.ToString()
                    };
            }
            catch (Exception e)
            {
                throw new CommandException("failed while waiting for exit", e) { State = CommandExceptionState.AbendedWhileRunning };
            }
        }

        public void Dispose()
        {
            Process.Dispose();
        }
    }
}
