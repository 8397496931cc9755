using FortuneKit.Application.Operations;
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>
/// 候補一括の PDF 生成リクエスト（旧 generateCandidatesPdfFolder_ 相当）。
/// </summary>
/// <param name="Surname">姓。</param>
/// <param name="GivenCharCount">名の字数。</param>
/// <param name="Candidates">評価済み候補。</param>
/// <param name="OutputDirectory">出力先フォルダ。</param>
/// <param name="Profile">鑑定者プロフィール（フッター等）。null なら未設定扱い。</param>
/// <param name="IsTrial">トライアル透かしを焼き込むか。</param>
/// <param name="DesignThemeId">デザインテーマ ID。</param>
public sealed record NamingBatchPdfRequest(
    string Surname,
    int GivenCharCount,
    IReadOnlyList<NamingCandidate> Candidates,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
