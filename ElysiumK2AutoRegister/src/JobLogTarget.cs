/*
 * A file target that writes the log of one register/job pair to Work\registerId\jobId\Result.log.
 * ARLogger adds it to the NLog configuration together with a matching rule, and disposal removes
 * that rule again.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;

namespace Elysium.K2.AutoRegister
{
    public class JobLogTarget : FileTarget, IDisposable
    {
        private LoggingRule _rule;

        public int RegisterId { get; set; }

        public int JobId { get; set; }

        public JobLogTarget(int registerId, int jobId)
        {
            RegisterId = registerId;
            JobId = jobId;
            this.FileName = Path.Combine(Directories.Work, registerId.ToString(), jobId.ToString(), "Result.log");
        }

        /// <summary>
        /// 特定の登録日時情報のみをフィルタリングするフィルタを作成する
        /// </summary>
        /// <returns></returns>
        public NLog.Filters.Filter CreatePrivateFilter() => new JobLogFilter(RegisterId, JobId);

        /// <summary>
        /// 特定の登録日時情報⇒定ターゲットに出力するログ設定ルールを作成する
        /// </summary>
        /// <returns></returns>
        public LoggingRule CreatePrivateRule(LogLevel minLevel)
        {
            _rule = new LoggingRule("*", minLevel, this);
            // The rule matches every logger name; the filter built from RegisterId and JobId
            // decides which events reach this file.
            _rule.Filters.Add(CreatePrivateFilter());
            return _rule;
        }

        /// <summary>
        /// Targetの重複登録を避けるため=>2重出力を避けるためのヘルパ
        /// </summary>
        /// <returns></returns>
        public string CreateUniqueTargetName() => $"Register-{RegisterId}/Job-{JobId}";

        void IDisposable.Dispose()
        {
            if (_rule != null)
            {
                // Uses the same lock as ARLogger's configuration changes, so the removal cannot
                // interleave with their rule walks.
                lock (ARLogger._logConfigMutex)
                {
                    LogManager.Configuration.LoggingRules.Remove(_rule);
                }
            }
            base.Dispose();
        }
    }
}
