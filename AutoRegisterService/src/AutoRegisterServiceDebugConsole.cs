/*
 * Runs AutoRegisterService in-process as a console program, reading one command per line from
 * standard input, lowercasing it and acting on it. s starts the service with the program's own
 * arguments, o stops it, and q stops it and exits after one more Enter. A letter followed by a
 * schedule id is mapped through the commands table to a ManagerEvent type and passed straight to
 * DispatchEvent, so schedule events can be injected without an IPC client. Any unrecognised line
 * reprints the usage.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Elysium.K2.AutoRegister.Remoting;
using Elysium.K2.Util;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Elysium.K2.AutoRegister
{
    class AutoRegisterServiceDebugConsole
    {

        static readonly Logger LOG = Logger.CreateLogger(typeof(AutoRegisterServiceDebugConsole));
        /// <summary>
        /// The keys are exactly the letters the regex in Main accepts, so the lookup there always
        /// finds an entry; adding a command means updating both.
        /// </summary>
        static readonly Dictionary<String, ManagerEvent.ManagerEventType> commands = new Dictionary<string, ManagerEvent.ManagerEventType>()
        {
            {"c",ManagerEvent.ManagerEventType.Created},
            {"u",ManagerEvent.ManagerEventType.Updated},
            {"r",ManagerEvent.ManagerEventType.Deleted},
            {"e",ManagerEvent.ManagerEventType.Enabled},
            {"d",ManagerEvent.ManagerEventType.Disabled},
            {"m",ManagerEvent.ManagerEventType.ManualExecutionRequested}
        };
        static void Main(string[] args)
        {
            // Disposes the logger however Main leaves the loop, including through an exception.
            using (LOG)
            {
                AutoRegisterService service = new AutoRegisterService();
                PrintUsage();
                for (; ; )
                {
                    // The end of the input stops the service and exits, as q does.
                    String cmd = (Console.ReadLine() ?? "q").ToLower();

                    if (cmd == "s")
                    {
                        Console.Write("starting AutoRegisterService... ");
                        service.InternalStart(args);
                        Console.WriteLine("> completed");
                    }
                    else if (cmd == "o")
                    {
                        Console.Write("stopping AutoRegisterService... ");
                        service.InternalStop();
                        Console.WriteLine("> completed");
                    }
                    else if (cmd == "q")
                    {
                        Console.Write("stopping AutoRegisterService... ");
                        service.InternalStop();
                        Console.WriteLine("> completed");
                        Console.WriteLine("press enter to exit");
                        Console.ReadLine();
                        return;
                    }
                    else
                    {
                        // The line must be exactly one letter, one space and decimal digits. For
                        // example, "U 42" is lowercased to "u 42" and gives Updated for schedule
                        // 42, while leading, trailing or doubled spaces fail the match and print
                        // the usage.
                        var matchRs = new Regex("^(?<command>[curedm]) (?<id>\\d+)$").Match(cmd);
                        if (!matchRs.Success)
                        {
                            PrintUsage();
                            continue;
                        }
                        String commandName = matchRs.Groups["command"].Value;
                        // Digits beyond the Int32 range make Parse throw OverflowException, which
                        // nothing here catches.
                        int scheduleId = Int32.Parse(matchRs.Groups["id"].Value);
                        ManagerEvent.ManagerEventType evt = commands[commandName];
                        Console.Write("notifying {0} event for schedule {1} ... ", evt, scheduleId);
                        service.DispatchEvent(new ManagerEvent.ManagerEventArg(evt, scheduleId));
                        Console.WriteLine("> completed");
                    }

                }
            }

        }

        private static void PrintUsage()
        {
            Console.WriteLine("usage:");
            Console.WriteLine("s: start service");
            Console.WriteLine("o: stop service");
            Console.WriteLine("c ${id}: notify create");
            Console.WriteLine("u ${id}: notify update");
            Console.WriteLine("r ${id}: notify remove(delete)");
            Console.WriteLine("e ${id}: notify enable");
            Console.WriteLine("d ${id}: notify disable");
            Console.WriteLine("m ${id}: notify manual watch");
            Console.WriteLine("q: stop then exit");
        }
    }
}
