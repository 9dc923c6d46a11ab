using Elysium.K2.Util;
using System;
using System.IO;
using System.Text;

namespace Elysium.K2.Batch
{
    /// <summary>
    /// The batches' settings, read from Job.ini beside the executables. A missing file or a
    /// missing or bad required key ends the batch with JOB_INI_ERROR.
    /// </summary>
    public static class JobIni
    {
        private static IniFile ini;

        private static IniFile Ini
        {
            get
            {
                if (ini == null)
                {
                    try
                    {
                        ini = new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Job.ini"), Encoding.UTF8);
                    }
                    catch (Exception e)
                    {
                        throw new BatchException("cannot read Job.ini", e) { resultCode = Common.ResultCode.JOB_INI_ERROR };
                    }
                }
                return ini;
            }
        }

        /// <summary>
        /// URL of the job server, e.g. http://127.0.0.1:18080/
        /// </summary>
        public static string ServerUrl => GetRequired("URL");

        /// <summary>
        /// Time-out of one server call in milliseconds.
        /// </summary>
        public static int Timeout
        {
            get
            {
                int timeout;
                if (!int.TryParse(GetRequired("TIMEOUT"), out timeout))
                {
                    throw new BatchException("TIMEOUT must be a number") { resultCode = Common.ResultCode.JOB_INI_ERROR };
                }
                return timeout;
            }
        }

        /// <summary>
        /// The value, or null when the key is absent.
        /// </summary>
        public static string Get(string key)
        {
            return Ini[key];
        }

        public static string GetRequired(string key)
        {
            string value = Get(key);
            if (string.IsNullOrEmpty(value))
            {
                throw new BatchException(key + " is not set in Job.ini") { resultCode = Common.ResultCode.JOB_INI_ERROR };
            }
            return value;
        }
    }
}
