/*
 * Holds the greeting, closing and disclaimer texts for email readings, with built-in defaults for
 * when nothing is stored.
 */
namespace SeimeiHandanPro.Application.Operations;

public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer)
{
    /// <summary>
    /// The greeting holds {customerName} and {category} placeholders, and the closing holds only
    /// {customerName}.
    /// </summary>
    public static MailTemplateSet Default { get; } = new(
        Greeting:
            "{customerName} 様\n\nこの度はメール鑑定にお申し込みいただき、誠にありがとうございます。\nご依頼いただきましたテーマ「{category}」について、姓名判断（五格・三才・陰陽・81数理）をもとに鑑定いたしましたので、下記のとおりお届けいたします。",
        Closing:
            "以上、{customerName} 様の鑑定内容をお届けいたします。\nご不明な点や、さらに深掘りしたい点がございましたら、お気軽にご返信ください。",
        Disclaimer:
            "※ 本鑑定は姓名判断（熊崎式・五格法）に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");
}
