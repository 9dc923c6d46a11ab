/*
 * Loads the service's INI-style configuration once at startup and then serves values through the
 * static Get and GetInt. Initialize returns false if the file is missing or unreadable. Otherwise
 * it applies the log level and the culture right away, whatever the later checks find. It then
 * checks required keys, integer lower bounds and output directories, creating any directory that
 * is missing. Every check runs and logs its own problem before the combined result is returned, so
 * a single start reports all errors. Get and GetInt depend on a successful read in Initialize.
 */
using Elysium.K2.Util;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Specialized;

namespace Elysium.K2.AutoRegister
{
    internal class ServiceConfig
    {
        public static readonly string Location = Path.Combine(Directories.Conf, "AutoRegisterService.conf");
        private static readonly ARLogger LOG = ARLogger.CreateLogger(typeof(ServiceConfig));
        /// <summary>
        /// Stays null until Initialize reads the file, so calling Get before that throws
        /// NullReferenceException.
        /// </summary>
        private static IniFile file;

        public static bool Initialize()
        {
            if (!File.Exists(Location))
            {
                LOG.Log(Message.ServiceConfNotFound, Location);
                return false;
            }
            try
            {
                file = new IniFile(Location);
            }
            catch (Exception e)
            {
                LOG.Log(Message.ServiceConfFailedToRead, new string[] { e.Message, Location }, e);
                return false;
            }
            bool causesError = false;
            string logLevel = file["loglevel"];
            // The pattern is anchored and case-insensitive, so "Debug" passes while "warn" or a
            // missing key falls back to Info. A bad log level is logged but does not fail
            // Initialize.
            if (logLevel == null || !(new Regex("^(all|fatal|error|info|debug|off)$", RegexOptions.IgnoreCase).IsMatch(logLevel)))
            {
                LogLevel defLoglv = LogLevel.Info;
                ARLogger.MinLevel = defLoglv;
                LOG.Log(Message.ServiceConfInvalidLogLevel, defLoglv.ToString(), logLevel, Location);
            }
            else
            {
                ARLogger.SetLogLevel(logLevel);
            }
            string lang = file["Language"];
            string culture = "en-US";
            // Only the exact value "ja" selects ja-JP. Anything else, including "JA" or a missing
            // key, uses en-US.
            if (lang != null && lang == "ja")
            {
                culture = "ja-JP";
            }
            ARLogger.Culture = new CultureInfo(culture);
            // 必須項目チェック
            string[] requiredKeys = new string[] { 
                "AutomaticFileInjectionLimit", 
                "SimultaneousEntryFileLimit",
                "SimultaneousJobStatusLimit",
                "SimultaneousJobDownloadLimit",
                "EntryProcessWaitFileMonitorInterval",
                "EntryFileMonitorInterval",
                "JobStatusMonitorInterval",
                "DownloadMonitorInterval",
                "ManagerAccessInterval",
                "JobStatusFileOutputDirectory",
                "RegisterFileOutputDirectory",
                "FolderCleanUpInterval",
                "SucceededResultFolderLifetime",
                "FailedResultFolderLifetime",
                "RequiredFreeDiskSpace"
            };
            foreach (string requiredKey in requiredKeys)
            {
                if (file[requiredKey] == null)
                {
                    LOG.Log(Message.ServiceConfRequired, requiredKey, Location);
                    causesError = true;
                }
            }
            // 総数や時間隔のプロパティは int に変換可能かつ下限制限内か
            int intPositive = 1;
            // JobMonitorThreadLimit is not required, so it is checked only when present. Example:
            // "0" is below 1, "abc" throws FormatException, and "3000000000" throws
            // OverflowException, and each of these is an error.
            string[] positiveIntKeys = new string[] {
                "AutomaticFileInjectionLimit",
                "SimultaneousEntryFileLimit",
                "SimultaneousJobStatusLimit",
                "SimultaneousJobDownloadLimit",
                "JobMonitorThreadLimit",
            };
            foreach (string intKey in positiveIntKeys)
            {
                string check = file[intKey];
                if (check != null)
                {
                    try
                    {
                        if (int.Parse(check) < intPositive)
                        {
                            LOG.Log(Message.ServiceConfInvalidInteger, intPositive, intKey, check, Location);
                            causesError = true;
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        LOG.Log(Message.ServiceConfInvalidInteger, intPositive, intKey, check, Location);
                        causesError = true;
                    }
                }
            }
            int integerZero = 0;
            // Intervals and lifetimes may be 0, but "-1" or a non-number is an error.
            string[] nonNegativeIntKeys = new string[] {
                "EntryProcessWaitFileMonitorInterval",
                "EntryFileMonitorInterval",
                "JobStatusMonitorInterval",
                "DownloadMonitorInterval",
                "ManagerAccessInterval",
                "FolderCleanUpInterval",
                "SucceededResultFolderLifetime",
                "FailedResultFolderLifetime",
            };
            foreach (string intKey in nonNegativeIntKeys)
            {
                string check = file[intKey];
                if (check != null)
                {
                    try
                    {
                        if (int.Parse(check) < integerZero)
                        {
                            LOG.Log(Message.ServiceConfInvalidInteger, integerZero, intKey, check, Location);
                            causesError = true;
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is OverflowException)
                    {
                        LOG.Log(Message.ServiceConfInvalidInteger, integerZero, intKey, check, Location);
                        causesError = true;
                    }
                }
            }
            string[] dirKeys = new string[] { 
                "JobStatusFileOutputDirectory",
                "RegisterFileOutputDirectory",
            };
            // A missing output directory is created rather than rejected. Only a failed creation
            // is an error, and a relative path is resolved against the current directory.
            foreach (string dirKey in dirKeys)
            {
                string dirName = file[dirKey];
                if (dirName != null && !Directory.Exists(dirName))
                {
                    LOG.Log(Message.ServiceConfMissingDirectory, dirKey, dirName);
                    try
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    catch (Exception e)
                    {
                        LOG.Log(Message.ServiceConfMakeDirectoryFailed, new string[] { dirKey, dirName, Location }, e);
                        causesError = true;
                    }
                }
            }
            if (causesError)
            {
                return false;
            }
            return true;
        }

        public static string Get(string key)
        {
            return file[key];
        }

        /// <summary>
        /// int.Parse throws for a missing or non-numeric value. Keys in the two integer lists parse
        /// without error after Initialize returned true.
        /// </summary>
        public static int GetInt(string key)
        {
            return int.Parse(Get(key));
        }
    }

    internal class ServiceConfigException : Exception
    {
        public List<NameValueCollection> Causes
        {
            get;
            set;
        }
    }

    internal class ServiceConfigErrorCause
    {
        public string Key
        {
            get;
            set;
        }

        public string Cause
        {
            get;
            set;
        }
    }
}
