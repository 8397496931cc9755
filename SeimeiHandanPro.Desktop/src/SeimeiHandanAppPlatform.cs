/*
 * Fixed settings for this app: the per-user data folder and the JSON and token files in it, the
 * public key used to check license signatures, the text used by AI polishing and chat, the
 * database options, the local AI model details and the backup file format. Path properties are
 * rebuilt from LocalApplicationData on every read. CreateDataOptions lets two environment
 * variables override the database folder and key, and falls back to the default folder and a
 * random key kept in the app folder otherwise.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace SeimeiHandanPro.Desktop;

/// <summary>
/// Seimei Pro 固有のパス・ライセンス鍵・データベース等を束ねる。
/// </summary>
internal static class SeimeiHandanAppPlatform
{
    /// <summary>
    /// LocalAi's AppFolderName repeats this value as a separate literal, so changing one does not
    /// change the other.
    /// </summary>
    public const string AppDataFolderName = "SeimeiHandanPro";

    /// <summary>
    /// 認証キー署名検証用ECDSA P-256公開鍵（RFC 5280 SubjectPublicKeyInfo）。
    /// <para>
    /// 対応する秘密鍵は販売者側で管理し、配布アプリには一切含めない。
    /// </para>
    /// </summary>
    public const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE9PEY2gKOo+ke3sn+CPOdoB5mNPtm\n" +
        "xe13Ts1YAoVRbMPWnmVywId1nSNG2GRZ1MT597MbAip2xDUeXVS3LfJ4SA==\n" +
        "-----END PUBLIC KEY-----\n";

    /// <summary>
    /// AI校正に渡すシステムプロンプト。
    /// 占いの判断・専門用語・見出しを変更させない。
    /// </summary>
    public const string PolisherSystemPrompt = """
        あなたは姓名判断の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。天格・人格・地格・外格・総格・三才・陰陽・画数・霊数・81数理・大吉・吉・半吉・凶・大凶・五行（木火土金水）などの占い専門用語は意味を解釈し直さず、そのままの表記で残すこと。新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。
        """;

    /// <summary>
    /// 軽量AIを使わずに整えた鑑定文に付け足す一文。
    /// </summary>
    public const string OfflinePolisherTrailer = "本鑑定は姓名判断（熊崎式・五格法）上の傾向整理としてお読みください。";

    /// <summary>
    /// 軽量AIが利用できないときに対話欄へ示す案内文。
    /// </summary>
    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、占いの用語は「マスタ」→「用語辞典」をご覧ください。";

    /// <summary>%LOCALAPPDATA%\SeimeiHandanPro。</summary>
    public static string LocalAppDataRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        AppDataFolderName);

    /// <summary>
    /// ライセンス認証キーの保存先。
    /// </summary>
    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license-premium.token");

    /// <summary>
    /// Like the other paths, this one is rebuilt under LocalAppDataRoot on every read, and the
    /// folder is not created here.
    /// </summary>
    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");

    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");

    /// <summary>
    /// 出力レポート設定の保存先（<c>app-state.json</c> とは別ファイル）。
    /// </summary>
    public static string ReportLayoutPath => Path.Combine(LocalAppDataRoot, "report-layout.json");

    /// <summary>
    /// コックピット用メモの保存先（顧客DBとは別ファイル）。
    /// </summary>
    public static string CockpitNotesPath => Path.Combine(LocalAppDataRoot, "cockpit-notes.json");

    public static string MailTemplateStorePath => Path.Combine(LocalAppDataRoot, "mail-templates.json");

    public static SqliteDataOptions CreateDataOptions()
    {
        // A blank or whitespace-only SEIMEI_PRO_DATA_DIR counts as unset; any other value is
        // trimmed and used as the folder.
        var root = Environment.GetEnvironmentVariable("SEIMEI_PRO_DATA_DIR");
        var folder = string.IsNullOrWhiteSpace(root)
            ? Path.Combine(LocalAppDataRoot, "Data")
            : root.Trim();

        // The database file name is fixed; only its folder can be moved.
        var dbPath = Path.Combine(folder, "seimei-pro.db");

        var envKey = Environment.GetEnvironmentVariable("SEIMEI_PRO_DB_KEY");
        // The key follows the same rule: a non-blank SEIMEI_PRO_DB_KEY, after trimming, takes
        // priority over the local key.
        var key = string.IsNullOrWhiteSpace(envKey) ? LoadOrCreateLocalKey(dbPath) : envKey.Trim();
        return new SqliteDataOptions(dbPath, key);
    }

    private static string LoadOrCreateLocalKey(string dbPath)
    {
        // The key is 32 random bytes kept in the app folder, apart from the database and its
        // backups. A database made before the key file keeps the derived key it was written with.
        var keyPath = Path.Combine(LocalAppDataRoot, "db.key");
        if (File.Exists(keyPath)) return File.ReadAllText(keyPath).Trim();
        if (File.Exists(dbPath)) return DeriveLocalDevelopmentKey();
        var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        Directory.CreateDirectory(LocalAppDataRoot);
        File.WriteAllText(keyPath, key);
        return key;
    }

    private static string DeriveLocalDevelopmentKey()
    {
        // The seed joins the user name, the machine name and a fixed suffix with '|'. It is hashed
        // with SHA-256 and written as 64 uppercase hex characters, so the same user on the same
        // machine always gets the same string, and renaming either gives a different one.
        var seed = $"{Environment.UserName}|{Environment.MachineName}|SeimeiHandanPro";
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
    }

    /// <summary>
    /// ローカル生成AI（Qwen2.5-1.5B-Instruct Q4_K_M）の設定。
    /// </summary>
    public static LocalAiOptions LocalAi { get; } = new(
        AppFolderName: "SeimeiHandanPro",
        DisabledEnvVar: "SEIMEI_PRO_DISABLE_LLM",
        ModelFileEnvVar: "SEIMEI_PRO_LLM_MODEL",
        ExpectedModelFile: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        DownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        ModelBytes: 1_117_320_736);

    /// <summary>
    /// 客様向けバックアップファイルの形式（拡張子・外側JSON・内側ZIPのフォルダ名）。
    /// </summary>
    public static BackupFormatOptions BackupFormat { get; } = new(
        MagicV1: "SEIMEI_BACKUP_V1",
        EmbeddedBackupFolderName: "SeimeiProBackup",
        BackupFileExtension: "seimei-pro");
}
