/*
 * Partial members of the shell view model that run the practice-side commands: booking
 * appointments and refreshing revenue, drafting result e-mails, exporting the current chart as
 * JSON, reading names in bulk from a CSV file and saving the user-defined rule set. They also
 * build the grounding text for the assistant and for social-post topics. Every command that reads
 * a result reads LastChart, so e-mail, export, prompts and post topics all reflect the most
 * recently computed reading. Use-case calls are awaited synchronously with
 * GetAwaiter().GetResult() and run on the calling thread. Failures become status text rather than
 * exceptions that leave the command.
 */
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using SeimeiHandanPro.Application.Readings;
using SeimeiHandanPro.Core.Domain;
using SeimeiHandanPro.Presentation.Models;
using CommunityToolkit.Mvvm.Input;
using SeimeiHandanPro.Rulesets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SeimeiHandanPro.Presentation.ViewModels;

public partial class ShellViewModel
{
    /// <summary>新規予約を台帳に登録します（登録後に売上集計を更新）。</summary>
    [RelayCommand]
    private void AddAppointment()
    {
        // TrialBlocked is checked before any input is parsed, so a blocked trial leaves every
        // input field untouched.
        if (TrialBlocked("予約・売上の登録")) return; // 期間限定試用のブロック
        // DateTime.TryParse uses the current culture, so the format in the message is a hint
        // rather than the only accepted form; on failure nothing is saved and the inputs stay as
        // typed.
        if (!DateTime.TryParse(NewAppointmentDate, out var when))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        // The parse result is discarded on purpose: a blank or non-numeric fee leaves fee at 0,
        // and the booking is still saved with a zero fee.
        _ = int.TryParse(NewAppointmentFee, out var fee);
        // The name falls back from the typed name to the selected customer's display name and then
        // to a fixed placeholder, so the request never gets an empty name.
        var name = !string.IsNullOrWhiteSpace(NewAppointmentName)
            ? NewAppointmentName.Trim()
            : (SelectedCustomer?.DisplayName ?? "新規予約");
        try
        {
            // new DateTimeOffset(when) takes the offset from the parsed value's Kind, which for a
            // local or unspecified parse is the machine's local offset.
            var dto = _createAppointment.ExecuteAsync(new CreateAppointmentRequest(
                name, new DateTimeOffset(when), fee, NewAppointmentTheme.Trim(), "予約", "")).GetAwaiter().GetResult();
            // Inserting at index 0 keeps the newest booking at the top of the list without
            // reloading it from the store.
            Appointments.Insert(0, dto);
            // Revenue is refreshed only after a successful save, so the monthly count and the
            // upcoming count include the new booking.
            RefreshRevenue();
            // Only the name is cleared; the date, fee and theme stay filled so that similar
            // bookings can be entered in a row.
            NewAppointmentName = "";
            StatusMessage = $"予約「{name}（{when:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (System.Exception ex)
        {
            StatusMessage = "予約の登録に失敗しました: " + ex.Message;
        }
    }

    /// <summary>DB初期化・予約一覧と売上集計を読み込みます。</summary>
    private void LoadPractice()
    {
        try
        {
            // Initialization must run before listing so that the appointment store exists; any
            // exception here skips both the list and the revenue refresh.
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            // Clearing first keeps a reload from duplicating entries; if listing then throws, the
            // list stays empty and the catch below swallows the error.
            Appointments.Clear();
            foreach (var a in _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult())
                Appointments.Add(a);
            RefreshRevenue();
        }
        catch
        {
            // DB未接続でも鑑定機能は動かす
        }
    }

    /// <summary>売上集計の表示を最新化し、あわせて月別売上（直近12ヶ月）の表も更新します。</summary>
    private void RefreshRevenue()
    {
        try
        {
            // Both the summary and the monthly table sit inside one try, so a failure in either
            // one replaces the summary with the unavailable message.
            var rev = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            // The N0 format adds group separators with no decimals (12345 shows as 12,345 in a
            // Japanese culture).
            RevenueSummaryText =
                $"今月 {rev.MonthCount} 件 / 今月売上 {rev.MonthRevenue:N0} 円　｜　" +
                $"通算 {rev.TotalCount} 件 / {rev.TotalRevenue:N0} 円　｜　" +
                $"今後の予約 {rev.UpcomingCount} 件";

            // The monthly table is rebuilt from scratch for 12 months on every refresh, so it
            // never keeps rows from an earlier call.
            MonthlyRevenue.Clear();
            foreach (var m in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
                MonthlyRevenue.Add(m);
        }
        catch
        {
            // The monthly table is not cleared here, so on failure it keeps whatever rows it held
            // before.
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }

    /// <summary>鑑定書送付用メールの下書きを生成します（送信はしない・下書きのみ）。</summary>
    [RelayCommand]
    private void GenerateMailDraft()
    {
        if (TrialBlocked("AI下書き生成")) return; // 期間限定試用のブロック
        // The draft depends entirely on LastChart; without one, only the hint text is shown and
        // StatusMessage stays unchanged.
        if (LastChart is null)
        {
            MailDraftText = "鑑定実行後に下書きを生成できます。";
            return;
        }

        var name = LastChart.Input.DisplayName;
        // A blank brand name is replaced with a generic service label, so the thank-you sentence
        // always reads complete.
        var brand = string.IsNullOrWhiteSpace(BrandName) ? "姓名判断 鑑定" : BrandName;
        var g = LastChart.Grids;

        // The practitioner name and contact lines are added only when non-blank, so an empty field
        // leaves no stray blank line at the end. The summary section takes whatever FirstLines
        // returns for PreviewText with a count of 4.
        var draft =
            $"{name} 様\n\n" +
            $"この度は{brand}をご利用いただきありがとうございます。\n" +
            $"ご依頼の鑑定（テーマ: {IntakeThemeText}）の結果をお送りします。\n\n" +
            $"■ 五格の骨格\n" +
            $"天格 {g.Heaven.Strokes}・人格 {g.Person.Strokes}（{g.Person.Fortune}）・地格 {g.Earth.Strokes}・外格 {g.Outer.Strokes}・総格 {g.Total.Strokes}（{g.Total.Fortune}）\n" +
            $"三才 {LastChart.Sansai.Pattern}（{LastChart.Sansai.Fortune}）／陰陽 {LastChart.InYou.Pattern}（{LastChart.InYou.Fortune}）\n\n" +
            $"■ 所見の要約\n{FirstLines(PreviewText, 4)}\n\n" +
            $"詳しい鑑定書（PDF）を添付しております。ご不明点はお気軽にご返信ください。\n\n" +
            $"{(string.IsNullOrWhiteSpace(PractitionerName) ? "" : PractitionerName + "\n")}" +
            $"{(string.IsNullOrWhiteSpace(PractitionerContact) ? "" : PractitionerContact + "\n")}";

        MailDraftText = draft;
        StatusMessage = "鑑定書メールの下書きを生成しました（本文をコピーしてご利用ください）。";
    }

    /// <summary>現在の鑑定結果をJSON形式でエクスポート（書類整理・責任保存用）。</summary>
    [RelayCommand]
    private void ExportChartJson()
    {
        if (TrialBlocked("鑑定結果のエクスポート")) return; // 期間限定試用のブロック
        if (LastChart is null)
        {
            JsonExportStatus = "鑑定実行後にエクスポートできます。";
            return;
        }
        try
        {
            // Exports always go to a fixed subfolder under the user's Documents folder;
            // CreateDirectory does nothing if the folder already exists.
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "SeimeiHandanPro", "Exports");
            Directory.CreateDirectory(dir);
            // Splitting on invalid file-name characters and joining with underscores replaces each
            // such character, so a display name of "A/B" becomes "A_B".
            var safeName = string.Join("_", LastChart.Input.DisplayName.Split(Path.GetInvalidFileNameChars()));
            // The second-resolution timestamp lets repeated exports of the same name sit side by
            // side; two exports within the same second would target the same file.
            var file = Path.Combine(dir, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.json");

            // This anonymous type fixes the JSON shape. With no naming policy set, the property
            // names are written exactly as declared here. The enums are written through ToString,
            // so the file holds their names rather than their numbers.
            var payload = new
            {
                DisplayName = LastChart.Input.DisplayName,
                Surname = LastChart.Input.Surname,
                GivenName = LastChart.Input.GivenName,
                SurnameReading = LastChart.Input.SurnameReading,
                GivenReading = LastChart.Input.GivenReading,
                RuleSet = SelectedRuleSetName,
                RuleSetSignature = LastChart.Profile.RulesetSignature,
                Grids = LastChart.Grids.All.Select(g => new
                {
                    Kind = g.KindName, Strokes = g.Strokes, LookupNumber = g.LookupNumber,
                    Fortune = g.Fortune.ToString(), Element = SeimeiCodes.Kanji(g.Element),
                    InYou = g.InYou.ToString(), Meaning = g.Meaning,
                }),
                Sansai = new { Pattern = LastChart.Sansai.Pattern, Fortune = LastChart.Sansai.Fortune.ToString() },
                InYou = new { Pattern = LastChart.InYou.Pattern, Fortune = LastChart.InYou.Fortune.ToString() },
                Overall = LastChart.OverallFortune.ToString(),
                TotalStrokes = LastChart.TotalStrokes,
                Characters = LastChart.AllCharacters.Select(c => new
                {
                    InputGlyph = c.InputGlyph, Glyph = c.Glyph, Strokes = c.Strokes, Source = c.Source.ToString(), SourceNote = c.SourceNote,
                }),
                Warnings = LastChart.Warnings,
            };
            // WriteAllText overwrites an existing file at the same path; an I/O error here goes to
            // JsonExportStatus rather than StatusMessage.
            File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(payload,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));

            JsonExportStatus = $"JSONを書き出しました:\n{file}";
            StatusMessage = "鑑定結果JSONをエクスポートしました。";
        }
        catch (Exception ex)
        {
            JsonExportStatus = $"エクスポートに失敗しました: {ex.Message}";
        }
    }

    /// <summary>CSVファイルから姓名を一括鑑定します。CSV: 姓,名,姓ふりがな,名ふりがな（ヘッダ行は読み飛ばし）。</summary>
    [RelayCommand]
    private void RunBatchReading()
    {
        if (TrialBlocked("CSV一括鑑定")) return; // 期間限定試用のブロック
        BatchResults.Clear();
        // Surrounding quotes are stripped, so a path pasted with quotes around it still resolves.
        var path = BatchCsvPath.Trim().Trim('"');
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            BatchStatus = "CSVファイルのパスが正しくありません。姓,名,姓ふりがな,名ふりがな のCSVを指定してください。";
            return;
        }
        try
        {
            var lines = File.ReadAllLines(path);
            int ok = 0, attempted = 0;
            foreach (var rawLine in lines)
            {
                // Each line is split on every comma with no quote handling, so a quoted field that
                // contains a comma is cut into extra columns.
                var cols = rawLine.Split(',');
                // Lines with fewer than two columns, blank lines included, are skipped without
                // being counted.
                if (cols.Length < 2) continue;
                // ヘッダ行（姓/氏名 などが1列目）は読み飛ばし
                if (cols[0].Trim() is "姓" or "氏名" or "name") continue;
                // attempted counts every data row that is tried, and ok counts the successes, so the
                // failures are attempted − ok. For example, 5 rows with 1 exception report 5, 4 and 1.
                attempted++;
                var surname = cols[0].Trim();
                var givenName = cols.Length > 1 ? cols[1].Trim() : "";
                var surnameReading = cols.Length > 2 ? cols[2].Trim() : "";
                var givenReading = cols.Length > 3 ? cols[3].Trim() : "";
                try
                {
                    // Every row uses the currently selected rule set and the fixed theme "総合", so
                    // changing the selection between runs changes every result.
                    var chart = _executeReading.ComputeChart(new ReadingRequest(
                        surname, givenName, surnameReading, givenReading, SelectedRuleSetId, "総合"));
                    BatchResults.Add(new BatchReadingRow(
                        DisplayName: (surname + " " + givenName).Trim(),
                        Person: $"{chart.Grids.Person.Strokes}（{chart.Grids.Person.Fortune}）",
                        Total: $"{chart.Grids.Total.Strokes}（{chart.Grids.Total.Fortune}）",
                        Overall: chart.OverallFortune.ToString(),
                        Error: chart.HasUnknownCharacters ? "未登録の漢字あり" : ""));
                    ok++;
                }
                catch (Exception ex)
                {
                    // A failing row still produces a result row whose note holds the exception
                    // message, so a single bad name never stops the batch.
                    BatchResults.Add(new BatchReadingRow((surname + " " + givenName).Trim(), "", "", "", ex.Message));
                }
            }
            // The outer catch covers only reading the file; per-row errors were already handled
            // above.
            BatchStatus = $"{attempted} 件中 {ok} 件を計算しました（失敗 {attempted - ok} 件）。";
            StatusMessage = "CSV一括鑑定を実行しました。";
        }
        catch (Exception ex)
        {
            BatchStatus = $"一括鑑定でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>ユーザー定義流派を保存ファイルから読み込みます（未保存ならベース流派の値）。</summary>
    private void LoadUserRuleSet()
    {
        // The profile falls back from the saved user profile to the first catalog profile and then
        // to a built-in default, so p is never null.
        var p = _userRuleSetStore.Load()
                ?? _ruleSetCatalog.GetAll().FirstOrDefault()?.Profile
                ?? new CalculationProfile("SEIMEI_KUMAZAKI", "熊崎式（標準）",
                    GlyphStyleMode.Kyujitai, RadicalStrokeMode.KangxiIndependent, ReisuMode.Enabled,
                    GaikakuMode.TotalMinusPerson, Kikkyo81Mode.Standard);
        // Only four axes are copied into the editor; the 81-entry fortune mode is not exposed.
        UserGlyphStyle = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.GlyphStyle, p.GlyphStyle);
        UserRadicalStroke = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.RadicalStroke, p.RadicalStroke);
        UserReisu = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Reisu, p.Reisu);
        UserGaikaku = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Gaikaku, p.Gaikaku);
    }

    /// <summary>設定パターンをJSONで保存し、選択中なら次の鑑定から即反映します。</summary>
    [RelayCommand]
    private void SaveUserRuleSet()
    {
        if (TrialBlocked("ユーザー定義流派の保存")) return; // 期間限定試用のブロック
        // The id must match the one compared below, or a saved profile would never trigger a
        // recompute. Kikkyo81Mode is always set to Standard here.
        var profile = new CalculationProfile(
            "SEIMEI_USER_DEFINED", "ユーザー定義",
            RuleSetAxisLabels.Parse<GlyphStyleMode>(RuleSetAxisLabels.GlyphStyle, UserGlyphStyle),
            RuleSetAxisLabels.Parse<RadicalStrokeMode>(RuleSetAxisLabels.RadicalStroke, UserRadicalStroke),
            RuleSetAxisLabels.Parse<ReisuMode>(RuleSetAxisLabels.Reisu, UserReisu),
            RuleSetAxisLabels.Parse<GaikakuMode>(RuleSetAxisLabels.Gaikaku, UserGaikaku),
            Kikkyo81Mode.Standard);
        _userRuleSetStore.Save(profile);
        UserRuleSetStatus = $"ユーザー定義流派を保存しました（{DateTime.Now:HH:mm}）。鑑定で『ユーザー定義』を選ぶと反映されます。";
        StatusMessage = "ユーザー定義流派を保存しました。";
        // RecomputeChart runs only when the user-defined set is the selected one; otherwise the
        // saved profile first takes effect when that set is selected.
        if (SelectedRuleSetId == "SEIMEI_USER_DEFINED")
            RecomputeChart();
    }

    /// <summary>
    /// Builds the prompt in a fixed order: role, mode instructions, wording rules, calculation
    /// summary, guide, glossary, learning Q&amp;A, current chart and, when a chart exists, the
    /// derivation. Each optional section is left out entirely when its selection is empty.
    /// </summary>
    protected override string BuildAssistantSystemPrompt(string question)
    {
        // この質問に関係する機能のガイド・用語だけを根拠にする。
        // 共通部（接地規律・計算ルール）＋ この質問の【関連ガイド】【関連用語】＋ 今の鑑定 ＋ 今回の導出手順 で構成する。
        var sb = new StringBuilder();
        sb.AppendLine("あなたは姓名判断鑑定ソフト『姓名判断プロ鑑定ソフト』に組み込まれた、親切な日本語アシスタントです。");
        // Learning mode changes only the answer-style instructions; the sections below are
        // selected the same way in both modes.
        if (IsLearningMode)
        {
            sb.AppendLine("【学習モード（教えてモード）】初学者にも分かるように、根拠（式・熊崎式のルール）を示しながら、計算の手順を段階的に教えてください。");
            sb.AppendLine("『なぜこの画数・五格・三才・陰陽になるのか』を、下の【計算ルール】と【今回の導出手順】の実際の数値に沿って、噛み砕いて順を追って説明してください（目安4〜8文・箇条書き可）。");
        }
        else
        {
            sb.AppendLine("下の【計算ルール】【ガイド】【用語辞典】【今の鑑定】【今回の導出手順】に書かれた範囲だけを根拠に、質問に直接関係することだけを簡潔に（目安2〜4文）答えてください。");
        }
        sb.AppendLine("質問と関係のない機能の説明を混ぜないこと。根拠に無いことは推測せず、『鑑定結果の画面をご確認ください』『販売者へお問い合わせください』と案内すること。");
        sb.AppendLine("画数・格の数値は下の【今の鑑定】【今回の導出手順】の確定値だけを使い、新しい画数を勝手に作らないこと。");
        sb.AppendLine("新しい運勢の予言や断定はしないこと。占いの最終的な判断はアプリの計算結果が正です。敬体で答えること。");
        sb.AppendLine("用語は標準的な日本語の姓名判断用語だけを使うこと。中国語簡体字（阴阳・五格 等の簡体字表記）や誤記（気格・氣格 等）を使わず、必ず『陰陽・人格・天格・地格・外格・総格・五格・三才・霊数・画数』と日本語の正しい表記で書くこと。ただし画数・格の数値や吉凶などの事実は、下の接地情報のとおり正確に書くこと。");
        sb.AppendLine();
        sb.AppendLine("【計算ルール（熊崎式の要約）】");
        sb.AppendLine(KumazakiRuleSummary);
        sb.AppendLine();

        // SelectRelevantFaq always returns at least its two fallback entries, so the guide section
        // is never empty.
        var faq = SelectRelevantFaq(question);
        if (faq.Count > 0)
        {
            sb.AppendLine("【ガイド（アプリの使い方）】");
            foreach (var f in faq) sb.AppendLine("・" + f);
            sb.AppendLine();
        }

        var glossary = SelectRelevantGlossary(question);
        if (glossary.Count > 0)
        {
            sb.AppendLine("【用語辞典】");
            foreach (var (label, value) in glossary) sb.AppendLine($"・{label}：{value}");
            sb.AppendLine();
        }

        // Learning Q&A is selected even outside learning mode, so a question that matches it adds
        // those entries to the prompt in either mode.
        var learningFaq = SelectRelevantLearningFaq(question);
        if (learningFaq.Count > 0)
        {
            sb.AppendLine("【学習Q&A（根拠の解説）】");
            foreach (var (q, a) in learningFaq) sb.AppendLine($"・Q.{q} → {a}");
            sb.AppendLine();
        }

        sb.AppendLine("【今の鑑定(表示中の鑑定結果)】");
        sb.AppendLine(CurrentChartSummaryForAi());
        sb.AppendLine();

        // The derivation needs an actual chart; without one, the summary above already carries the
        // "not yet computed" text.
        if (LastChart is not null)
        {
            sb.AppendLine("【今回の導出手順（この鑑定の実値での計算過程）】");
            sb.AppendLine(SeimeiHandanPro.Application.Learning.CalculationExplainer.ToGroundingText(LastChart));
        }

        return sb.ToString();
    }

    /// <summary>
    /// 占いSNS投稿で表示中の鑑定を話題にするための素材。
    /// 流派・人格・総格・三才・陰陽・総合運を並べる（地格・天格・外格は使わない）。鑑定が無ければ null。
    /// </summary>
    protected override string? BuildSocialPostTopicSummary()
    {
        // Returns null when no reading has been computed.
        var c = LastChart;
        if (c is null) return null;

        var sb = new StringBuilder();
        sb.Append($"姓名判断（{c.Profile.DisplayName}）の鑑定結果です。");
        sb.Append($"人格{c.Grids.Person.Strokes}画（{c.Grids.Person.Fortune}）・総格{c.Grids.Total.Strokes}画（{c.Grids.Total.Fortune}）。");
        sb.Append($"三才は{c.Sansai.Pattern}（{c.Sansai.Fortune}）、陰陽は{c.InYou.Pattern}（{c.InYou.Fortune}）。");
        sb.Append($"総合運は「{c.OverallFortune}」です。");
        return sb.ToString();
    }

    /// <summary>占いSNS投稿に添えるハッシュタグの候補。</summary>
    protected override IReadOnlyList<string> SocialPostHashtagSeeds => ["#姓名判断", "#占い", "#開運", "#名前占い"];

    /// <summary>
    /// 投稿文に載せない語。入力欄の表示名・姓・名と、選択中のお客様の表示名を加える。
    /// </summary>
    protected override IReadOnlyList<string> SocialPostForbiddenTerms
    {
        get
        {
            // A new list is built on every get, so it always reflects the current intake fields
            // and selected customer.
            var terms = new List<string>();
            void add(string? s)
            {
                if (!string.IsNullOrWhiteSpace(s)) terms.Add(s.Replace(" ", "").Replace("　", ""));
            }
            add(IntakeDisplayName);
            add(IntakeSurname);
            add(IntakeGivenName);
            add(SelectedCustomer?.DisplayName);
            return terms;
        }
    }

    /// <summary>学習モードで、この質問に関係する「なぜその結果になるか」のQ&Aを最大3件選ぶ（質問とQ&Aの両方に含まれるキーワードの数で順位付け。一致が無ければ、計算の成立を尋ねるらしい質問には既定セットを返す）。</summary>
    private static List<(string q, string a)> SelectRelevantLearningFaq(string question)
    {
        // Hits counts the keywords found in both the question and the entry's question. An entry
        // that shares two keywords ranks above one that shares one, and OrderByDescending is
        // stable, so ties keep catalog order.
        var matched = MasterCatalog.LearningFaq
            .Select(e => (e.Question, e.Answer, Hits: LearningKeywords.Count(k => question.Contains(k, StringComparison.Ordinal) && e.Question.Contains(k, StringComparison.Ordinal))))
            .Where(x => x.Hits > 0)
            .OrderByDescending(x => x.Hits)
            .Take(3)
            .Select(x => (x.Question, x.Answer))
            .ToList();
        // 「なぜそうなる」「手順」など計算の成立を尋ねる質問で直接一致が無いときは、計算順序・部首独立・霊数の
        // 既定セットを渡す。
        if (matched.Count == 0 &&
            (question.Contains("なぜ", StringComparison.Ordinal) || question.Contains("どうして", StringComparison.Ordinal) ||
             question.Contains("教えて", StringComparison.Ordinal) || question.Contains("手順", StringComparison.Ordinal) ||
             question.Contains("理由", StringComparison.Ordinal)))
        {
            // The fallback takes the first three entries whose question mentions any of the three
            // topics, in catalog order.
            matched = MasterCatalog.LearningFaq
                .Where(e => e.Question.Contains("部首独立") || e.Question.Contains("霊数") || e.Question.Contains("手順"))
                .Take(3).Select(e => (e.Question, e.Answer)).ToList();
        }
        return matched;
    }

    /// <summary>この質問に関係するガイド（FAQ・複数ワードのルール表から選ぶ）。</summary>
    private static List<string> SelectRelevantFaq(string question)
    {
        // Score is the number of an entry's keywords that appear in the question; at most the top
        // two answers are kept.
        var selected = MasterCatalog.Faq
            .Select(e => (e.Answer, Score: e.Tags.Count(k => question.Contains(k, StringComparison.Ordinal))))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Take(2)
            .Select(x => x.Answer)
            .ToList();
        // The fallback indexes entries 0 and 6 directly, so it throws when the catalog holds fewer
        // than seven entries.
        if (selected.Count == 0)
            selected = new List<string> { MasterCatalog.Faq[0].Answer, MasterCatalog.Faq[6].Answer };
        return selected;
    }

    /// <summary>この質問に関係する用語辞典の項目（用語名がそのまま登場するもの。無ければ中核の語）。</summary>
    private static List<(string label, string value)> SelectRelevantGlossary(string question)
    {
        // A direct label match is not capped, so a question that names many terms brings in all of
        // them.
        var byLabel = MasterCatalog.Glossary
            .Where(g => question.Contains(g.Label, StringComparison.Ordinal))
            .Select(g => (g.Label, g.Value))
            .ToList();
        // When no label matches, entries whose label contains a core term are used instead, capped
        // at 8.
        if (byLabel.Count == 0)
        {
            // 用語名では絞れないときは、鑑定ルールに直結する中核の語に絞る（参考文献の語を無差別に積まない）
            byLabel = MasterCatalog.Glossary
                .Where(g => CoreGlossaryTerms.Any(t => g.Label.Contains(t, StringComparison.Ordinal)))
                .Select(g => (g.Label, g.Value))
                .Take(8)
                .ToList();
        }
        return byLabel;
    }

    private string CurrentChartSummaryForAi()
    {
        // The same text goes into the prompt whether or not a chart exists; without a chart, it
        // tells the model where the reading is made.
        var c = LastChart;
        if (c is null)
            return "まだ鑑定が実行されていません。『鑑定実行』画面で姓・名・ふりがなを入力して鑑定すると、ここに五格が入ります。";

        var sb = new StringBuilder();
        sb.AppendLine($"対象: {c.Input.DisplayName} 様／流派: {c.Profile.DisplayName}");
        // A character with an empty Glyph is shown by its input glyph, so unconverted characters
        // still appear with their stroke count.
        sb.AppendLine($"姓の各字: {string.Join("・", c.SurnameCharacters.Select(ch => $"{(string.IsNullOrEmpty(ch.Glyph) ? ch.InputGlyph : ch.Glyph)}{ch.Strokes}画"))}");
        sb.AppendLine($"名の各字: {string.Join("・", c.GivenCharacters.Select(ch => $"{(string.IsNullOrEmpty(ch.Glyph) ? ch.InputGlyph : ch.Glyph)}{ch.Strokes}画"))}");
        sb.AppendLine($"天格 {c.Grids.Heaven.Strokes}画（{c.Grids.Heaven.Fortune}）・人格 {c.Grids.Person.Strokes}画（{c.Grids.Person.Fortune}）・地格 {c.Grids.Earth.Strokes}画（{c.Grids.Earth.Fortune}）・外格 {c.Grids.Outer.Strokes}画（{c.Grids.Outer.Fortune}）・総格 {c.Grids.Total.Strokes}画（{c.Grids.Total.Fortune}）");
        // The breakdown needs at least one character on each side. It prints the last surname
        // character and the first given character (for example 田 with 5 strokes and 太 with 4),
        // then the chart's own Person value.
        if (c.SurnameCharacters.Count > 0 && c.GivenCharacters.Count > 0)
        {
            var lastSn = c.SurnameCharacters[c.SurnameCharacters.Count - 1];
            var firstGn = c.GivenCharacters[0];
            var lastGlyph = string.IsNullOrEmpty(lastSn.Glyph) ? lastSn.InputGlyph : lastSn.Glyph;
            var firstGlyph = string.IsNullOrEmpty(firstGn.Glyph) ? firstGn.InputGlyph : firstGn.Glyph;
            sb.AppendLine($"人格の内訳: 姓の末字「{lastGlyph}」{lastSn.Strokes}画 ＋ 名の頭字「{firstGlyph}」{firstGn.Strokes}画 ＝ {c.Grids.Person.Strokes}画");
        }
        sb.AppendLine($"三才 {c.Sansai.Pattern}（{c.Sansai.Fortune}）／陰陽 {c.InYou.Pattern}（{c.InYou.Fortune}）／総合 {c.OverallFortune}");
        sb.AppendLine("※上記の画数・格の数値は計算済みの確定値です。これ以外の画数を新たに作り出さないでください。");
        // This note appears only when the chart reports unknown characters, pointing the assistant
        // to the manual stroke panel.
        if (c.HasUnknownCharacters)
            sb.AppendLine("※未登録の漢字があります（画数確認パネルで手動画数の指定を案内してください）。");
        return sb.ToString();
    }
}
