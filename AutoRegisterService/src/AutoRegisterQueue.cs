/*
 * Keeps queued registers as folders named by register id under a high and a normal queue folder.
 * Enqueue builds a folder under a temporary name and then renames it; DequeueToWork moves the
 * lowest id, high queue first, into work/ for AutoRegisterMultiplexer.
 */
using System;
using System.IO;
using System.Linq;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// 監視で見つけたファイルの待ち行列。登録ごとに queue/normal または queue/high の下に
    /// 登録IDのフォルダを作り、ファイルを input/ に移してスケジュールを schedule.xml に書く。
    /// </summary>
    internal class AutoRegisterQueue
    {
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(AutoRegisterQueue));

        public static readonly string ScheduleFileName = "schedule.xml";
        public static readonly string InputDirName = "input";

        private static readonly AutoRegisterQueue instance = new AutoRegisterQueue();

        public static AutoRegisterQueue Instance
        {
            get { return instance; }
        }

        private AutoRegisterQueue()
        {
        }

        public int Enqueue(FileInfo file, Schedule schedule, bool isHighPriority)
        {
            // The sequencer's id is cast to int, and the folder name and every later step use that
            // int.
            int registerId = (int)RegisterIdSequencer.Instance.NextId();
            string dir = Path.Combine(isHighPriority ? Directories.HighQueue : Directories.NormalQueue, registerId.ToString());
            // 作成途中のフォルダを取り出さないよう、一時名で作ってから改名する
            string tmp = dir + ".tmp";
            Directory.CreateDirectory(Path.Combine(tmp, InputDirName));
            File.WriteAllBytes(Path.Combine(tmp, ScheduleFileName), schedule.ToXml().GetBytes());
            file.MoveTo(Path.Combine(tmp, InputDirName, file.Name));
            Directory.Move(tmp, dir);
            LOG.Log("register {0}: queued {1} of schedule {2}{3}", registerId, file.Name, schedule, isHighPriority ? " (high)" : "");
            return registerId;
        }

        /// <summary>
        /// 優先度の高い待ち行列から順に、最も古い登録を work/ に移してそのIDを返す。なければ null。
        /// </summary>
        public int? DequeueToWork()
        {
            foreach (DirectoryInfo queue in new[] { Directories.HighQueueDir, Directories.NormalQueueDir })
            {
                // Names that are not integers, such as an unfinished 12.tmp, are skipped. Ids sort
                // as numbers, so 9 comes before 10, and an empty queue yields null.
                var next = queue.GetDirectories()
                    .Select(d => { int id; return int.TryParse(d.Name, out id) ? (int?)id : null; })
                    .Where(id => id.HasValue).OrderBy(id => id).FirstOrDefault();
                if (next.HasValue)
                {
                    // Moving the folder into work/ is what takes the register off the queue.
                    Directory.Move(Path.Combine(queue.FullName, next.ToString()), Directories.GetRegisterDirOnWork(next.Value).FullName);
                    return next;
                }
            }
            return null;
        }
    }
}
