/*
 * Defines the four-digit string result codes used to report request outcomes. SUCCEEDED is "0000".
 * The 3xxx codes cover request reading and external command failures, and the 4xxx codes cover
 * request processing, grouped by hundreds: 41xx job lot properties, 42xx templates and components,
 * 43xx the job limit, 44xx downloads and 45xx job state. The 0xxx codes appear in several
 * sections. Every value in the class is distinct, but the numbers are not declared in order.
 */
namespace Elysium.K2.Common
{
  /// <summary>
  /// The values are static readonly strings, not const, so they cannot serve as switch case labels.
  /// Callers compare them with string equality, where leading zeros matter: "0002" is not "2".
  /// </summary>
  public static class ResultCode
  {
    // @formatter:off

    // リクエスト処理成功
    public static readonly string SUCCEEDED = "0000";

    // リクエスト処理に共通して発生しうるエラー
    public static readonly string FILE_ERROR = "0002";
    /// <summary>
    /// Codes 0002 to 0005 share their last three digits with ATS_FILE_ERROR through
    /// ATS_REMOTE_MKDIR_ERROR (4002 to 4005) further down; each pair differs only in its leading
    /// digit.
    /// </summary>
    public static readonly string REMOTE_FILE_ERROR = "0003";
    /// <summary>
    /// Pairs with ATS_FILE_TRANSMIT_ERROR, 4004.
    /// </summary>
    public static readonly string FILE_TRANSMIT_ERROR = "0004";
    /// <summary>
    /// Pairs with ATS_REMOTE_MKDIR_ERROR, 4005.
    /// </summary>
    public static readonly string REMOTE_MKDIR_ERROR = "0005";
    /// <summary>
    /// Has no 4xxx counterpart here, since 4006 is WRONG_AUTHENTICITY.
    /// </summary>
    public static readonly string DB_ACCESS_ERROR = "0006";
    /// <summary>
    /// Sits between JOB_NOT_FOUND (0011) and COMPONENT_INSTANCE_IN_PROGRESS (0013), which are
    /// declared much later. Because 0xxx values are spread over several sections, check the whole
    /// class before picking a new value.
    /// </summary>
    public static readonly string JOB_INI_ERROR = "0012";
    /// <summary>
    /// Kept apart from INVALID_GENERAL_FILE_NAME, 3003, which covers the other file name rules in
    /// the request reading section.
    /// </summary>
    public static readonly string INVALID_MODEL_FILE_NAME = "0028";

    // コマンドのリクエストを実行する return K2_PHASE1_REQUEST により処理時に
    // 発生するエラー
    public static readonly string ARGUMENT_ERROR = "0001";

    /////////////////////////////////////////
    // リクエスト読込みフェーズ
    /////////////////////////////////////////

    // リクエストのXMLが不正で処理継続不可能
    public static readonly string INVALID_XML = "3001";

    // リクエストのXML内に必須のフィールドがない、もしくは必須のフィールドの値が入力されていない。
    public static readonly string INCOMPLETE_REQUEST = "3002";

    // ATSに設定されている  モデルファイル/モデルファイル一覧ファイル/入力ファイル/
    // モデルファインドファイル/入力データ一覧ファイル  の名称ルールが誤っている。
    public static readonly string INVALID_GENERAL_FILE_NAME = "3003";

    // リクエストのXMLまたはバッチクライアントに設定されている文字コードが、JavaVMでサポートされていない。
    // ※サポートされていない文字コードがバッチクライアントにのみ設定された場合はno0000のエラーとし、
    // ATSのみに設定された場合はno4020のエラーとする。
    public static readonly string UNSUPPORTED_ENCODING = "3004";

    // business client を用いて ATS を起動時、ATS が立ち上がっていない。
    public static readonly string ATS_CONNECT_FAILURE = "3005";

    // コマンド実行時、ATS でタイムアウトが発生した。
    public static readonly string ATS_TIMEOUT = "3006";

    // ATSとのコネクション切断
    public static readonly string ATS_COMMUNICATION_ERROR = "3007";

    // ローカルのディレクトリ作成失敗
    public static readonly string LOCAL_MKDIR_ERROR = "3008";

    // XMLのスキーマファイルの読み込み失敗（ディレクトリが存在しないかアクセス権なし）
    public static readonly string CANNOT_LOAD_XML_SCHEMA = "3009";

    // ExtCommandExecutorにおいて
    // コマンド実行時システムコールでのEXCEPTION発生
    public static readonly string FAILED_TO_START_COMMAND = "3501";
    // コマンド実行後返値取得時システムコールでのEXCEPTION発生
    public static readonly string FAILED_WHILE_WATING_COMMAND_EXIT = "3502";
    // コマンド実行後の標準エラー出力にデータが存在する場合
    public static readonly string STANDARD_ERROR_EXIST = "3503";

    // バッチクライアントで定義していないリターンコードが返却された場合。
    public static readonly string UNCATEGORIZED_BATCH_ERROR = "0999";

    /////////////////////////////////////////
    // リクエスト処理フェーズ
    /////////////////////////////////////////

    // XMLの形式及び記述内容などを検査した結果エラーが発生した。
    public static readonly string REQUEST_ERROR = "4001";
    // ATSファイルがなかったり、ファイルにアクセスできない場合
    public static readonly string ATS_FILE_ERROR = "4002";
    // ATSファイルは作成できたが、バッチクライアント-ATS間のリモートファイルへの書き込みが失敗した場合
    public static readonly string ATS_REMOTE_FILE_ERROR = "4003";
    // バッチクライアント-ATS間のリモートファイル転送に失敗
    public static readonly string ATS_FILE_TRANSMIT_ERROR = "4004";
    // バッチクライアント-ATS 間でリモートディレクトリ作成が失敗
    public static readonly string ATS_REMOTE_MKDIR_ERROR = "4005";
    // HTTP ヘッダ「X-Elysium-K2-Authenticity」または result_code が不正
    public static readonly string WRONG_AUTHENTICITY = "4006";
    // ログイン禁止
    public static readonly string LOGIN_NOT_ALLOWED = "4007";
    // セッションマネージャが該当するセッションを特定できない、または有効期限切れ
    public static readonly string NO_SESSION = "4008";
    // ユーザが含まれるユーザグループがアップロードファイルサーバに登録されていない。
    public static readonly string UPLOAD_FILE_SERVER_NOT_REGISTERED = "4009";
    // ダウンロード先ディレクトリのパーミッションエラー
    // [msg:ダウンロード先ディレクトリはパーミッションがありませんでした。ファイルをダウンロードしません。]
    public static readonly string DOWNLOAD_FILE_SERVER_NOT_REGISTERED = "4010";
    // ユーザんグループとユーザの組み合わせが不正
    public static readonly string USER_GROUP_PERMISSION_ERROR = "4011";
    // バッチ実行者がジョブロットにアクセスする権限を持っていない
    public static readonly string JOB_LOT_PERMISSION_ERROR = "4012";
    // バッチ実行者がシナリオのジョブ実行権限を持っていない。
    public static readonly string SCENARIO_PERMISSION_ERROR = "4013";
    // バッチ実行者がジョブロットテンプレートにアクセスする権限を持っていない
    public static readonly string JOB_LOT_TEMPLATE_PERMISSION_ERROR = "4014";

    // リクエストで指定されたユーザグループのIDが当該アプライアンスの内部に存在しない
    public static readonly string USER_GROUP_NOT_FOUND = "0007";
    // jobの返却が0件
    public static readonly string JOB_NOT_FOUND = "0011";
    // リクエストで指定されたジョブロットIDが当該アプライアンスの内部に存在しない
    public static readonly string JOB_LOT_NOT_FOUND = "4017";
    // リクエストで指定されたジョブロットテンプレートIDが当該アプライアンスの内部に存在しない
    public static readonly string JOB_LOT_TEMPLATE_NOT_FOUND = "4018";
    // リクエストで指定されたシナリオIDが当該アプライアンスの内部に存在しない
    public static readonly string SCENARIO_NOT_FOUND = "0008";
    // リクエストで指定されたファイルサーバが存在しない
    public static readonly string FILE_SERVER_NOT_FOUND = "4019";

    // 内部の文字コードがサポートされていない
    public static readonly string ATS_UNSUPPORTED_ENCODING = "4020";
    // apikey "xxxxxxxxx" is already used in batch client
    // apikey is already expired
    // unmatch ip "xxxx.xxxx.xxxx.xxxx", it is not specified in batch client
    // apikey is empty
    // apikey　認証失敗
    public static readonly string ILLEGAL_BATCH_CLIENT = "4021";

    // 想定外のエラーが発生した場合
    public static readonly string UNCATEGORIZED_SERVER_ERROR = "4999";

    // 標準のジョブロットテンプレートのジョブロット属性が変更された時
    public static readonly string JOB_LOT_TEMPLATE_IS_DEFAULT = "4101";

    // ジョブロットテンプレートの登録情報が間違っている
    public static readonly string JOB_LOT_PROPERTY_DEFINITION_NOT_FOUND = "4102";
    // リストから繋げられたテキストの属性に存在しないものの記述がされているか、
    // テキスト属性に対して"値以外記述禁止"のリストを繋げている場合
    public static readonly string JOB_LOT_PROPERTY_DEFINITION_VALUE_NOT_FOUND = "4103";
    // 指定したジョブロットの属性に編集不能な属性に対して値の記述がされている
    public static readonly string JOB_LOT_PROPERTY_DEFINITION_IS_UNEDITABLE = "4104";
    /// <summary>
    /// Duplicate job lot names and duplicate unique aliases get separate codes, 4109 and 4110, so a
    /// caller can tell which field clashed. The numbers 4105 to 4108 are not used in this class.
    /// </summary>
    public static readonly string JOB_LOT_NAME_DUPLICATED = "4109";
    /// <summary>
    /// Directly follows 4109 and precedes the has_properties constraint code, 4111.
    /// </summary>
    public static readonly string JOB_LOT_UNIQUE_ALIAS_DUPLICATED = "4110";
    // job_lot_properties要素に記述したものの、
    // job_lot_template要素よりhas_propertiesがfalseになっていた場合
    public static readonly string JOB_LOT_PROPERTY_CONSTRAINT_NOT_SATISFIED = "4111";

    // 指定したシナリオにジョブロットテンプレートが紐付いていない。
    public static readonly string JOB_LOT_TEMPLATE_AND_SCENARIO_MISMATCH = "4201";

    /// <summary>
    /// Sits in the 42xx block, between the template and scenario mismatch (4201) and the component
    /// parameter codes (4203 to 4206).
    /// </summary>
    public static readonly string COMPONENT_INSTANCE_NOT_FOUND = "4202";
    // コンポーネントパラメータファイル中の記述に誤記がある
    public static readonly string COMPONENT_PARAMETER_NOT_FOUND = "4203";
    // リストから繋げられたテキストの属性に存在しないものの記述がされているか、
    public static readonly string PARAMETER_VALUE_NOT_FOUND = "4204";
    // テキスト属性に対して"値以外記述禁止"のリストを繋げている場合
    public static readonly string COMPONENT_PARAMETER_IS_UNEDITABLE = "4205";
    // パラメータファイルに設定されたパラメータが組み込まれたプロパティがvalidationがtrueで指定された値と一致しない場合
    public static readonly string COMPONENT_PARAMETER_CONSTRAINT_NOT_SATISFIED = "4206";

    // シナリオの指定が不正。登録済みジョブ数が 1 以上のシナリオのモデルとは異なるモデルが指定された際に発生する。
    public static readonly string SCENARIO_AND_MODEL_MISMATCH = "4207";

    // INPUTキーで指定が不正。もしくは、ファイルサーバがINPUTキーで指定したものと異なるモデル・シナリオに紐付いているものである場合
    public static readonly string FILE_SERVER_AND_MODEL_MISMATCH = "4208";
    /// <summary>
    /// The last code of the 42xx block; the next value, EXCEED_JOB_LIMIT, jumps to 4300.
    /// </summary>
    public static readonly string JOB_ON_CREATE_CALLBACK_ERROR = "4209";

    // ジョブの登録が、ジョブ登録上限値を超えている。
    // 超えた原因は、登録済みジョブとジョブロットに登録したジョブ数とで判定
    public static readonly string EXCEED_JOB_LIMIT = "4300";

    // jobの該当のコンポーネントインスタンス が実行中
    public static readonly string COMPONENT_INSTANCE_IN_PROGRESS = "0013";

    // （互換性保持） バッチクライアント ver 1.1.2 以前で発生することがあるエラー
    // ダウンロード該当ファイルが存在しない。
    public static readonly string NO_FILE_TO_DOWNLOAD = "4402";
    // 削除済みジョブに対するkeyによる指定が行われた。
    public static readonly string FILE_IS_DELETED = "4403";
    // ダウンロードフォルダ指定不正
    public static readonly string FILE_NOT_FOUND_ON_DOWNDIR = "4410";

    // jobが「実行中」以外の状態
    public static readonly string JOB_NOT_IN_PROGRESS = "0014";
    // 消去済のジョブに対するステータスの問い合わせが行われた。
    public static readonly string JOB_HAS_ERASED = "4502";
  }
}
