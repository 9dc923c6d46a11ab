/*
 * Registers a job lot on a transaction server from the command line. CreateRequest builds the
 * request either by validating and deserializing the XML file given with -X or from an empty
 * skeleton. It then overlays the -T, -N, -A, -a and -g options, rewrites typed property values,
 * and round-trips the request through a second, strict schema validation. Execute logs in and
 * sends the request, and stores the response in Result. OutputResult, UpdateToLastStatus and
 * ReplaceOneImpl read only Result, which only Execute sets, so they must run after a completed
 * Execute.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Elysium.K2.Batch
{
    class JobLotRegisterBatch : AbstractBatch
    {
        /// <summary>ロガー</summary>
        static readonly Logger LOG = Logger.CreateLogger(typeof(JobLotRegisterBatch));

        /// <summary>オプション定義</summary>
        static readonly BatchOptionDefinition[] OPT_DEF = new BatchOptionDefinition[] {
                new BatchOptionDefinition("-X"), // リクエストファイル
                new BatchOptionDefinition("-T"), // ジョブロットテンプレートID
                new BatchOptionDefinition("-N"), // ジョブロット名
                new BatchOptionDefinition("-A"), // ユニークID (ジョブロットエイリアス)
                new BatchOptionDefinition("-a", false, 3, null, true), // ジョブロットプロパティ 
                new BatchOptionDefinition("-g", false, 3, null, true), // 権限
                new BatchOptionDefinition("-Z"), // アップロードファイルパス解決
            };

        /// <summary>
        /// ConvertDateTime tries these in order for date properties, each first with a trailing "Z"
        /// and then without, so a date property accepts date-only text as well as text with a time
        /// part.
        /// </summary>
        static readonly string[] DATE_TYPE_VALUE_FORMAT_LIST =
            new string[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>
        /// Datetime properties get only the formats that include a time part, so date-only text
        /// fails every attempt and ends in ARGUMENT_ERROR.
        /// </summary>
        static readonly string[] DATETIME_TYPE_VALUE_FORMAT_LIST =
            new string[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>メインメソッド</summary>
        static void Main(string[] args)
        {
            new JobLotRegisterBatch(args).Run();
        }

        /// <summary>ジョブロット登録処理の実行結果</summary>
        private JobLotRegistResponse Result { get; set; }

        #region コンストラクタ

        public JobLotRegisterBatch(string[] args) : base(args)
        {
        }

        #endregion コンストラクタ

        #region フック

        /// <summary>オプション定義セットを返す</summary>
        protected override BatchOptionDefinition[] BatchOptionDefinitions() { return OPT_DEF; }

        /// <summary>標準出力ファイルのデフォルト名を返す</summary>
        protected override string DefaultOutFileName() { return "RegisterLog.out"; }

        /// <summary>作業ディレクトリ名を返す</summary>
        public override string WorkDirName() { return "JobLotRegister"; }

        #endregion フック

        #region AbstractBatchフック

        protected override string[] LenientXmlSchemas()
        {
            return new string[] { "JobLotRegisterRequest.xsd" };
        }

        public override string[] StrictXmlSchemas()
        {
            return new string[] { "JobLotRegisterRequest-strict.xsd" };
        }

        #endregion AbstractBatchフック

        #region AbstractBatchフック

        public override void Execute()
        {
            // Disposing the shared environment instance at the end of the using block releases it
            // even when building or sending the request throws.
            using (BatchEnv.Instance)
            {
                job_lot_register_request request = CreateRequest();
                // Login has to happen on the same client before JobLotRegister, and the client is
                // disposed as soon as the response is stored.
                using (var client = new TransClient(JobIni.ServerUrl, JobIni.Timeout))
                {
                    client.Login(Option["-U"], Option["-W"]);
                    Result = client.JobLotRegister(request);
                }
            }
        }

        public override void OutputResult()
        {
            Writer.Write(new JobLotRegisterResultFormat().Format(Result));
        }

        public override void UpdateToLastStatus()
        {
            // Any result code other than SUCCEEDED, including server-side rejections, makes the
            // batch end in ERROR status.
            if (Result.result_code == Elysium.K2.Common.ResultCode.SUCCEEDED)
            {
                Status = BatchStatus.NORMAL;
            }
            else
            {
                Status = BatchStatus.ERROR;
            }
        }

        #endregion AbstractBatchフック

        #region AbstractBatch実装

        /// <summary>
        /// Resolves placeholder keys for the base class; a key it does not recognise yields null.
        /// </summary>
        protected override string ReplaceOneImpl(string keyName)
        {
            if (keyName == "ResultCode")
                return Result.result_code;
            // A failed registration's response has no job_lot, so its keys stay unmatched.
            if (keyName == "JobLot[id]")
                return Result.job_lot?.id.ToString();
            if (keyName == "JobLot[unique_alias]")
                return Result.job_lot?.unique_alias;
            return null;
        }
        #endregion AbstractBatch実装

        /// <summary>依頼XMLファイルと拡張オプションを組み合わせてジョブロット登録リクエスト電文を生成する</summary>
        /// <exception cref="BatchException">指定のオプションに不備があった場合に送出</exception>
        private job_lot_register_request CreateRequest()
        {
            job_lot_register_request req;

            // ========== リクエスト作成 ==========
            // 依頼XMLが指定された場合
            if (Option.Given("-X"))
            {
                string xmlPath = Option["-X"];
                // A missing request file is reported as FILE_ERROR before any parsing is
                // attempted.
                if (!File.Exists(xmlPath))
                    throw new BatchException(new FileNotFoundException("", xmlPath)) { resultCode = ResultCode.FILE_ERROR };

                // 入力バリデーション
                XmlFile requestXml = new XmlFile(xmlPath);
                try
                {
                    // Only XmlException is mapped to INVALID_XML; any other exception from
                    // validation propagates unchanged.
                    requestXml.ValidateByNamespace(false, "Elysium.K2");
                }
                catch (XmlException e)
                {
                    throw new BatchException(e) { resultCode = ResultCode.INVALID_XML };
                }

                // オブジェクト化
                req = requestXml.Deserialize<job_lot_register_request>();
            }
            // 依頼XMLが無い場合
            else
            {
                // The skeleton has non-null template and job_lot nodes, so FillRequestWithOption
                // can assign their fields directly.
                req = CreateBlankRequest();
            }

            // スクリプトオプションからの付加情報をリクエストに反映
            FillRequestWithOption(req);

            // シリアライズ (スキーマ厳密チェックのため)
            XmlFile xmlForValidation = XmlFile.Serialize(req);
            try
            {
                // This strict check runs after the options are merged, so a required field may
                // come from either the XML or the options; the XmlException detail is dropped and
                // only INCOMPLETE_REQUEST is reported.
                xmlForValidation.ValidateByNamespace(true, "Elysium.K2");
            }
            catch (XmlException)
            {
                throw new BatchException { resultCode = ResultCode.INCOMPLETE_REQUEST };
            }

            // デシリアライズ (最後に結果チェック込みの形式にするため)
            return xmlForValidation.Deserialize<job_lot_register_request>();
        }

        /// <summary>
        /// 依頼XMLが無いときのリクエストの雛形を生成する。
        /// 各ノードは単なるnew演算で生成する。
        /// </summary>
        /// <returns>リクエストの雛形</returns>
        private job_lot_register_request CreateBlankRequest()
        {
            return new job_lot_register_request
            {
                job_lot_template = new job_lot_register_requestJob_lot_template(),
                job_lot = new job_lot_register_requestJob_lot(),
                job_lot_properties = new job_lot_register_requestJob_lot_property[0],
                job_lot_permissions = new job_lot_register_requestPermission[0],
            };
        }

        /// <summary>オプションの内容をリクエストにセットする</summary>
        private void FillRequestWithOption(job_lot_register_request req)
        {
            if (Option.Given("-T"))
            {
                req.job_lot_template.id = Option.GetInt("-T");
                // Without the Specified flag the serializer would leave the id out even though it
                // was assigned.
                req.job_lot_template.idSpecified = true;
            }

            if (Option.Given("-N"))
            {
                req.job_lot.name = Option["-N"];
            }
            
            if (Option.Given("-A"))
            {
                req.job_lot.unique_alias = Option["-A"];
            }

            // A request XML may have no properties element; an empty array keeps the Where lookup
            // and the append below working.
            if (req.job_lot_properties == null)
            {
                req.job_lot_properties = new job_lot_register_requestJob_lot_property[0];
            }

            if (Option.Given("-a"))
            {
                // When the XML already holds a property with the same key, only the first match is
                // overwritten (value and type); otherwise a new property is appended. Example: XML
                // has key "k" = "1", and -a k 2 * leaves one "k" with value "2" and no explicit
                // type.
                foreach (string[] opts in Option.GetMultivalueOptions("-a"))
                {
                    string keyName = opts[0];
                    string value = opts[1];
                    string valueType = opts[2];

                    var aryQuery = req.job_lot_properties.Where(p => p.key_name == keyName);
                    if (aryQuery.Count() > 0)
                    {
                        // 依頼 XMLで指定されていたプロパティ値を上書きする
                        var p = aryQuery.First();
                        p.value = value;
                        SetValueType(p, valueType);
                    }
                    else
                    {
                        // リストの末尾に追加
                        var prop = new job_lot_register_requestJob_lot_property
                        {
                            key_name = keyName,
                            value = value,
                        };
                        SetValueType(prop, valueType);
                        req.job_lot_properties = Add(req.job_lot_properties, prop);
                    }
                }
            }

            // 各プロパティの値をバッチ入力群に適合した値に変換する
            foreach (var p in req.job_lot_properties)
            {
                if (p.value_typeSpecified)
                {
                    ConvertValue(p);
                }
            }

            // Example: "-g g 12 3" becomes a permission with group_id [12] and code 3. A
            // non-numeric code or group id makes int.Parse throw FormatException. A subject other
            // than u, g or sg leaves all three lists null, but still creates an entry for that
            // code when merged.
            string[][] permOpts = Option.GetMultivalueOptions("-g");
            // Permissions from the XML are merged first, and the option permissions are added to
            // them.
            var permMerger = new PermissionMerger(req.job_lot_permissions);
            foreach (string[] opts in permOpts)
            {
                string subject = opts[0];
                string subjectvalue = opts[1];
                int permission_code = int.Parse(opts[2]);

                var p = new job_lot_register_requestPermission
                {
                    permission_code = permission_code,
                };

                if (subject == "u")
                {
                    p.login_name = new string[] { subjectvalue };
                }
                else if (subject == "g")
                {
                    p.group_id = new int[] { int.Parse(subjectvalue) };
                }
                else if (subject == "sg")
                {
                    p.group_internal_name = new string[] { subjectvalue };
                }

                permMerger.Merge(p);
            }

            // Replaces the request's permissions with one entry per distinct permission code, in
            // the dictionary's enumeration order.
            req.job_lot_permissions = permMerger.ToArray();
        }

        private static void SetValueType(job_lot_register_requestJob_lot_property p, string valueType)
        {
            // An empty type or "*" clears the flag, so the value is sent without an explicit type.
            if (string.IsNullOrEmpty(valueType) || valueType == "*")
            {
                // "STRING" を暗黙的に想定する
                p.value_typeSpecified = false;
                return;
            }

            try
            {
                // An unparsable type name is logged and turned into ARGUMENT_ERROR rather than
                // passing the ArgumentException on.
                p.value_type = EnumUtil.Parse<job_lot_property_value_type>(valueType);
                p.value_typeSpecified = true;
            }
            catch (ArgumentException)
            {
                LOG.Log("invalid value type: {0}", valueType);
                throw new BatchException { resultCode = ResultCode.ARGUMENT_ERROR };
            }
        }

        /// <summary>ファイル、日付、日時型のプロパティの値を Web API 受け付けフォーマットに変換する</summary>
        private static void ConvertValue(job_lot_register_requestJob_lot_property p)
        {
            if (!p.value_typeSpecified)
            {
                return;
            }

            string value;
            switch (p.value_type)
            {
                // File values are replaced by the relative path that FileUploader returns for
                // them.
                case job_lot_property_value_type.file:
                    value = FileUploader.Instance.GetUploadedRelPath(p.value, false);
                    break;
                case job_lot_property_value_type.date:
                    value = ConvertDateTime(p.value, DATE_TYPE_VALUE_FORMAT_LIST);
                    break;
                case job_lot_property_value_type.datetime:
                    value = ConvertDateTime(p.value, DATETIME_TYPE_VALUE_FORMAT_LIST);
                    break;
                // Types other than file, date and datetime keep their value unchanged.
                default:
                    return;
            }
            p.value = value;
        }

        /// <summary>日付、日時型のプロパティの値を Web API 受け付けフォーマットに変換する</summary>
        private static string ConvertDateTime(string str, string[] formatList)
        {
            // For each format, the variant with a literal "Z" suffix goes through ParseExactAs,
            // and the plain format goes through ParseExactAsBatchTimeZone. The first attempt that
            // does not throw FormatException wins. Example: "2000-01-02 03:04:05" fails both
            // date-only attempts and then matches the plain "yyyy-MM-dd HH:mm:ss" format.
            foreach (string dateFormat in formatList)
            {
                string af = dateFormat + "Z";
                try
                {
                    return ToWebAPIFormat(BatchDateUtil.ParseExactAs(str, af));
                }
                catch (FormatException)
                {
                }

                try
                {
                    return ToWebAPIFormat(BatchDateUtil.ParseExactAsBatchTimeZone(str, dateFormat));
                }
                catch (FormatException)
                {
                }
            }
            // Reached only when every format has failed both ways.
            throw new BatchException(string.Format("invalid date/datetime format: {0}", str)) { resultCode = ResultCode.ARGUMENT_ERROR };
        }

        private static string ToWebAPIFormat(DateTime datetime)
        {
            // Always includes a time part, so date-type values are sent with a time as well.
            return datetime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 権限情報のマージ処理を行うクラス。
        /// 
        /// - スクリプトオプションで指定された権限情報は、依頼XMLで指定された権限情報に追加する形でマージする
        /// </summary>
        class PermissionMerger
        {
            // パーミッションコードごとにユーザ・グループ情報をまとめて保持する

            private readonly Dictionary<int, MergablePermission> merged = new Dictionary<int, MergablePermission>();

            /// <summary>
            /// 初期権限配列をマージして初期化する。
            /// </summary>
            /// <param name="initialPermissions">マージする初期値リスト</param>
            public PermissionMerger(job_lot_register_requestPermission[] initialPermissions)
            {
                // A request without permissions is allowed and starts the merger empty.
                if (initialPermissions != null)
                {
                    foreach (job_lot_register_requestPermission p in initialPermissions)
                    {
                        Merge(p);
                    }
                }
            }

            /// <summary>渡された権限情報をマージする</summary>
            public void Merge(job_lot_register_requestPermission p)
            {
                // The first permission with a given code creates its entry, and later ones union
                // their names and ids into it. Example: XML code 3 with login "a" plus "-g u b 3"
                // gives a single code-3 entry with logins "a" and "b".
                if (!merged.ContainsKey(p.permission_code))
                {
                    merged[p.permission_code] = new MergablePermission(p);
                }
                else
                {
                    merged[p.permission_code].Merge(p);
                }
            }

            /// <summary>マージ済み権限配列を生成して返す</summary>
            public job_lot_register_requestPermission[] ToArray()
            {
                List<job_lot_register_requestPermission> m
                    = new List<job_lot_register_requestPermission>();
                
                foreach (KeyValuePair<int, MergablePermission> data in merged)
                {
                    // Each set becomes an array, so a kind with no members is sent as an empty
                    // array rather than null.
                    job_lot_register_requestPermission p = new job_lot_register_requestPermission
                    {
                        permission_code = data.Key,
                        login_name = data.Value.loginNames.ToArray(),
                        group_id = data.Value.groupIds.ToArray(),
                        group_internal_name = data.Value.groupInternalNames.ToArray(),
                    };

                    m.Add(p);
                }

                return m.ToArray();
            }


            /// <summary>
            /// マージ可能な権限クラス
            /// 
            /// - ユーザ・グループ情報を配列ではなく HashSet で保持する
            /// 
            /// </summary>
            class MergablePermission
            {
                /// <summary>マージ済みログイン名群</summary>
                public HashSet<string> loginNames = new HashSet<string>();

                /// <summary>マージ済みグループID群</summary>
                public HashSet<int> groupIds = new HashSet<int>();

                /// <summary>マージ済みグループ内部名群</summary>
                public HashSet<string> groupInternalNames = new HashSet<string>();

                /// <summary>渡された権限情報で初期化する</summary>
                /// <param name="org">初期状態としてマージする権限情報</param>
                public MergablePermission(job_lot_register_requestPermission org) { Merge(org); }

                /// <summary>渡された権限情報をマージする</summary>
                public void Merge(job_lot_register_requestPermission org)
                {
                    Merge(loginNames, org.login_name);
                    Merge(groupIds, org.group_id);
                    Merge(groupInternalNames, org.group_internal_name);
                }

                /// <summary>配列の要素を集合に追加する</summary>
                public void Merge<T>(HashSet<T> baseCol, T[] appends)
                {
                    // A null or empty array adds nothing, and HashSet.Add ignores duplicates, so
                    // repeated names or ids appear once.
                    if (appends == null || appends.Length == 0) return;
                    foreach (T append in appends)
                    {
                        baseCol.Add(append);
                    }
                }
            }

        }
    }
}
