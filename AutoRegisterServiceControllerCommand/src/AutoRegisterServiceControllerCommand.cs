/*
 * Entry point that builds the service command from the arguments, runs it, and on any failure
 * prints the error and sets exit code 1.
 */
namespace Elysium.K2.AutoRegister
{
    using System;

    class AutoRegisterServiceControllerCommand
    {
        static void Main(string[] args)
        {
            try
            {
                var ec = new AutoRegisterElevatedServiceController(args);
                ec.Execute();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to Execute AutoRegisterElevatedServiceController");
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // A nonzero code lets the calling process detect the failure.
                Environment.ExitCode = 1;
            }
        }
    }
}
