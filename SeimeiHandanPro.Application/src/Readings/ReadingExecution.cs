/*
 * One reading from the intake to the text: the request names the person, the rule set and the
 * theme; the use case looks up the rule set, calculates the chart with the engine and has the
 * reading-text generator write the text for the theme.
 */
using FortuneKit.Domain;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Core.Services;
using SeimeiHandanPro.Rulesets;

namespace SeimeiHandanPro.Application.Readings;

/// <summary>鑑定 1 件の入力（氏名・読み・流派・テーマ・生年月日・性別・画数の手動指定）。</summary>
public sealed record ReadingRequest(
    string Surname,
    string GivenName,
    string SurnameReading,
    string GivenReading,
    string? RuleSetId,
    string Theme,
    DateOnly? BirthDate = null,
    Gender Gender = default,
    IReadOnlyDictionary<string, int>? StrokeOverrides = null);

/// <summary>鑑定の結果（命式と鑑定文）。</summary>
public sealed record ReadingExecutionResult(SeimeiChart Chart, string ReadingText);

/// <summary>命式から鑑定文を書く。</summary>
public interface IProfessionalReadingTextGenerator
{
    string Generate(SeimeiChart chart, string theme);
}

/// <summary>2 人の命式と相性結果から相性鑑定文を書く。</summary>
public interface ICompatibilityReadingTextGenerator
{
    string Generate(SeimeiChart chartA, SeimeiChart chartB, SeimeiCompatibilityResult result);
}

/// <summary>鑑定を実行する（流派の解決 → 命式の計算 → 鑑定文）。</summary>
public sealed class ExecuteReadingUseCase
{
    private readonly ISeimeiCalculationEngine _engine;
    private readonly IRuleSetCatalog _catalog;
    private readonly IProfessionalReadingTextGenerator _generator;

    public ExecuteReadingUseCase(
        ISeimeiCalculationEngine engine,
        IRuleSetCatalog catalog,
        IProfessionalReadingTextGenerator generator)
    {
        _engine = engine;
        _catalog = catalog;
        _generator = generator;
    }

    /// <summary>命式だけを計算する（未知の流派 ID は例外）。</summary>
    public SeimeiChart ComputeChart(ReadingRequest request)
    {
        var ruleSet = _catalog.GetRequired(request.RuleSetId);
        var profile = new NameProfile(
            request.Surname,
            request.GivenName,
            request.SurnameReading,
            request.GivenReading,
            request.BirthDate,
            request.Gender,
            request.StrokeOverrides);
        return _engine.Calculate(profile, ruleSet.Profile);
    }

    /// <summary>命式を計算し、テーマの鑑定文を添えて返す。</summary>
    public ReadingExecutionResult Execute(ReadingRequest request)
    {
        var chart = ComputeChart(request);
        return new ReadingExecutionResult(chart, _generator.Generate(chart, request.Theme));
    }
}
