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
    public class WatchSettings
    {
        private string watchDirectoryField;
        private int watchTypeField;
        private string[] watchFilePatternsField;
        private int watchPriorityField;
        private WatchSchedule watchScheduleField;
        private int outputFileField;

        public string WatchDirectory
        {
            get
            {
                return this.watchDirectoryField;
            }
            set
            {
                this.watchDirectoryField = value;
            }
        }

        public int WatchType
        {
            get
            {
                return this.watchTypeField;
            }
            set
            {
                this.watchTypeField = value;
            }
        }

        [XmlElement("WatchFilePatterns")]
        public string[] WatchFilePatterns
        {
            get
            {
                return this.watchFilePatternsField;
            }
            set
            {
                this.watchFilePatternsField = value;
            }
        }

        public int WatchPriority
        {
            get
            {
                return this.watchPriorityField;
            }
            set
            {
                this.watchPriorityField = value;
            }
        }

        public WatchSchedule WatchSchedule
        {
            get
            {
                return this.watchScheduleField;
            }
            set
            {
                this.watchScheduleField = value;
            }
        }

        public int OutputFile
        {
            get
            {
                return this.outputFileField;
            }
            set
            {
                this.outputFileField = value;
            }
        }

    }
}
