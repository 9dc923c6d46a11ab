/*
 * Wraps an NLog logger so that each entry carries key/value properties from a per-thread context,
 * and manages the shared NLog configuration. The static MinLevel setter rewrites the enabled
 * levels of every logging rule, and CreateJobLogTarget adds a file target plus a filtered rule for
 * one register/job pair. Both change the configuration under _logConfigMutex and then reconfigure
 * existing loggers. Messages come either as direct strings, logged at the current MinLevel, or as
 * enum keys looked up in the injected ResourceManager, whose text carries its own level.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;

namespace Elysium.K2.AutoRegister
{
    /// <summary>
    /// NLogのLoggerをラッパーした独自Loggerクラス<br/>
    /// インスタンスを使用して登録日時イベントプロパティを設定することで、
    /// 当該インスタンスで破棄されるまで作成されたすべてのログに登録日時情報が付加される<br/>
    /// インテリセンスに任せて、LogManagerは必要に応じてusingすればよい
    /// </summary>
    public class ARLogger
    {
        /// <summary>
        /// Read only by the enum-key Log overloads, which use it without a null check, so it must
        /// be assigned before any of them runs.
        /// </summary>
        private static ResourceManager _resourceManager;

        /// <summary>
        /// リソースマネージャー
        /// </summary>
        public static ResourceManager ResourceManager { set => _resourceManager = value; }

        /// <summary>
        /// Null means the calling thread's CurrentCulture is used at each lookup, not a culture
        /// captured once.
        /// </summary>
        private static CultureInfo _culture;

        /// <summary>
        /// プロパティのリソースマネージャが返すリソースをカスタマイズするカルチャ.
        /// </summary>
        public static CultureInfo Culture
        {
            get { return _culture ?? Thread.CurrentThread.CurrentCulture; }
            set
            {
                _culture = value;
            }
        }

        /// <summary>
        /// ログ出力するイベント情報<br/>
        /// マルチスレッドだと怪しい
        /// </summary>
        [ThreadStatic]
        private static NameValueCollection _eventContext;

        /// <summary>
        /// Holds the reference saved by StoreEventContext, so another thread can adopt the same
        /// collection through LoadEventContext.
        /// </summary>
        private NameValueCollection _instanceEventContext;

        /// <summary>
        /// ログ出力する最低レベル
        /// </summary>
        private static LogLevel _minLevel = LogLevel.Fatal;

        /// <summary>
        /// ログ出力する最低レベル
        /// </summary>
        public static LogLevel MinLevel
        {
            get
            {
                return _minLevel;
            }
            set
            {
                _minLevel = value;
                // Every concrete level is visited, so levels at or above the new minimum are
                // re-enabled and not only lower ones disabled. For example, MinLevel = Warn
                // disables Trace, Debug and Info and enables Warn, Error and Fatal on each rule.
                // With Off, which ranks above Fatal, all six are disabled.
                LogLevel[] allLevel = { LogLevel.Trace, LogLevel.Debug, LogLevel.Info, LogLevel.Warn, LogLevel.Error, LogLevel.Fatal };

                // The same lock guards CreateJobLogTarget and JobLogTarget disposal, so rules are
                // not added or removed while this loop walks the list.
                lock (_logConfigMutex)
                {
                    foreach (var loggingRule in LogManager.Configuration.LoggingRules)
                    {
                        foreach (var level in allLevel)
                        {
                            if (level < _minLevel)
                                loggingRule.DisableLoggingForLevel(level);
                            else
                                loggingRule.EnableLoggingForLevel(level);
                        }
                    }

                    // Loggers already handed out keep their old level tables until this call
                    // applies the changed rules.
                    LogManager.ReconfigExistingLoggers();
                }
            }
        }
        /// <summary>
        /// MinLevelにs設定する. 
        /// ただし、設定ファイルと比べて出力ログの削減はできるが、増額はできない
        /// </summary>
        /// <param name="loglevel"></param>
        public static void SetLogLevel(string loglevel)
        {
            // Goes through the MinLevel setter, so the parsed level is applied to all rules at
            // once.
            MinLevel = ToNLogLevel(loglevel);
        }

        // ログインスタンス
        private readonly NLog.Logger _logger;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type"></param>
        private ARLogger(Type type)
        {
            _logger = LogManager.GetLogger(type.FullName);
        }

        /// <summary>
        /// インスタンスを作成する
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ARLogger CreateLogger(Type type)
        {
            return new ARLogger(type);
        }

        /// <summary>
        /// 与えられたタイプのログの頭につけるイベント情報を設定する
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetEventContext(string key, object value)
        {
            // The collection is ThreadStatic, so it is created lazily once per thread and then
            // shared by every ARLogger used on that thread. A key set through one instance appears
            // in entries from all of them.
            if (_eventContext == null)
            {
                _eventContext = new NameValueCollection();
            }
            // An existing key is overwritten; the value is stored as its ToString() text, so a
            // null value throws NullReferenceException.
            _eventContext[key] = value.ToString();
        }

        /// <summary>
        /// <para>ログ出力情報を生成する.</para>
        /// </summary>
        /// <param name="level">ログレベル</param>
        /// <param name="message">ログメッセージ</param>
        /// <param name="paramters">パラメータ</param>
        /// <param name="e">出力する例外オブジェクト</param>
        /// <returns>ログ出力情報</returns>
        private LogEventInfo CreateLogEventInfo(LogLevel level, String message, object[] paramters, Exception e)
        {
            LogEventInfo ei = new LogEventInfo(level, _logger.Name, null, message, paramters, e);
            AddEventContextProperties(ei);
            return ei;
        }

        /// <summary>
        /// イベント情報を適用する
        /// </summary>
        /// <param name="ei"></param>
        private void AddEventContextProperties(LogEventInfo ei)
        {
            if (_eventContext != null)
                foreach (var allKey in _eventContext.AllKeys)
                {
                    // Keys are copied by name into the event's properties, so a later
                    // SetEventContext does not change an event already built.
                    ei.Properties[allKey] = _eventContext[allKey];
                }
        }

        /// <summary>
        /// モジュール直差し版
        /// 出力する例外を指定する.
        /// </summary>
        /// <param name="directMessage">モジュールでメッセージ直差し</param>
        /// <param name="e">出力する例外オブジェクト</param>
        public void Log(string directMessage, Exception e)
        {
            // The cast selects the three-argument (string, object[], Exception) overload.
            Log(directMessage, (object[])null, e);
        }

        /// <summary>
        /// モジュール直差し版
        /// メッセージにパラメータを指定する.
        /// </summary>
        /// <param name="directMessage">モジュールで作ったメッセージ</param>
        /// <param name="parameters">パラメータ</param>
        public void Log(string directMessage, params object[] parameters)
        {
            Log(directMessage, parameters, null);
        }

        /// <summary>
        /// モジュール直差し版
        /// メッセージにパラメータと出力する例外を指定する.
        /// </summary>
        /// <param name="directMessage">モジュールで作ったメッセージ</param>
        /// <param name="parameters">パラメータ</param>
        /// <param name="e">出力する例外オブジェクト</param>
        public void Log(string directMessage, object[] parameters, Exception e)
        {
            // Direct messages have no level of their own, so they are written at the current
            // minimum. The ?? only applies when MinLevel was set to null, and then falls back to
            // Debug.
            LogLevel level = MinLevel ?? LogLevel.Debug;
            if (level == LogLevel.Off)
                return;

            // The check avoids building the event when the rules have this level disabled.
            if (_logger.IsEnabled(level))
            {
                _logger.Log(CreateLogEventInfo(level, directMessage, parameters, e));
            }
        }

        /// <summary>
        /// 出力する例外を指定する.
        /// </summary>
        /// <param name="messageKey">メッセージリソースのキー</param>
        /// <param name="e">出力する例外オブジェクト</param>
        public void Log(Enum messageKey, Exception e)
        {
            this.Log(messageKey, (object[])null, e);
        }

        /// <summary>
        /// メッセージリソースのパラメータを指定する.
        /// </summary>
        /// <param name="messageKey">メッセージリソースのキー</param>
        /// <param name="parameters">パラメータ</param>
        public void Log(Enum messageKey, params object[] parameters)
        {
            this.Log(messageKey, parameters, null);
        }

        /// <summary>
        /// メッセージリソースのパラメータと出力する例外を指定する.
        /// </summary>
        /// <param name="messageKey">メッセージリソースのキー</param>
        /// <param name="parameters">パラメータ</param>
        /// <param name="e">出力する例外オブジェクト</param>
        public void Log(Enum messageKey, object[] parameters, Exception e)
        {
            string messageID = messageKey.ToString();
            string message = _resourceManager.GetString(messageID, Culture);
            // Resource text must have the form Level:message. For example, Warn:Disk {0} is full
            // yields level Warn and message Disk {0} is full. Only the first colon splits, so the
            // message may itself contain colons. Without a colon IndexOf returns -1 and Substring
            // throws.
            int colon = message.IndexOf(':');
            string levelStr = message.Substring(0, colon);
            string messagestr = message.Substring(colon + 1, message.Length - colon - 1);
            // A level name NLog does not know makes FromString throw.
            LogLevel level = LogLevel.FromString(levelStr);

            // Unlike the direct overloads, no MinLevel or IsEnabled check is made here; filtering
            // is left to NLog's rules.
            _logger.Log(CreateLogEventInfo(level, messagestr, parameters, e));
        }

        /// <summary>
        /// 例外をエラーレベルでログ出力する
        /// </summary>
        /// <param name="e"></param>
        public void ErrorException(Exception e)
        {
            ErrorException("", e);
        }

        /// <summary>
        /// メッセージと例外をエラーレベルでログ出力する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void ErrorException(string message, Exception e)
        {
            // Goes straight to NLog, so no event context properties are attached to this entry.
            _logger.Error(e, message);
        }

        /// <summary>
        /// 現在のイベント情報を参照渡し（強制）で格納する
        /// </summary>
        public void StoreEventContext()
        {
            // Only the reference is kept, not a copy: later SetEventContext calls on the original
            // thread still show up in the stored collection.
            _instanceEventContext = _eventContext;
        }

        /// <summary>
        /// 格納した参照渡しのイベント情報を復元する
        /// </summary>
        public void LoadEventContext()
        {
            // Replaces the calling thread's context with the stored one. If nothing was stored, it
            // becomes null and no properties are attached until SetEventContext runs again.
            _eventContext = _instanceEventContext;
        }

        /// <summary>
        /// 特定登録日時、ジョブIDのみに出力するターゲットを作成する
        /// </summary>
        /// <param name="registerId"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public Target CreateJobLogTarget(int registerId, int jobId)
        {
            JobLogTarget ret = null;
            // Adding the target and rule and reconfiguring happen under one lock, so a MinLevel
            // change cannot run between adding the rule and applying it.
            lock (_logConfigMutex)
            {
                ret = new JobLogTarget(registerId, jobId);
                LogManager.Configuration.AddTarget(ret.CreateUniqueTargetName(), ret);
                // The rule starts at the current _minLevel; later MinLevel changes rewrite it
                // along with the other rules.
                var rule = ret.CreatePrivateRule(_minLevel);
                LogManager.Configuration.LoggingRules.Add(rule);
                LogManager.ReconfigExistingLoggers();
            }
            return ret;
        }

        /// <summary>
        /// 設定ファイルで定義したログレベル名文字列をNLogLevelに変換
        /// </summary>
        /// <param name="configLogLevelStr"></param>
        /// <returns>NLogLevel</returns>
        static private LogLevel ToNLogLevel(string configLogLevelStr)
        {
            // The strings all and off are matched exactly as written. Any other string goes to
            // NLog's level names, and one that NLog cannot parse falls back to Debug.
            if (configLogLevelStr == "all")
                return LogLevel.Trace;
            if (configLogLevelStr == "off")
                return LogLevel.Off;
            try
            {
                return LogLevel.FromString(configLogLevelStr);
            }
            catch (Exception)
            {
                return LogLevel.Debug;
            }
        }

        /// <summary>
        /// 指定した名前のターゲットのログファイルパスを取得する.
        /// </summary>
        /// <param name="targetName">ターゲット名</param>
        /// <returns>ログファイルのフルパス</returns>
        public static string GetLogFilePath(string targetName)
        {
            // Only FileTargets with a matching Name are considered. The FileName layout is
            // rendered with an empty event, so parts that depend on event data render without it.
            var logpaths =
                from t in LogManager.Configuration.AllTargets
                where t.Name == targetName && t is FileTarget
                select (t as FileTarget).FileName.Render(new LogEventInfo());
            // No matching target gives null rather than an exception.
            if (logpaths.Count() == 0)
            {
                return null;
            }
            else
            {
                string path = logpaths.First(); //同名ファイルターゲットは同じディレクトリに置かれているものとする
                // A relative file name is resolved against the process's current directory.
                return Path.GetFullPath(path);
            }
        }

        /// <summary>
        /// ターゲットへの出力の排他制御用オブジェクト
        /// </summary>
        internal static object _logConfigMutex = new object();
    }
}
