/*
 * Passes an NLog event only when its RegisterId and JobId properties, read as integers, equal the
 * pair this filter was built with; any other event, including one lacking either property, is
 * ignored.
 */
using System;
using System.Collections.Generic;

using NLog;
using NLog.Filters;

namespace Elysium.K2.AutoRegister
{
    public class JobLogFilter : Filter
    {
        public int RegisterId { get; set; }

        public int JobId { get; set; }

        public JobLogFilter(int registerId, int jobId)
        {
            this.RegisterId = registerId;
            this.JobId = jobId;
        }

        protected override FilterResult Check(LogEventInfo logEvent)
        {
            IDictionary<Object, Object> props = logEvent.Properties;
            if (props.ContainsKey("RegisterId") && props.ContainsKey("JobId"))
            {
                // Both sides are compared after ToString and parsing, so a property holding the
                // int 5 or the string "5" matches a filter for 5.
                if (RegisterId == ToInt(props["RegisterId"]) && JobId == ToInt(props["JobId"]))
                {
                    return FilterResult.Log;
                }

                return FilterResult.Ignore;
            }

            return FilterResult.Ignore;
        }

        private Int32 ToInt(Object o)
        {
            try
            {
                return int.Parse(o.ToString());
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
