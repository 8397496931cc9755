/*
 * The rule sets (schools) a reading can be calculated with. The catalog lists the built-in
 * profiles, the reference school 熊崎式 first and one variant per calculation axis for the school
 * comparison, followed by the practitioner's own user-defined set. The user-defined set is read
 * from its store on every call, so a saved change applies to the next reading; until one is saved
 * it carries the reference school's settings.
 */
using SeimeiHandanPro.Core.Domain;

namespace SeimeiHandanPro.Rulesets;

/// <summary>流派 1 件（ID・表示名・説明・編集可否・計算設定）。</summary>
public sealed record RuleSetDescriptor(
    string RuleSetId,
    string DisplayName,
    string Description,
    bool Editable,
    CalculationProfile Profile);

/// <summary>選べる流派の一覧。</summary>
public interface IRuleSetCatalog
{
    IReadOnlyList<RuleSetDescriptor> GetAll();

    /// <summary>ID の流派を返す。null なら標準流派。未知の ID は例外。</summary>
    RuleSetDescriptor GetRequired(string? ruleSetId);
}

/// <summary>ユーザー定義流派の保存先。未保存なら null。</summary>
public interface IUserRuleSetStore
{
    CalculationProfile? Load();

    void Save(CalculationProfile profile);
}

/// <summary>組み込みの流派とユーザー定義流派を並べる既定のカタログ。</summary>
public sealed class DefaultRuleSetCatalog : IRuleSetCatalog
{
    public const string KumazakiId = "SEIMEI_KUMAZAKI";
    public const string UserDefinedId = "SEIMEI_USER_DEFINED";

    private static readonly IReadOnlyList<RuleSetDescriptor> BuiltIns =
    [
        new(KumazakiId, "熊崎式（標準）",
            "旧字体・正字で数え、部首は康熙字典の独立画数、1字の姓・名に霊数を補い、外格＝総格−人格とする本ソフトの標準。",
            false,
            new CalculationProfile(KumazakiId, "熊崎式（標準）")),
        new("SEIMEI_SHINJITAI", "新字体式",
            "戸籍どおりの新字体で数え、部首も通常の字形画数で数える。霊数・外格は熊崎式と同じ。",
            false,
            new CalculationProfile("SEIMEI_SHINJITAI", "新字体式",
                GlyphStyle: GlyphStyleMode.Shinjitai, RadicalStroke: RadicalStrokeMode.DictionaryNormal)),
        new("SEIMEI_NO_REISU", "熊崎式（霊数なし）",
            "熊崎式の数え方で、1字の姓・名にも霊数を補わない。",
            false,
            new CalculationProfile("SEIMEI_NO_REISU", "熊崎式（霊数なし）", Reisu: ReisuMode.Disabled)),
        new("SEIMEI_GAIKAKU_HEAD_TAIL", "熊崎式（外格＝姓頭＋名尾）",
            "熊崎式の数え方で、外格を姓の頭字と名の末字の画数の和で求める。",
            false,
            new CalculationProfile("SEIMEI_GAIKAKU_HEAD_TAIL", "熊崎式（外格＝姓頭＋名尾）", Gaikaku: GaikakuMode.HeadPlusTail)),
    ];

    private readonly IUserRuleSetStore _userStore;

    public DefaultRuleSetCatalog(IUserRuleSetStore userStore) => _userStore = userStore;

    public IReadOnlyList<RuleSetDescriptor> GetAll() => [.. BuiltIns, UserDefined()];

    public RuleSetDescriptor GetRequired(string? ruleSetId)
    {
        var id = string.IsNullOrWhiteSpace(ruleSetId) ? KumazakiId : ruleSetId;
        return GetAll().FirstOrDefault(r => r.RuleSetId == id)
               ?? throw new KeyNotFoundException($"流派「{id}」は登録されていません。");
    }

    private RuleSetDescriptor UserDefined()
    {
        var saved = _userStore.Load();
        // The saved modes are kept, while the id and name are always the user-defined ones, so the
        // selection in the shell finds the set whatever was stored.
        var profile = (saved ?? BuiltIns[0].Profile) with { RuleSetId = UserDefinedId, DisplayName = "ユーザー定義" };
        return new RuleSetDescriptor(
            UserDefinedId,
            "ユーザー定義",
            saved is null
                ? "字体・部首画数・霊数・外格を自分で選ぶ流派。未保存のため熊崎式と同じ設定です。"
                : "字体・部首画数・霊数・外格を自分で選んで保存した流派。",
            true,
            profile);
    }
}
