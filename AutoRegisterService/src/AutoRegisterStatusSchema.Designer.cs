namespace Elysium.K2.AutoRegister {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="Elysium.K2", IsNullable=false)]
    public partial class AutoRegisterStatus {
        
        private int registerIdField;
        
        private string modelFileNameField;
        
        private string infoFileNameField;
        
        private int jobLotIdField;
        
        private bool jobLotIdFieldSpecified;
        
        private string jobEntryResultCodeField;
        
        private bool? shouldRetryField;
        
        private AutoRegisterStatusJob[] jobsField;
        
        /// <remarks/>
        public int RegisterId {
            get {
                return this.registerIdField;
            }
            set {
                this.registerIdField = value;
            }
        }
        
        /// <remarks/>
        public string ModelFileName {
            get {
                return this.modelFileNameField;
            }
            set {
                this.modelFileNameField = value;
            }
        }
        
        /// <remarks/>
        public string InfoFileName {
            get {
                return this.infoFileNameField;
            }
            set {
                this.infoFileNameField = value;
            }
        }
        
        /// <remarks/>
        public int JobLotId {
            get {
                return this.jobLotIdField;
            }
            set {
                this.jobLotIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool JobLotIdSpecified {
            get {
                return this.jobLotIdFieldSpecified;
            }
            set {
                this.jobLotIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string JobEntryResultCode {
            get {
                return this.jobEntryResultCodeField;
            }
            set {
                this.jobEntryResultCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public bool? ShouldRetry {
            get {
                return this.shouldRetryField;
            }
            set {
                this.shouldRetryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Job", IsNullable=false)]
        public AutoRegisterStatusJob[] Jobs {
            get {
                return this.jobsField;
            }
            set {
                this.jobsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class AutoRegisterStatusJob {
        
        private int idField;
        
        private string uniqueAliasField;
        
        private string jobStateResultCodeField;
        
        private string statusField;
        
        private System.DateTime createdAtField;
        
        private bool createdAtFieldSpecified;
        
        private string filenameField;
        
        private string jobDownloadResultCodeField;
        
        private string downloadedDirectoryField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public string UniqueAlias {
            get {
                return this.uniqueAliasField;
            }
            set {
                this.uniqueAliasField = value;
            }
        }
        
        /// <remarks/>
        public string JobStateResultCode {
            get {
                return this.jobStateResultCodeField;
            }
            set {
                this.jobStateResultCodeField = value;
            }
        }
        
        /// <remarks/>
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime CreatedAt {
            get {
                return this.createdAtField;
            }
            set {
                this.createdAtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreatedAtSpecified {
            get {
                return this.createdAtFieldSpecified;
            }
            set {
                this.createdAtFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string Filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
        
        /// <remarks/>
        public string JobDownloadResultCode {
            get {
                return this.jobDownloadResultCodeField;
            }
            set {
                this.jobDownloadResultCodeField = value;
            }
        }
        
        /// <remarks/>
        public string DownloadedDirectory {
            get {
                return this.downloadedDirectoryField;
            }
            set {
                this.downloadedDirectoryField = value;
            }
        }
    }
}
