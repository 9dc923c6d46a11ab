using System;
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
    [XmlTypeAttribute(Namespace = "Elysium.K2")]
    public class WatchSchedule
    {
        private int scheduleTypeField;
        private int intervalField;
        private bool intervalFieldSpecified;
        private System.DateTime dateField;
        private bool dateFieldSpecified;
        private System.DateTime timeField;
        private bool timeFieldSpecified;
        private int[] dayOfWeekField;

        public int ScheduleType
        {
            get
            {
                return this.scheduleTypeField;
            }
            set
            {
                this.scheduleTypeField = value;
            }
        }

        public int Interval
        {
            get
            {
                return this.intervalField;
            }
            set
            {
                this.intervalField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool IntervalSpecified
        {
            get
            {
                return this.intervalFieldSpecified;
            }
            set
            {
                this.intervalFieldSpecified = value;
            }
        }

        [XmlElement(DataType = "date")]
        public System.DateTime Date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool DateSpecified
        {
            get
            {
                return this.dateFieldSpecified;
            }
            set
            {
                this.dateFieldSpecified = value;
            }
        }

        [XmlElement(DataType = "time")]
        public System.DateTime Time
        {
            get
            {
                return this.timeField;
            }
            set
            {
                this.timeField = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool TimeSpecified
        {
            get
            {
                return this.timeFieldSpecified;
            }
            set
            {
                this.timeFieldSpecified = value;
            }
        }

        [XmlElement("DayOfWeek")]
        public int[] DayOfWeek
        {
            get
            {
                return this.dayOfWeekField;
            }
            set
            {
                this.dayOfWeekField = value;
            }
        }

        /// <summary>
        /// 最後に実行を行った日時から、次の実行を行う日時を算出する
        /// </summary>
        public DateTime WhenToTriggerNext(DateTime? lastExecutedAt = null)
        {
            ScheduleType type = K2.AutoRegister.ScheduleType.Get(ScheduleType);

            if (type == AutoRegister.ScheduleType.Interval)
            {
                return (lastExecutedAt.HasValue ? lastExecutedAt.Value : DateTime.Now).AddMinutes(Interval);
            }
            else if (type == AutoRegister.ScheduleType.Everyday)
            {
                return DateUtil.Nearest(Time);
            }
            else if (type == AutoRegister.ScheduleType.DayOfWeek)
            {
                return DateUtil.NearestDayOfWeek(Time, DayOfWeek);
            }
            else if (type == AutoRegister.ScheduleType.EveryMonth)
            {
                return DateUtil.Nearest(Date, Time);
            }

            throw new InvalidOperationException();
        }
    }
}
