/*
 * Derives every working directory of the service from the location of the entry assembly. The
 * static constructor fixes the path strings, Prepare creates missing directories and fills the
 * DirectoryInfo properties, and the remaining methods build per-register paths under work and
 * result. The DirectoryInfo properties stay null until Prepare has run, while the string paths are
 * usable at once.
 */
using System.IO;
using System.Reflection;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// Auto Registerで使用するディレクトリを抽象的に表すクラス
    /// </summary>
    public class Directories
    {
        /// <summary>
        /// Schedulerのホームディレクトリ
        /// </summary>
        public static readonly string Home;
        /// <summary>
        /// Schedulerのホームディレクトリ配下のbinディレクトリ
        /// </summary>
        public static readonly string Bin;
        /// <summary>
        /// キューのルートディレクトリ
        /// </summary>
        public static readonly string QueueRoot;

        /// <summary>
        /// 通常キュー
        /// </summary>
        public static readonly string NormalQueue;
        private static DirectoryInfo _normalQueueDir;

        /// <summary>
        /// 高キュー
        /// </summary>
        public static readonly string HighQueue;
        private static DirectoryInfo _highQueueDir;

        /// <summary>
        /// 作業中
        /// </summary>
        public static readonly string Work;
        private static DirectoryInfo _workDir;

        /// <summary>
        /// 処理済み
        /// </summary>
        public static readonly string Result;
        private static DirectoryInfo _resultDir;

        /// <summary>
        /// 不良品
        /// </summary>
        public static readonly string Bad;
        private static DirectoryInfo _badDir;

        /// <summary>
        /// スケジューラ用バッチディレクトリ
        /// </summary>
        public static readonly string Batch;
        private static DirectoryInfo _batchDir;

        /// <summary>
        /// スケジュールディレクトリ
        /// </summary>
        public static readonly string Schedule;
        private static DirectoryInfo _scheduleDir;

        /// <summary>
        /// 設定ディレクトリ
        /// </summary>
        public static readonly string Conf;

        /// <summary>
        /// These properties are all null until Prepare runs.
        /// </summary>
        public static DirectoryInfo NormalQueueDir { get => _normalQueueDir; }
        public static DirectoryInfo HighQueueDir { get => _highQueueDir; }
        public static DirectoryInfo WorkDir { get => _workDir; }
        public static DirectoryInfo ResultDir { get => _resultDir; }
        public static DirectoryInfo BadDir { get => _badDir; }
        public static DirectoryInfo BatchDir { get => _batchDir; }
        public static DirectoryInfo ScheduleDir { get => _scheduleDir; }

        static Directories()
        {
            // Bin is the folder holding the entry executable and Home is its parent. This gives
            // the layout Home\bin, Home\service\queue\normal and high, Home\service\work,
            // Home\service\result\bad, Home\schedule and Home\config.
            Bin = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            Home = Path.GetDirectoryName(Bin);
            QueueRoot = Path.Combine(Home, "service", "queue");
            NormalQueue = Path.Combine(QueueRoot, "normal");
            HighQueue = Path.Combine(QueueRoot, "high");
            Work = Path.Combine(Home, "service", "work");
            Result = Path.Combine(Home, "service", "result");
            Bad = Path.Combine(Result, "bad");
            Schedule = Path.Combine(Home, "schedule");
            Conf = Path.Combine(Home, "config");
            // Batch files are looked up in the same folder as the executable.
            Batch = Bin;
        }

        public static void Prepare()
        {
            // Parents come before children, for example Result before Bad. Conf and Batch are not
            // created here.
            string[] dirs = { QueueRoot, NormalQueue, HighQueue, Work, Result, Bad, Schedule };
            foreach (string dir in dirs)
            {
                // CreateDirectory also creates missing parents and does nothing for an existing
                // directory, so the Exists check only skips that call.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            // These are built after the directories exist; creating a DirectoryInfo does not
            // create anything on disk.
            _workDir = new DirectoryInfo(Work);
            _resultDir = new DirectoryInfo(Result);
            _badDir = new DirectoryInfo(Bad);
            _normalQueueDir = new DirectoryInfo(NormalQueue);
            _highQueueDir = new DirectoryInfo(HighQueue);
            _scheduleDir = new DirectoryInfo(Schedule);
            _batchDir = new DirectoryInfo(Batch);
        }

        /// <summary>
        /// ワークディレクトリディレクトリの登録日時ディレクトリ情報を返す
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        public static DirectoryInfo GetRegisterDirOnWork(int registerId)
        {
            // The register directory is not created here; for example, registerId 42 gives
            // Work\42.
            return new DirectoryInfo(Path.Combine(Work, registerId.ToString()));
        }

        /// <summary>
        /// 結果ディレクトリの登録日時ディレクトリのパスを返す
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        public static string CreateResultPath(int registerId)
        {
            return Path.Combine(Result, registerId.ToString());
        }

        /// <summary>
        /// 不良品ディレクトリの登録日時ディレクトリのパスを返す
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        public static string CreateBadResultPath(int registerId)
        {
            return Path.Combine(Bad, registerId.ToString());
        }

        /// <summary>
        /// 結果ディレクトリ or 不良品ディレクトリに同じ登録日時のディレクトリが存在するかどうか
        /// </summary>
        /// <param name="registerId"></param>
        /// <returns></returns>
        public static bool ResultDirectoryAlreadyExists(int registerId)
        {
            // Bad sits inside Result, so register 42 is checked at Result\42 and Result\bad\42;
            // either one counts.
            return Directory.Exists(CreateResultPath(registerId))
              || Directory.Exists(CreateBadResultPath(registerId));
        }
    }
}
