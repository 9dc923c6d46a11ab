using System;
using System.Collections.Generic;
using System.Linq;

using Elysium.K2.Util;
using System.Text.RegularExpressions;
using System.IO;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Elysium.K2.AutoRegister
{
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    [XmlRootAttribute(Namespace="Elysium.K2", IsNullable=false)]
    public class Schedule {
        
        private int idField;
        
        private string nameField;
        
        private int statusField;
        
        private System.DateTime lastExecutedAtField;
        
        private bool lastExecutedAtFieldSpecified;
        
        private WatchSettings watchSettingsField;
        
        private CommandSettingsCommand[] commandSettingsField;
        
        private string descriptionField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public System.DateTime LastExecutedAt {
            get {
                return this.lastExecutedAtField;
            }
            set {
                this.lastExecutedAtField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool LastExecutedAtSpecified {
            get {
                return this.lastExecutedAtFieldSpecified;
            }
            set {
                this.lastExecutedAtFieldSpecified = value;
            }
        }
        
        public WatchSettings WatchSettings {
            get {
                return this.watchSettingsField;
            }
            set {
                this.watchSettingsField = value;
            }
        }

        [XmlArrayItemAttribute("Command", IsNullable=false)]
        public CommandSettingsCommand[] CommandSettings {
            get {
                return this.commandSettingsField;
            }
            set {
                this.commandSettingsField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        /// <summary>
        /// このスケジュールが共存するスケジュールたちと矛盾しないかどうかを検証する
        /// </summary>
        /// <param name="all">すべてのスケジュール</param>
        /// <returns>矛盾しない方な場合true</returns>
        public bool IsValid(Schedule[] all)
        {
            return Validate(all).Count == 0;
        }

        /// <summary>
        /// このスケジュールが共存するスケジュールたちと矛盾しないかどうかを検証する
        /// </summary>
        /// <param name="all">すべてのスケジュール</param>
        /// <returns>矛盾があればそのメッセージのリスト</returns>
        public List<string> Validate(Schedule[] all)
        {
            List<string> list = new List<string>();

            // このスケジュールのXMLがスキーマに準拠しているかを検証する
            XmlFile xml = XmlFile.Serialize(this);
            try
            {
                xml.ValidateByNamespace(true, "Elysium.K2");
            }
            catch (System.Xml.XmlException ex)
            {
                list.AddRange(ex.Message.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }

            // 監視ディレクトリの検証
            if (!Directory.Exists(WatchSettings.WatchDirectory))
            {
                list.Add("監視ディレクトリが存在しない");
            }

            // このスケジュールが他のスケジュールと矛盾しないかを検証する
            if (list.Count == 0)
            {
                foreach (var s in all.Where(o => o.Id != this.Id))
                {
                    // スケジュール名をチェック
                    if (Name == s.Name)
                    {
                        list.Add("スケジュー名重複");
                    }

                    // 監視ファイルが重複していないか。
                    if (Directory.Exists(s.WatchSettings.WatchDirectory))
                    {
                        DirectoryInfo diA = new DirectoryInfo(WatchSettings.WatchDirectory);
                        DirectoryInfo diB = new DirectoryInfo(s.WatchSettings.WatchDirectory);
                        // 監視ディレクトリが同じだった場合
                        if (diA.FullName == diB.FullName)
                        {
                            // 両方向の重複を ValidatesSingularityOfMonitoringSchedule と同じ規則で調べ、一度だけ記録する
                            if (!ValidatesSingularityOfMonitoringSchedule(new[] { s }).Succeeded)
                            {
                                list.Add("監視ファイル重複");
                            }
                        }
                    }
                }
            }

            return list;
        }

        public Boolean IsParseSucceeded { get; set; }
        public String ParseFailedErrorMessage { get; set; }
        public String ParseFailedFilePath { get; set; }

        public Regex[] WatchFilePatternsAsRegex()
        {
            return WatchSettings.WatchFilePatterns
                .Select(pattern => ConvertToRegex(pattern))
                .ToArray();
        }

        public bool IsEnabled()
        {
            return ScheduleStatus.IsEnabled(Status);
        }

        public bool IsWatchingModelFile()
        {
            return object.ReferenceEquals(WatchType.Get(WatchSettings.WatchType), WatchType.CAD);
        }

        public bool NeedToDownload()
        {
            return WatchSettings.OutputFile == 1;
        }

        public XmlFile ToXml()
        {
            return XmlFile.Serialize(this);
        }

        public String GetCommandOption(String commandName)
        {
            var commands = CommandSettings.Where(c => c.Name == commandName);
            return commands.First().Options;
        }

        public CommandArgManager CreateCommandArgManager(String commandName, CommandArgDefinition[] definitions)
        {
            var manager = new CommandArgManager(CommandArgTokenizer.Tokenize(GetCommandOption(commandName)), definitions);
            manager.Prepare();
            return manager;
        }

        public String GetWatchDirectory()
        {
            return WatchSettings.WatchDirectory;
        }

        /// <summary>
        /// ワイルドカード(*)を含むファイル名パターンを正規表現に変換する
        /// </summary>
        private Regex ConvertToRegex(String pattern)
        {
            int starIndex = pattern.IndexOf('*');
            if (starIndex < 0)
            {
                return new Regex(string.Format("^{0}$", Regex.Escape(pattern)), RegexOptions.IgnoreCase);
            }

            String prefix = pattern.Substring(0, starIndex);
            String suffix = pattern.Substring(starIndex + 1, pattern.Length - (starIndex + 1));
            return new Regex(string.Format("^{0}.*{1}$", Regex.Escape(prefix), Regex.Escape(suffix).Replace(@"\*", ".*")), RegexOptions.IgnoreCase);
        }

        public override String ToString()
        {
            return Id.ToString() + ":" + Name;
        }

        /// <summary>
        /// 初期化（新規登録画面)用に、まっさらなスケジュールを作る
        /// </summary>
        public static Schedule NewBlankSchedule()
        {
            Schedule schedule = new Schedule();
            schedule.Description = ""; // 説明 / optional element
            schedule.LastExecutedAtSpecified = false; // 最終実行日時 / optional element
            schedule.Status = ScheduleStatus.Disabled.Value; // スケジュール状態 / required element
            schedule.WatchSettings = new WatchSettings() // 監視設定 / required element
            {
                WatchFilePatterns = new String[] { "*" }, // 監視ファイル名 / required element
                OutputFile = 1, // 他サーバから取得 / default 0(使用しない) / required element
                WatchDirectory = "", // 監視対象ディレクトリ / required element
                WatchPriority = 99, // 監視優先度 / required element
                WatchSchedule = new WatchSchedule() // 監視スケジュール / required element
                {
                    Date = DateTime.Today, // 年月日 / default 初回登録日付 / optional element
                    DateSpecified = true,
                    DayOfWeek = new int[] { }, // 曜日 / optional element
                    Interval = 1, // インターバル / optional element
                    IntervalSpecified = true,
                    ScheduleType = ScheduleType.Interval.Value, // タイプ / unique / required element
                    Time = DateTime.Now, // 時刻 / default 初回登録日時 / optional element
                    TimeSpecified = true
                },
                WatchType = WatchType.CAD.Value
            };
            schedule.CommandSettings = new CommandSettingsCommand[] { // 実行するコマンド / required element
                new CommandSettingsCommand() { Name = "JobEntry"},
                new CommandSettingsCommand() { Name = "JobState"},
                new CommandSettingsCommand() { Name = "JobDownload"}
            };
            schedule.IsParseSucceeded = true;

            return schedule;
        }

        /// <summary>
        /// 入力検証する
        /// </summary>
        public List<ValidationResult> Validate()
        {
            // このスケジュール単体で検証
            var results = ValidateIndependent();
            if (results.Any(r => !r.Succeeded))
            {
                return results;
            }

            // このスケジュールと他のスケジュールとの関係性を検証
            return ValidateWithOthers(ScheduleFileManager.Instance.Index(ScheduleListingCondition.OnlyParsable));
        }

        /// <summary>
        /// スケジュール単体で入力検証する。
        /// 
        /// スケジュール間の矛盾などを検証することは出来ない。
        /// </summary>
        public List<ValidationResult> ValidateIndependent()
        {
            var results = new List<ValidationResult>();

            Func<ValidationResult>[] funcs = new Func<ValidationResult>[] {
                this.ValidateParseResult,
                this.ValidatePresenceOfName,
                this.ValidatePresenceOfWatchDirectory,
                this.ValidatePresenceOfWatchFilenamePatterns,
                this.ValidatePresenceOfDayOfWeek
            };
            foreach (Func<ValidationResult> fn in funcs)
            {
                results.Add(fn());
            }

            return results;
        }

        public ValidationResult ValidateParseResult()
        {
            if (IsParseSucceeded)
            {
                return ValidationResult.Success;
            }
            return new ValidationResult(CommonResource.ScheduleFileParseFailed, ParseFailedErrorMessage);
        }

        public ValidationResult ValidatePresenceOfName()
        {
            if (string.IsNullOrWhiteSpace(nameField))
            {
                return new ValidationResult(CommonResource.ScheduleNameRequired, "inputName");
            }
            return ValidationResult.Success;
        }

        public ValidationResult ValidatePresenceOfWatchDirectory()
        {
            string watchDirectory = this.WatchSettings.WatchDirectory;
            if (string.IsNullOrWhiteSpace(watchDirectory))
            {
                return new ValidationResult(CommonResource.WatchDirectoryRequired, "inputWatchDirectory");
            }
            else if (!Directory.Exists(watchDirectory))
            {
                return new ValidationResult(string.Format(CommonResource.WatchDirectoryNotFound, watchDirectory), "inputWatchDirectory");
            }
            return ValidationResult.Success;
        }

        public ValidationResult ValidatePresenceOfWatchFilenamePatterns()
        {
            String[] patterns = this.WatchSettings.WatchFilePatterns;
            if (CollectionUtil.IsBlank(patterns) || patterns.All(p => string.IsNullOrWhiteSpace(p)))
            {
                return new ValidationResult(CommonResource.FilenamePatternRequired, "inputFilenamePatterns");
            }
            return ValidationResult.Success;
        }

        public ValidationResult ValidatePresenceOfDayOfWeek()
        {
            WatchSchedule schedule = this.WatchSettings.WatchSchedule;
            if (schedule.ScheduleType != ScheduleType.DayOfWeek.Value)
            {
                // 曜日指定の場合のみ行う検証なので
                // 成功で終了
                return ValidationResult.Success;
            }

            if (CollectionUtil.IsBlank(schedule.DayOfWeek))
            {
                return new ValidationResult(CommonResource.DayOfWeekRequired, "inputTimeOfDoW");
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// このスケジュールが共存するスケジュールたちと矛盾しないかどうかを検証する
        /// </summary>
        /// <param name="all">すべてのスケジュール</param>
        /// <returns>各検証の結果</returns>
        public List<ValidationResult> ValidateWithOthers(Schedule[] all)
        {
            var results = new List<ValidationResult>();
            foreach (Func<Schedule[], ValidationResult> fn in new Func<Schedule[], ValidationResult>[] {
                this.ValidatesUniquenessOfName,
                this.ValidatesSingularityOfMonitoringSchedule })
            {
                results.Add(fn(all));
            }
            return results;
        }

        public ValidationResult ValidatesUniquenessOfName(Schedule[] all)
        {
            var overlaps = all.Where(s => s.Id != Id && s.Name == Name);
            if (overlaps.Count() == 0)
            {
                return ValidationResult.Success;
            }
            return new ValidationResult(string.Format(CommonResource.ScheduleNameDuplicated, Name, overlaps.First().Id), "inputName");
        }

        public ValidationResult ValidatesSingularityOfMonitoringSchedule(Schedule[] all)
        {
            var others = all.Where(s => s.Id != Id);
            foreach (var other in others)
            {
                // 監視ディレクトリが重複していないか。
                DirectoryInfo thisDi = new DirectoryInfo(WatchSettings.WatchDirectory);
                DirectoryInfo otherDi = new DirectoryInfo(other.WatchSettings.WatchDirectory);
                // 監視ディレクトリが同じだった場合
                if (thisDi.FullName == otherDi.FullName)
                {
                    foreach (var pattern in this.WatchSettings.WatchFilePatterns)
                    {
                        var thisRegex = ConvertToRegex(pattern);
                        foreach (var otherPattern in other.WatchSettings.WatchFilePatterns)
                        {
                            if (thisRegex.IsMatch(otherPattern.Replace("*", "")) ||
                                ConvertToRegex(otherPattern).IsMatch(pattern.Replace("*", "")))
                            {
                                return new ValidationResult(
                                        string.Format(CommonResource.MonitoringSameFile, pattern, other.Id),
                                        "inputFilenamePatterns");
                            }
                        }
                    }
                }
            }

            return ValidationResult.Success;
        }
    }
}
