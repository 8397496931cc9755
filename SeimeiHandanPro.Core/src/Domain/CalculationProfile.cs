/*
 * Holds a named rule set for stroke and grid calculation, with a default for each setting.
 */
using FortuneKit.Domain;

namespace SeimeiHandanPro.Core.Domain;

public sealed record CalculationProfile(
    string RuleSetId,
    string DisplayName,
    GlyphStyleMode GlyphStyle = GlyphStyleMode.Kyujitai,
    RadicalStrokeMode RadicalStroke = RadicalStrokeMode.KangxiIndependent,
    ReisuMode Reisu = ReisuMode.Enabled,
    GaikakuMode Gaikaku = GaikakuMode.TotalMinusPerson,
    Kikkyo81Mode Kikkyo81 = Kikkyo81Mode.Standard)
{
    /// <summary>
    /// Uses only the five modes, so profiles differing only in id or display name share a
    /// signature.
    /// </summary>
    public string RulesetSignature =>
        $"seimei.v1;style={GlyphStyle};radical={RadicalStroke};reisu={Reisu};gaikaku={Gaikaku};kikkyo={Kikkyo81}";
}
