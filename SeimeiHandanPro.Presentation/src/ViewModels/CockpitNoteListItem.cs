using System;

namespace SeimeiHandanPro.Presentation.ViewModels;

/// <summary>保存済みメモ一覧の1行（保存日時・テーマ・経過秒数・本文・表示用テキスト）。</summary>
public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
