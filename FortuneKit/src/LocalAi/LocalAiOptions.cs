/*
 * Holds the local AI settings. Its computed properties read the environment variables each time
 * they are accessed, so a change to the process environment applies without building a new record.
 */
namespace FortuneKit.LocalAi;

/// <summary>
/// ローカル生成AIの設定：アプリのデータフォルダ名、AIを止める環境変数、モデルの場所を指す環境変数、
/// 既定のモデルファイル名、モデルのダウンロード元・SHA-256・バイト数。
/// </summary>
public sealed record LocalAiOptions(
    string AppFolderName,
    string DisabledEnvVar,
    string ModelFileEnvVar,
    string ExpectedModelFile,
    string DownloadUrl,
    string ModelSha256,
    long ModelBytes)
{
    /// <summary>
    /// モデルファイルの場所：ModelFileEnvVar の値があればそれ、無ければアプリのデータフォルダ
    /// （%LOCALAPPDATA%\{AppFolderName}）の ExpectedModelFile。ホストはここを探し、ダウンロードもここへ保存する。
    /// </summary>
    public string ModelFilePath
    {
        get
        {
            // A variable that is unset or whitespace falls back to the default path; a set value
            // is trimmed and used as is.
            var fromEnv = Environment.GetEnvironmentVariable(ModelFileEnvVar);
            return string.IsNullOrWhiteSpace(fromEnv)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName, ExpectedModelFile)
                : fromEnv.Trim();
        }
    }

    /// <summary>DisabledEnvVar が設定されていればAIを使わない。</summary>
    public bool IsDisabled => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DisabledEnvVar));
}
