/*
 * Keeps each schedule as an XML file named after its Id in one directory, reached through a single
 * shared instance whose constructor creates that directory if it is absent. Every file access goes
 * through AwaitLockAcquired, which retries opening for about ten seconds and then lends the open
 * stream to a callback. Readers share the file with other readers, while writers take it
 * exclusively. Create and Update first set the serializer's Specified flags from the schedule
 * type. _UpdateFile and StampLastExecution rewrite a file in place, and only after it has parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using Elysium.K2.Util;
using System.Threading;

namespace Elysium.K2.AutoRegister
{
    public class ScheduleFileManager
    {
        /// <summary>
        /// Built when the class is first used, so the constructor and its directory creation run
        /// once.
        /// </summary>
        private static readonly ScheduleFileManager INSTANCE 
            = new ScheduleFileManager();

        public static ScheduleFileManager Instance {
            get { return INSTANCE; }
        }

        /// <summary>
        /// 監視設定ファイルを保存するディレクトリの絶対パス
        /// </summary>
        private String ScheduleDirectoryPath { get { return Directories.Schedule; } }

        /// <summary>
        /// 監視設定ファイルを保存するディレクトリ
        /// </summary>
        private readonly DirectoryInfo scheduleDir;

        /// <summary>
        ///  監視設定ファイルを保存するディレクトリ
        /// </summary>
        public DirectoryInfo ScheduleDirectory
        {
            get { return scheduleDir; }
        }

        private ScheduleFileManager()
        {
            if (!Directory.Exists(ScheduleDirectoryPath))
            {
                scheduleDir = Directory.CreateDirectory(ScheduleDirectoryPath);
            }
            else
            {
                scheduleDir = new DirectoryInfo(ScheduleDirectoryPath);
            }
        }

        /// <summary>
        /// IncludingInvalid keeps files that fail to parse as blank placeholders with
        /// IsParseSucceeded false, OnlyParsable drops them, and any other condition throws.
        /// </summary>
        public Schedule[] Index(ScheduleListingCondition condition)
        {
            var list = new List<Schedule>();
            foreach (var file in this.ListScheduleFiles())
            {
                var schedule = LoadSchedule(file);
                if (condition == ScheduleListingCondition.IncludingInvalid)
                {
                    list.Add(schedule);
                }
                else if (condition == ScheduleListingCondition.OnlyParsable)
                {
                    if (schedule.IsParseSucceeded)
                    {
                        list.Add(schedule);
                    }
                }
                else
                {
                    throw new InvalidOperationException("");
                }
            }
            // Sorts by Id ascending, so 7.xml and 2.xml give 2 then 7; a placeholder has Id 0,
            // because NewBlankSchedule leaves Id unset.
            list.Sort((s1, s2) => {
                if (s1.Id == s2.Id) return 0;
                return s1.Id > s2.Id ? 1 : -1;
            });
            return list.ToArray();
        }

        public Schedule Find(Int32 id)
        {
            // The pattern is an exact name such as 12.xml, so null comes back when that file is
            // missing.
            var files = ScheduleDirectory.GetFiles(this.ToFilename(id));
            if (files.Length != 1)
            {
                return null;
            }
            return LoadSchedule(files[0]);
        }

        private FileInfo[] ListScheduleFiles()
        {
            return this.ScheduleDirectory.GetFiles("*.xml");
        }

        private Schedule LoadSchedule(FileInfo file)
        {
            Schedule schedule = null;
            // FileShare.Read lets several loads read at once, while writers, which open with
            // FileShare.None, wait in AwaitLockAcquired.
            AwaitLockAcquired(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, fs =>
            {
                XmlFile xml = new XmlFile(fs);
                try
                {
                    schedule = xml.Deserialize<Schedule>();
                    schedule.IsParseSucceeded = true;
                }
                catch (Exception ex)
                {
                    // A deserialization error yields a blank schedule instead of an exception; it
                    // carries the message and path so that ValidateParseResult can report them.
                    schedule = Schedule.NewBlankSchedule();
                    schedule.IsParseSucceeded = false;
                    schedule.ParseFailedErrorMessage = ex.Message;
                    schedule.ParseFailedFilePath = file.FullName;
                }
            });

            return schedule;
        }

        /// <summary>
        /// スケジュールを新規作成する
        /// </summary>
        /// <returns>未保存のスケジュールが渡された場合はIdをセットしたスケジュールを返却する。</returns>
        public Schedule Create(Schedule tmpl)
        {
            // Sets the Specified flags before serialization, so the written XML holds only the
            // elements that the schedule type uses.
            AdjustSpecifiedField(tmpl);

            while (true)
            {
                // The Id is recomputed on each pass as the highest numeric file name plus one, so
                // a file created meanwhile by another writer moves the next attempt to a higher
                // Id.
                tmpl.Id = this.GetNextId();
                String path = this.ToFullPath(tmpl.Id);
                if (File.Exists(path))
                {
                    Thread.Sleep(50);
                    continue;
                }

                try
                {
                    var file = XmlFile.Serialize(tmpl);
                    var bytes = file.GetBytes();
                    // FileMode.CreateNew fails on a file that appeared after the Exists check, so
                    // another process's schedule is never overwritten.
                    this.AwaitLockAcquired(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, fs =>
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    });

                    return tmpl;
                }
                catch (Exception ex) when (ex is IOException || ex is TimeoutException)
                {
                    // If the file appeared after the Exists check, AwaitLockAcquired retries the
                    // CreateNew for about ten seconds before its TimeoutException lands here; the
                    // loop then sleeps and picks a fresh Id. Other exceptions, such as a
                    // serialization error, leave Create.
                    Thread.Sleep(50);
                    continue;
                }
            }
        }

        /// <summary>
        /// ロックが獲得できるまで処理を待ち
        /// 
        /// ※10秒経ってもロック獲得できない場合は例外をスローする
        /// </summary>
        private void AwaitLockAcquired(string path, FileMode mode, FileAccess access, FileShare share, Action<FileStream> action)
        {
            // ファイルのロック獲得が出来なかったらリトライする
            // リトライの時間間隔は500ms * 20回（最大10秒）
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            // Timing starts at the first open attempt, so the ten-second limit covers all retries
            // together rather than each one.
            sw.Start();
            FileStream fs;
            for (; ; )
            {
                try
                {
                    fs = new FileStream(path, mode, access, share);
                }
                catch (IOException ex) when (!(ex is FileNotFoundException))
                {
                    // Gives up once more than 10 seconds have passed since the first attempt; with
                    // 500 ms sleeps that is about 20 tries. A missing file is thrown at once.
                    if (10000 < sw.ElapsedMilliseconds)
                    {
                        sw.Stop();
                        throw new TimeoutException(string.Format("Cannot acquire lock of file {0}", path), ex);
                    }
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
            sw.Stop();
            // The stream is disposed when action returns or throws, which releases the lock;
            // exceptions from action pass on to the caller.
            using (fs)
            {
                action(fs);
            }
        }

        /// <summary>
        /// Interval is written only for Interval, Time for the daily, weekly and monthly types, and
        /// Date only for EveryMonth. DayOfWeek is emptied for every type except DayOfWeek. A type
        /// that matches no branch is left unchanged.
        /// </summary>
        private void AdjustSpecifiedField(Schedule schedule)
        {
            WatchSchedule s = schedule.WatchSettings.WatchSchedule;
            var type = ScheduleType.Get(s.ScheduleType);
            if (type == ScheduleType.Interval)
            {
                s.IntervalSpecified = true;
                s.DateSpecified = false;
                s.TimeSpecified = false;
                s.DayOfWeek = new int[]{};
            }
            else if (type == ScheduleType.Everyday)
            {
                s.IntervalSpecified = false;
                s.DateSpecified = false;
                s.TimeSpecified = true;
                s.DayOfWeek = new int[] { };
            }
            else if (type == ScheduleType.DayOfWeek)
            {
                s.IntervalSpecified = false;
                s.DateSpecified = false;
                s.TimeSpecified = true;
            }
            else if (type == ScheduleType.EveryMonth)
            {
                s.IntervalSpecified = false;
                s.DateSpecified = true;
                s.TimeSpecified = true;
                s.DayOfWeek = new int[] { };
            }
        }

        /// <summary>
        /// スケジュール設定を更新する
        /// </summary>
        /// <param name="schedule">IDが記入された未保存のスケジュール</param>
        public Schedule Update(Schedule schedule)
        {
            AdjustSpecifiedField(schedule);
            // The schedule goes straight to _UpdateFile, which needs an existing file for its Id;
            // a missing file surfaces as a FileNotFoundException from AwaitLockAcquired.
            return _UpdateFile(schedule);
        }

        private Schedule _UpdateFile(Schedule schedule)
        {
            string path = this.ToFullPath(schedule.Id);
            // Read-write access with FileShare.None keeps the read of the old version and the
            // rewrite under one lock, with no other reader or writer in between.
            AwaitLockAcquired(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, fs =>
            {
                Schedule old = null;
                try
                {
                    // 読み込み
                    old = new XmlFile(fs).Deserialize<Schedule>();
                    old.IsParseSucceeded = true;
                }
                catch (Exception ex)
                {
                    schedule.IsParseSucceeded = false;
                    schedule.ParseFailedErrorMessage = ex.Message;
                    schedule.ParseFailedFilePath = path;
                    // On a parse failure the file is kept as it is and nothing is written back.
                    return;
                }
                finally
                {
                    // XMLシリアライザに渡したので冒頭に戻す
                    fs.Position = 0;
                    // Truncation keeps a shorter new document from leaving old bytes after it, and
                    // it is skipped when parsing failed.
                    if (old != null) fs.SetLength(0);
                }

                // AutoRepeatが更新してる可能性があるので最終実行日時がnewerだったら上書きしない
                if (old.LastExecutedAtSpecified)
                {
                    if (!schedule.LastExecutedAtSpecified) // 最終実行日時は登録・更新時には記載しない
                    {
                        schedule.LastExecutedAt = old.LastExecutedAt;
                        schedule.LastExecutedAtSpecified = true;
                    }
                    else if (schedule.LastExecutedAt < old.LastExecutedAt) // AutoRepeatが実行して、日時が更新されている
                    {
                        // For example, a stored run at 10:00 and a submitted 09:00 write 10:00,
                        // while a submitted 11:00 is kept; when the file holds no time, the
                        // submitted value is written as given.
                        schedule.LastExecutedAt = old.LastExecutedAt;
                    }
                }

                // 書き込み
                byte[] buf = XmlFile.Serialize(schedule).GetBytes();
                fs.Write(buf, 0, buf.Length);
            });

            // The returned object is the one passed in, with its last-run time possibly taken from
            // the file, or with its parse-failure fields set.
            return schedule;
        }

        /// <summary>
        /// Rewrites only the last-run time and its flag, keeping every other field as the file
        /// holds it, under one exclusive lock.
        /// </summary>
        public Schedule StampLastExecution(Int32 scheduleId, DateTime lastExecutedAt)
        {
            Schedule schedule = null;
            string path = this.ToFullPath(scheduleId);
            AwaitLockAcquired(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, fs =>
            {
                try
                {
                    XmlFile xml = new XmlFile(fs);
                    schedule = xml.Deserialize<Schedule>();
                    schedule.IsParseSucceeded = true;
                }
                catch (Exception ex)
                {
                    // A blank schedule stands in for the unreadable file, which is kept as it is
                    // and not written back.
                    schedule = Schedule.NewBlankSchedule();
                    schedule.IsParseSucceeded = false;
                    schedule.ParseFailedErrorMessage = ex.Message;
                    schedule.ParseFailedFilePath = path;
                    return;
                }
                finally
                {
                    // 時刻を更新して書き込む
                    schedule.LastExecutedAt = lastExecutedAt;
                    schedule.LastExecutedAtSpecified = true;

                    // XMLシリアライザに渡したので冒頭に戻す
                    fs.Position = 0;
                    if (schedule.IsParseSucceeded) fs.SetLength(0);
                }

                byte[] buf = XmlFile.Serialize(schedule).GetBytes();
                fs.Write(buf, 0, buf.Length);
            });

            return schedule;
        }

        public void Delete(Int32 id)
        {
            // File.Delete does not throw when the file is already absent.
            File.Delete(ToFullPath(id));
        }

        /// <summary>
        /// 監視設定を稼働する
        /// </summary>
        /// <param name="scheduleId">監視設定のId</param>
        public Schedule Enable(Int32 scheduleId)
        {
            // Find returns null when the file is missing, and so does this.
            Schedule target = this.Find(scheduleId);
            if (target == null) return null;
            // Only Status changes and the other fields come from the file as loaded; the write
            // goes through _UpdateFile without AdjustSpecifiedField.
            target.Status = ScheduleStatus.Enabled.Value;

            return this._UpdateFile(target);
        }

        public Schedule Disable(Int32 scheduleId)
        {
            Schedule target = this.Find(scheduleId);
            if (target == null) return null;
            target.Status = ScheduleStatus.Disabled.Value;

            return this._UpdateFile(target);
        }

        /// <summary>
        /// 現在の監視設定ファイルから次に登録すべきスケジュール設定Idを取得する
        /// </summary>
        private Int32 GetNextId()
        {
            var files = this.ListScheduleFiles();
            if (files.Length == 0)
            {
                return 1;
            }

            return files
               .Select(f =>
               {
                   try
                   {
                       // Names that are not integers count as 0, so 1.xml, 3.xml and notes.xml
                       // give 0, 1 and 3, and the next Id is 4; an empty directory gives 1.
                       return int.Parse(Path.GetFileNameWithoutExtension(f.Name));
                   }
                   catch (FormatException)
                   {
                       return 0;
                   }
               })
               .OrderBy(i => i)
               .Last() + 1;
        }

        private String ToFilename(Int32 id)
        {
            // The name is the Id alone, so 12 gives 12.xml, which GetNextId parses back.
            return id.ToString() + ".xml";
        }

        private String ToFullPath(Int32 id)
        {
            return Path.Combine(this.ScheduleDirectoryPath, this.ToFilename(id));
        }
    }
}
