/*
 * Maps the 214 Kangxi radical numbers to a glyph, a kana reading and a stroke count. The entries
 * sit in one array in number order. At type initialization a dictionary keyed by Number is built
 * from that array. The public members expose the ordered array and a nullable lookup through that
 * dictionary, and both views hand out the same record instances, so nothing is copied per call.
 */
namespace SeimeiHandanPro.Core.Masters;

/// <summary>
/// 康熙字典部首214部のマスタ（部首番号 1..214）。
/// 本クラスは部首番号から字形・読み・画数への「マッピング」のみを担う。
/// </summary>
public static class RadicalNameTable
{
    /// <summary>部首番号順の一覧。</summary>
    private static readonly RadicalEntry[] _entries =
    [
        new(1, "一", "いち", 1),
        new(2, "丨", "ぼう", 1),
        new(3, "丶", "てん", 1),
        new(4, "丿", "の", 1),
        new(5, "乙", "おつ", 1),
        new(6, "亅", "はねぼう", 1),
        new(7, "二", "に", 2),
        new(8, "亠", "なべぶた", 2),
        new(9, "人", "ひと", 2),
        new(10, "儿", "ひとあし", 2),
        new(11, "入", "いる", 2),
        new(12, "八", "はち", 2),
        new(13, "冂", "けいがまえ", 2),
        new(14, "冖", "わかんむり", 2),
        new(15, "冫", "にすい", 2),
        new(16, "几", "つくえ", 2),
        new(17, "凵", "うけばこ", 2),
        new(18, "刀", "かたな", 2),
        new(19, "力", "ちから", 2),
        new(20, "勹", "つつみがまえ", 2),
        new(21, "匕", "さじ", 2),
        new(22, "匚", "はこがまえ", 2),
        new(23, "匸", "かくしがまえ", 2),
        new(24, "十", "じゅう", 2),
        new(25, "卜", "ぼく", 2),
        new(26, "卩", "ふしづくり", 2),
        new(27, "厂", "がんだれ", 2),
        new(28, "厶", "む", 2),
        new(29, "又", "また", 2),
        new(30, "口", "くち", 3),
        new(31, "囗", "くにがまえ", 3),
        new(32, "土", "つち", 3),
        new(33, "士", "さむらい", 3),
        new(34, "夂", "ふゆがしら", 3),
        new(35, "夊", "すいにょう", 3),
        new(36, "夕", "ゆうべ", 3),
        new(37, "大", "だい", 3),
        new(38, "女", "おんな", 3),
        new(39, "子", "こ", 3),
        new(40, "宀", "うかんむり", 3),
        new(41, "寸", "すん", 3),
        new(42, "小", "しょう", 3),
        new(43, "尢", "まげあし", 3),
        new(44, "尸", "しかばね", 3),
        new(45, "屮", "てつ", 3),
        new(46, "山", "やま", 3),
        new(47, "巛", "まがりがわ", 3),
        new(48, "工", "たくみ", 3),
        new(49, "己", "おのれ", 3),
        new(50, "巾", "はば", 3),
        new(51, "干", "かん", 3),
        new(52, "幺", "いとがしら", 3),
        new(53, "广", "まだれ", 3),
        new(54, "廴", "えんにょう", 3),
        new(55, "廾", "にじゅうあし", 3),
        new(56, "弋", "しきがまえ", 3),
        new(57, "弓", "ゆみ", 3),
        new(58, "彐", "けいがしら", 3),
        new(59, "彡", "さんづくり", 3),
        new(60, "彳", "ぎょうにんべん", 3),
        new(61, "心", "こころ", 4),
        new(62, "戈", "ほこ", 4),
        new(63, "戸", "とびらのと", 4),
        new(64, "手", "て", 4),
        new(65, "支", "しにょう", 4),
        new(66, "攴", "ぼくづくり", 4),
        new(67, "文", "ぶん", 4),
        new(68, "斗", "とます", 4),
        new(69, "斤", "おの", 4),
        new(70, "方", "ほう", 4),
        new(71, "无", "むにょう", 4),
        new(72, "日", "ひ", 4),
        new(73, "曰", "いわく", 4),
        new(74, "月", "つき", 4),
        new(75, "木", "き", 4),
        new(76, "欠", "あくび", 4),
        new(77, "止", "とめる", 4),
        new(78, "歹", "がつへん", 4),
        new(79, "殳", "ほこづくり", 4),
        new(80, "毋", "なかれ", 4),
        new(81, "比", "ならびひ", 4),
        new(82, "毛", "け", 4),
        new(83, "氏", "うじ", 4),
        new(84, "气", "きがまえ", 4),
        new(85, "水", "みず", 4),
        new(86, "火", "ひ", 4),
        new(87, "爪", "つめ", 4),
        new(88, "父", "ちち", 4),
        new(89, "爻", "こう", 4),
        new(90, "爿", "しょうへん", 4),
        new(91, "片", "かた", 4),
        new(92, "牙", "きば", 4),
        new(93, "牛", "うし", 4),
        new(94, "犬", "いぬ", 4),
        new(95, "玄", "げん", 5),
        new(96, "玉", "たま", 5),
        new(97, "瓜", "うり", 5),
        new(98, "瓦", "かわら", 5),
        new(99, "甘", "あまい", 5),
        new(100, "生", "うまれる", 5),
        new(101, "用", "もちいる", 5),
        new(102, "田", "た", 5),
        new(103, "疋", "ひき", 5),
        new(104, "疒", "やまいだれ", 5),
        new(105, "癶", "はつがしら", 5),
        new(106, "白", "しろ", 5),
        new(107, "皮", "けがわ", 5),
        new(108, "皿", "さら", 5),
        new(109, "目", "め", 5),
        new(110, "矛", "ほこ", 5),
        new(111, "矢", "や", 5),
        new(112, "石", "いし", 5),
        new(113, "示", "しめす", 5),
        new(114, "禸", "ぐうのあし", 5),
        new(115, "禾", "のぎ", 5),
        new(116, "穴", "あな", 5),
        new(117, "立", "たつ", 5),
        new(118, "竹", "たけ", 6),
        new(119, "米", "こめ", 6),
        new(120, "糸", "いと", 6),
        new(121, "缶", "ほとぎ", 6),
        new(122, "网", "あみがしら", 6),
        new(123, "羊", "ひつじ", 6),
        new(124, "羽", "はね", 6),
        new(125, "老", "おい", 6),
        new(126, "而", "しかして", 6),
        new(127, "耒", "らいすき", 6),
        new(128, "耳", "みみ", 6),
        new(129, "聿", "ふでづくり", 6),
        new(130, "肉", "にく", 6),
        new(131, "臣", "しん", 6),
        new(132, "自", "みずから", 6),
        new(133, "至", "いたる", 6),
        new(134, "臼", "うす", 6),
        new(135, "舌", "した", 6),
        new(136, "舛", "まいあし", 6),
        new(137, "舟", "ふね", 6),
        new(138, "艮", "こん", 6),
        new(139, "色", "いろ", 6),
        new(140, "艸", "くさ", 6),
        new(141, "虍", "とらかんむり", 6),
        new(142, "虫", "むし", 6),
        new(143, "血", "ち", 6),
        new(144, "行", "ぎょう", 6),
        new(145, "衣", "ころも", 6),
        new(146, "襾", "おおいかんむり", 6),
        new(147, "見", "みる", 7),
        new(148, "角", "つの", 7),
        new(149, "言", "げん", 7),
        new(150, "谷", "たに", 7),
        new(151, "豆", "まめ", 7),
        new(152, "豕", "いのこ", 7),
        new(153, "豸", "むじなへん", 7),
        new(154, "貝", "かい", 7),
        new(155, "赤", "あか", 7),
        new(156, "走", "はしる", 7),
        new(157, "足", "あし", 7),
        new(158, "身", "み", 7),
        new(159, "車", "くるま", 7),
        new(160, "辛", "からい", 7),
        new(161, "辰", "しんのたつ", 7),
        new(162, "辵", "しんにょう", 7),
        new(163, "邑", "むら", 7),
        new(164, "酉", "とり", 7),
        new(165, "釆", "のごめ", 7),
        new(166, "里", "さと", 7),
        new(167, "金", "かね", 8),
        new(168, "長", "ながい", 8),
        new(169, "門", "もん", 8),
        new(170, "阜", "おか", 8),
        new(171, "隶", "れいづくり", 8),
        new(172, "隹", "ふるとり", 8),
        new(173, "雨", "あめ", 8),
        new(174, "青", "あお", 8),
        new(175, "非", "あらず", 8),
        new(176, "面", "めん", 9),
        new(177, "革", "かわ", 9),
        new(178, "韋", "なめしがわ", 9),
        new(179, "韭", "にら", 9),
        new(180, "音", "おと", 9),
        new(181, "頁", "おおがい", 9),
        new(182, "風", "かぜ", 9),
        new(183, "飛", "とぶ", 9),
        new(184, "食", "しょく", 9),
        new(185, "首", "くび", 9),
        new(186, "香", "かおり", 9),
        new(187, "馬", "うま", 10),
        new(188, "骨", "ほね", 10),
        new(189, "高", "たかい", 10),
        new(190, "髟", "かみがしら", 10),
        new(191, "鬥", "とうがまえ", 10),
        new(192, "鬯", "ちょう", 10),
        new(193, "鬲", "かなえ", 10),
        new(194, "鬼", "おに", 10),
        new(195, "魚", "うお", 11),
        new(196, "鳥", "とり", 11),
        new(197, "鹵", "ろ", 11),
        new(198, "鹿", "しか", 11),
        new(199, "麥", "むぎ", 11),
        new(200, "麻", "あさ", 11),
        new(201, "黃", "き", 12),
        new(202, "黍", "きび", 12),
        new(203, "黑", "くろ", 12),
        new(204, "黹", "ぬいとり", 12),
        new(205, "黽", "べん", 13),
        new(206, "鼎", "かなえ", 13),
        new(207, "鼓", "つづみ", 13),
        new(208, "鼠", "ねずみ", 13),
        new(209, "鼻", "はな", 14),
        new(210, "齊", "せい", 14),
        new(211, "齒", "は", 15),
        new(212, "龍", "りゅう", 16),
        new(213, "龜", "かめ", 16),
        new(214, "龠", "やく", 17),
    ];

    /// <summary>
    /// Built from _entries during type initialization. Static field initializers run in textual
    /// order, so this field must stay below the array; otherwise it would read null and throw.
    /// ToDictionary throws ArgumentException on a repeated Number, which would leave the whole type
    /// unusable, so each radical number must appear exactly once. Lookup results come from this
    /// index, not from array position, so Lookup(30) still finds 口 if entries are reordered.
    /// </summary>
    private static readonly Dictionary<int, RadicalEntry> _byNumber =
        _entries.ToDictionary(e => e.Number);

    /// <summary>
    /// Returns the array itself, ordered 1 through 214. All[n - 1] is radical n only while the
    /// array stays complete and sorted: for example, All[29] is radical 30, 口, with 3 strokes.
    /// Callers that look radicals up by number should use Lookup instead of indexing this list.
    /// </summary>
    public static IReadOnlyList<RadicalEntry> All => _entries;

    /// <summary>
    /// Returns null instead of throwing for any number with no entry, such as 0, 215 or a negative
    /// value, so callers must handle the missing case. For example, Lookup(214) returns 龠 with
    /// reading やく and 17 strokes, while Lookup(215) returns null. The record is a reference type,
    /// so the nullable result is a plain reference, not Nullable&lt;T&gt;.
    /// </summary>
    public static RadicalEntry? Lookup(int radicalNumber) =>
        _byNumber.TryGetValue(radicalNumber, out var e) ? e : null;

    /// <summary>
    /// Number is the radical number, Glyph the radical character, Reading its kana name and Strokes
    /// its stroke count. The table holds values from 1 to 17 strokes, never decreasing as Number
    /// rises, because the array is grouped by stroke count. As a record, two entries with equal
    /// fields compare equal. Readings repeat across entries, such as ほこ for 62 and 110, かなえ for 193
    /// and 206, and ひ for 72 and 86, so Reading cannot serve as a unique key.
    /// </summary>
    public sealed record RadicalEntry(int Number, string Glyph, string Reading, int Strokes);
}
