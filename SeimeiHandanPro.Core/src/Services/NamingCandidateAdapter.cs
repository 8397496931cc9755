/*
 * Turns a naming candidate, which fixes only stroke counts and not real kanji, into the shapes the
 * rest of the engine expects. ToPlaceholderChart wraps the candidate's precomputed grids, sansai
 * and overall verdict in a SeimeiChart with no characters and an undetermined yin-yang pattern.
 * BuildInYouForCandidate builds stroke-only pseudo characters and passes them to
 * SeimeiCalculationEngine.BuildInYou to get a reference yin-yang pattern.
 */
using System.Collections.Generic;
using System.Linq;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Masters;

namespace SeimeiHandanPro.Core.Services;

public static class NamingCandidateAdapter
{
    /// <summary>命名候補から仮の命式を作る（漢字ではなく画数だけが確定した段階）</summary>
    public static SeimeiChart ToPlaceholderChart(NameProfile surnameProfile, CalculationProfile calc, NamingCandidate candidate, string candidateLabel, string masterVersion)
    {
        System.ArgumentNullException.ThrowIfNull(surnameProfile);
        System.ArgumentNullException.ThrowIfNull(calc);
        System.ArgumentNullException.ThrowIfNull(candidate);

        // The surname profile is copied with the candidate label as the given name and an empty
        // reading, so the chart shows the label but has no reading for the unchosen kanji.
        var kanjiProfile = surnameProfile with { GivenName = candidateLabel, GivenReading = "" };
        // The layout has no entries and uses Fortune.未確定, because no real characters exist yet to
        // read yin-yang from.
        var inYou = new InYouLayout(System.Array.Empty<InYouKind>(), "（候補のため未確定）", Fortune.未確定,
            "命名候補（仮の画数組合せ）のため、実際の漢字・陰陽は未確定です。");

        return new SeimeiChart(
            Input: kanjiProfile,
            Profile: calc,
            SurnameCharacters: System.Array.Empty<Character>(),
            GivenCharacters: System.Array.Empty<Character>(),
            Grids: candidate.Grids,
            Sansai: candidate.Sansai,
            InYou: inYou,
            TotalStrokes: candidate.Grids.Total.Strokes,
            OverallFortune: candidate.Overall,
            Warnings: new[] { "命名候補（仮の画数組合せ）から作成した参考用の命式です。実際の漢字を決めたら、あらためて鑑定してください。" },
            MasterVersion: masterVersion);
    }

    /// <summary>命名候補から陰陽パターンを推定する（文字が未確定なので参考値）</summary>
    public static InYouLayout BuildInYouForCandidate(IReadOnlyList<Character> surnameCharacters, NamingCandidate candidate)
    {
        System.ArgumentNullException.ThrowIfNull(surnameCharacters);
        System.ArgumentNullException.ThrowIfNull(candidate);

        // Each stroke count becomes a Character with empty text and a manual stroke source, so the
        // given-name part of the pattern rests only on the candidate's strokes.
        var pseudoGiven = candidate.GivenStrokes
            .Select(s => new Character(string.Empty, string.Empty, s, StrokeSource.Manual, "命名候補（画数のみ確定・実際の漢字は未確定）"))
            .ToList();
        // The real surname characters come first, so BuildInYou's surname-tail/given-head switch
        // check compares the actual last surname character with the first pseudo character.
        return SeimeiCalculationEngine.BuildInYou(surnameCharacters, pseudoGiven);
    }
}
