/*
 * The first-run check: the probe's facts turned into pass/fail lines, and the AI mode this PC can
 * carry (the local light AI needs 8 GB of memory and 4 processors; below that, no AI).
 */
namespace FortuneKit.Diagnostics;

/// <summary>診断項目 1 つ。</summary>
public sealed record DiagnosticCheck(string Name, bool Passed, string Detail);

/// <summary>診断結果。Lines は画面に並べる行。</summary>
public sealed record DiagnosticsReport(IReadOnlyList<DiagnosticCheck> Checks, string RecommendedAiMode)
{
    public IReadOnlyList<string> Lines =>
        [.. Checks.Select(c => $"{(c.Passed ? "OK" : "要確認")}　{c.Name}: {c.Detail}"), $"推奨AIモード: {RecommendedAiMode}"];
}

public interface IDiagnosticsService
{
    DiagnosticsReport Run();
}

public sealed class DiagnosticsService(IEnvironmentProbe probe) : IDiagnosticsService
{
    public const string LocalAiMode = "ローカル軽量AI";
    public const string NoAiMode = "AIなし（AIを使わない整形のみ）";

    private const long GiB = 1024L * 1024 * 1024;

    public DiagnosticsReport Run()
    {
        var facts = probe.Probe();
        var memoryGiB = facts.TotalMemoryBytes / (double)GiB;
        var checks = new List<DiagnosticCheck>
        {
            new("OS", facts.Is64BitOperatingSystem, $"{facts.OsDescription}（{(facts.Is64BitOperatingSystem ? "64ビット" : "32ビット")}）"),
            new(".NET", true, facts.FrameworkDescription),
            new("CPU", facts.ProcessorCount >= 2, $"{facts.ProcessorCount} 論理プロセッサ"),
            new("メモリ", facts.TotalMemoryBytes >= 4 * GiB, $"{memoryGiB:0.0} GB"),
            new("空き容量", facts.FreeDiskBytes >= GiB, $"{facts.FreeDiskBytes / (double)GiB:0.0} GB"),
            new("データフォルダ", facts.DataFolderWritable, facts.DataFolderWritable ? $"書き込み可（{facts.DataFolder}）" : $"書き込めません（{facts.DataFolder}）"),
        };
        var aiMode = facts.Is64BitOperatingSystem && facts.TotalMemoryBytes >= 8 * GiB && facts.ProcessorCount >= 4
            ? LocalAiMode
            : NoAiMode;
        return new DiagnosticsReport(checks, aiMode);
    }
}

public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics)
{
    public DiagnosticsReport Execute() => diagnostics.Run();
}
