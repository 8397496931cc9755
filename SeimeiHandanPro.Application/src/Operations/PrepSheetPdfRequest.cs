/*
 * Carries one day's appointments, an output folder, and an optional profile, trial flag and theme
 * id for prep-sheet PDF output.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
