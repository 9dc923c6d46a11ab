namespace Elysium.K2.AutoRegister
{
  using System.Xml.Serialization;
  using System.IO;

  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  [System.Xml.Serialization.XmlRootAttribute("auto_register_instruction", Namespace = "Elysium.K2", IsNullable = false)]
  public partial class auto_register_instruction
  {

    private auto_register_instructionUser userField;

    private job_entry_request job_entry_requestField;

    private auto_register_instructionJob_download_request job_download_requestField;

    /// <remarks/>
    public auto_register_instructionUser user
    {
      get
      {
        return this.userField;
      }
      set
      {
        this.userField = value;
      }
    }

    /// <remarks/>
    public job_entry_request job_entry_request
    {
      get
      {
        return this.job_entry_requestField;
      }
      set
      {
        this.job_entry_requestField = value;
      }
    }

    /// <remarks/>
    public auto_register_instructionJob_download_request job_download_request
    {
      get
      {
        return this.job_download_requestField;
      }
      set
      {
        this.job_download_requestField = value;
      }
    }

    /// <summary>
    /// JobEntryRequestの内容を与えられたパスに保存する.
    /// </summary>
    /// <param name="path">保存先ファイルのパス</param>
    /// <returns>上記パスのファイル情報</returns>
    public FileInfo CreateJobEntryRequestFile(string path)
    {
      byte[] bytes = Util.XmlFile.Serialize(this.job_entry_request).GetBytes();
      using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
      {
        stream.Write(bytes, 0, bytes.Length);
      }
      return new FileInfo(path);
    }
  }

    /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Elysium.K2")]
  public partial class auto_register_instructionUser {
        
    private string login_nameField;
        
    private string passwordField;
        
    /// <remarks/>
    public string login_name {
      get {
        return this.login_nameField;
      }
      set {
        this.login_nameField = value;
      }
    }
        
    /// <remarks/>
    public string password {
      get {
        return this.passwordField;
      }
      set {
        this.passwordField = value;
      }
    }
  }
    
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "Elysium.K2")]
  public partial class auto_register_instructionJob_download_request
  {

    private string download_pathField;

    private int job_output_flgField;

    private bool job_output_flgFieldSpecified;

    private int log_flgField;

    private bool log_flgFieldSpecified;

    private int component_output_flgField;

    private bool component_output_flgFieldSpecified;

    private int zip_flgField;

    private bool zip_flgFieldSpecified;

    private int unzip_flgField;

    private bool unzip_flgFieldSpecified;

    /// <remarks/>
    public string download_path
    {
      get
      {
        return this.download_pathField;
      }
      set
      {
        this.download_pathField = value;
      }
    }

    /// <remarks/>
    public int job_output_flg
    {
      get
      {
        return this.job_output_flgField;
      }
      set
      {
        this.job_output_flgField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool job_output_flgSpecified
    {
      get
      {
        return this.job_output_flgFieldSpecified;
      }
      set
      {
        this.job_output_flgFieldSpecified = value;
      }
    }

    /// <remarks/>
    public int log_flg
    {
      get
      {
        return this.log_flgField;
      }
      set
      {
        this.log_flgField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool log_flgSpecified
    {
      get
      {
        return this.log_flgFieldSpecified;
      }
      set
      {
        this.log_flgFieldSpecified = value;
      }
    }

    /// <remarks/>
    public int component_output_flg
    {
      get
      {
        return this.component_output_flgField;
      }
      set
      {
        this.component_output_flgField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool component_output_flgSpecified
    {
      get
      {
        return this.component_output_flgFieldSpecified;
      }
      set
      {
        this.component_output_flgFieldSpecified = value;
      }
    }

    /// <remarks/>
    public int zip_flg
    {
      get
      {
        return this.zip_flgField;
      }
      set
      {
        this.zip_flgField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool zip_flgSpecified
    {
      get
      {
        return this.zip_flgFieldSpecified;
      }
      set
      {
        this.zip_flgFieldSpecified = value;
      }
    }

    /// <remarks/>
    public int unzip_flg
    {
      get
      {
        return this.unzip_flgField;
      }
      set
      {
        this.unzip_flgField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool unzip_flgSpecified
    {
      get
      {
        return this.unzip_flgFieldSpecified;
      }
      set
      {
        this.unzip_flgFieldSpecified = value;
      }
    }
  }
}
