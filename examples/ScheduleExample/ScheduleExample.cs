/*
 * Builds an enabled watch schedule from seven command-line arguments, checks it with Validate,
 * saves it through ScheduleFileManager and then tells a running service about it over an IPC
 * remoting channel. The exit codes are 2 for a wrong argument count, 1 for validation errors and 0
 * for success. Saving comes before the notification because the event carries the Id that Create
 * returns.
 */
using Elysium.K2.AutoRegister.Remoting;
using System;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// The schedule manager's part, in short: creates an enabled interval schedule in Home/schedule
    /// and tells the running service over IPC, or prints why Validate refuses it.
    ///   ScheduleExample name watchDirectory pattern minutes "JobEntry options" "JobState options" "JobDownload options"
    /// </summary>
    class ScheduleExample
    {
        static int Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.WriteLine("usage: ScheduleExample name watchDirectory pattern minutes \"JobEntry options\" \"JobState options\" \"JobDownload options\"");
                return 2;
            }
            Schedule schedule = Schedule.NewBlankSchedule();
            schedule.Name = args[0];
            schedule.Status = ScheduleStatus.Enabled.Value;
            schedule.WatchSettings.WatchDirectory = args[1];
            schedule.WatchSettings.WatchFilePatterns = new[] { args[2] };
            schedule.WatchSettings.WatchSchedule.Interval = int.Parse(args[3]);
            // Arguments 4, 5 and 6 go to command slots 0, 1 and 2 in usage order, so the blank
            // schedule needs at least three command settings.
            for (int i = 0; i < 3; i++)
            {
                schedule.CommandSettings[i].Options = args[4 + i];
            }

            // An empty list here means every validation result succeeded.
            var errors = schedule.Validate().Where(r => !r.Succeeded).SelectMany(r => r.Errors).ToList();
            if (errors.Count != 0)
            {
                errors.ForEach(e => Console.WriteLine(e.Message));
                return 1;
            }
            schedule = ScheduleFileManager.Instance.Create(schedule);
            Console.WriteLine("created schedule {0}", schedule.Id);

            // Channel security is requested only when the Mono.Runtime type is absent, that is,
            // when not running on Mono.
            ChannelServices.RegisterChannel(new IpcClientChannel(), Type.GetType("Mono.Runtime") == null);
            // GetObject only builds a proxy, so an unreachable service shows up as an exception
            // from Fire.
            var events = (ManagerEvent)Activator.GetObject(typeof(ManagerEvent), "ipc://elysium.k2.autoregister/event");
            events.Fire(ManagerEvent.ManagerEventType.Created, schedule.Id);
            Console.WriteLine("notified the service");
            return 0;
        }
    }
}
