namespace Elysium.K2.AutoRegister
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="Elysium.K2")]
    [System.Xml.Serialization.XmlRootAttribute("job_entry_request", Namespace="Elysium.K2", IsNullable=false)]
    public partial class job_entry_request {
        
        private int file_typeField;
        
        private bool file_typeFieldSpecified;
        
        private int file_server_idField;
        
        private bool file_server_idFieldSpecified;
        
        private string file_server_dirField;
        
        private int via_updirField;
        
        private bool via_updirFieldSpecified;
        
        private job_entry_requestInput_file[] input_filesField;

        private int job_lot_idField;
        
        private bool job_lot_idFieldSpecified;
        
        private int src_job_idField;
        
        private bool src_job_idFieldSpecified;
        
        private int scenario_idField;
        
        private bool scenario_idFieldSpecified;
        
        private job_entry_requestComponent[] componentsField;
        
        private job_entry_requestJob_option job_optionField;
        
        /// <remarks/>
        public int file_type {
            get {
                return this.file_typeField;
            }
            set {
                this.file_typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool file_typeSpecified {
            get {
                return this.file_typeFieldSpecified;
            }
            set {
                this.file_typeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int file_server_id {
            get {
                return this.file_server_idField;
            }
            set {
                this.file_server_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool file_server_idSpecified {
            get {
                return this.file_server_idFieldSpecified;
            }
            set {
                this.file_server_idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string file_server_dir {
            get {
                return this.file_server_dirField;
            }
            set {
                this.file_server_dirField = value;
            }
        }
        
        /// <remarks/>
        public int via_updir {
            get {
                return this.via_updirField;
            }
            set {
                this.via_updirField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool via_updirSpecified {
            get {
                return this.via_updirFieldSpecified;
            }
            set {
                this.via_updirFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("input_file", IsNullable=false)]
        public job_entry_requestInput_file[] input_files {
            get {
                return this.input_filesField;
            }
            set {
                this.input_filesField = value;
            }
        }
        
        /// <remarks/>
        public int job_lot_id {
            get {
                return this.job_lot_idField;
            }
            set {
                this.job_lot_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool job_lot_idSpecified {
            get {
                return this.job_lot_idFieldSpecified;
            }
            set {
                this.job_lot_idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int src_job_id {
            get {
                return this.src_job_idField;
            }
            set {
                this.src_job_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool src_job_idSpecified {
            get {
                return this.src_job_idFieldSpecified;
            }
            set {
                this.src_job_idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int scenario_id {
            get {
                return this.scenario_idField;
            }
            set {
                this.scenario_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool scenario_idSpecified {
            get {
                return this.scenario_idFieldSpecified;
            }
            set {
                this.scenario_idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("component", IsNullable=false)]
        public job_entry_requestComponent[] components {
            get {
                return this.componentsField;
            }
            set {
                this.componentsField = value;
            }
        }
        
        /// <remarks/>
        public job_entry_requestJob_option job_option {
            get {
                return this.job_optionField;
            }
            set {
                this.job_optionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class job_entry_requestInput_file {
        
        private string input_file_pathField;
        
        private int top_assyField;
        
        private bool top_assyFieldSpecified;

        /// <remarks/>
        public string input_file_path {
            get {
                return this.input_file_pathField;
            }
            set {
                this.input_file_pathField = value;
            }
        }
        
        /// <remarks/>
        public int top_assy {
            get {
                return this.top_assyField;
            }
            set {
                this.top_assyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool top_assySpecified {
            get {
                return this.top_assyFieldSpecified;
            }
            set {
                this.top_assyFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class job_entry_requestComponent {
        
        private string nameField;
        
        private component_parametersParameter[] parametersField;
        
        private job_entry_requestComponentSub_component[] sub_componentsField;
        
        /// <remarks/>
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("parameter", IsNullable=false)]
        public component_parametersParameter[] parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("sub_component", IsNullable=false)]
        public job_entry_requestComponentSub_component[] sub_components {
            get {
                return this.sub_componentsField;
            }
            set {
                this.sub_componentsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class component_parametersParameter {
        
        private string key_nameField;
        
        private component_parameter_value_type value_typeField;
        
        private bool value_typeFieldSpecified;
        
        private string valueField;
        
        private int file_server_idField;
        
        private bool file_server_idFieldSpecified;
        
        private string directory_pathField;
        
        private string[] multiple_valuesField;
        
        /// <remarks/>
        public string key_name {
            get {
                return this.key_nameField;
            }
            set {
                this.key_nameField = value;
            }
        }
        
        /// <remarks/>
        public component_parameter_value_type value_type {
            get {
                return this.value_typeField;
            }
            set {
                this.value_typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool value_typeSpecified {
            get {
                return this.value_typeFieldSpecified;
            }
            set {
                this.value_typeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        /// <remarks/>
        public int file_server_id {
            get {
                return this.file_server_idField;
            }
            set {
                this.file_server_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool file_server_idSpecified {
            get {
                return this.file_server_idFieldSpecified;
            }
            set {
                this.file_server_idFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string directory_path {
            get {
                return this.directory_pathField;
            }
            set {
                this.directory_pathField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("value", IsNullable=false)]
        public string[] multiple_values {
            get {
                return this.multiple_valuesField;
            }
            set {
                this.multiple_valuesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class job_entry_requestComponentSub_component {
        
        private string nameField;
        
        private component_parametersParameter[] parametersField;
        
        /// <remarks/>
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("parameter", IsNullable=false)]
        public component_parametersParameter[] parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
    public partial class job_entry_requestJob_option {
        
        private int priorityField;
        
        private bool priorityFieldSpecified;
        
        private int is_nightlyField;
        
        private bool is_nightlyFieldSpecified;
        
        private string descriptionField;
        
        /// <remarks/>
        public int priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool prioritySpecified {
            get {
                return this.priorityFieldSpecified;
            }
            set {
                this.priorityFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int is_nightly {
            get {
                return this.is_nightlyField;
            }
            set {
                this.is_nightlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool is_nightlySpecified {
            get {
                return this.is_nightlyFieldSpecified;
            }
            set {
                this.is_nightlyFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
}
