using System.Collections.Generic;
using FortuneKit.Application.Operations;

namespace SeimeiHandanPro.Application.Operations;

/// <summary>手順1件のDTO（講師キットPDF用）。</summary>
public sealed record LecturerKitStepDto(
    string No,
    string Title,
    string Rule,
    string Derivation,
    string Result,
    bool IsMasked);

/// <summary>クイズ選択肢DTO。</summary>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>クイズ問題DTO。</summary>
public sealed record LecturerKitQuizDto(
    string No,
    string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices,
    string AnswerText,
    string Explanation);

/// <summary>FAQ項目DTO。</summary>
public sealed record LecturerKitFaqDto(string Question, string Answer);

/// <summary>講師キットPDF生成要求。</summary>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    string SampleName,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitStepDto> Steps,
    IReadOnlyList<LecturerKitFaqDto> Faq,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
