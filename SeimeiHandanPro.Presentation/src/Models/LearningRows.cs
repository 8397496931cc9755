namespace SeimeiHandanPro.Presentation.Models;

/// <summary>学習モードの段階解説 1 手順。</summary>
public sealed record LearningStepRow(int Index, string Title, string Rule, string Derivation, string Result);

/// <summary>学習コーナーの Q&amp;A 1 件。</summary>
public sealed record LearningFaqRow(string Question, string Answer);
