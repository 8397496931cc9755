/*
 * Splits the surname and given name into user-perceived characters, so combining sequences and
 * surrogate pairs stay whole, and builds a display name.
 */
using System.Globalization;
using FortuneKit.Domain;

namespace SeimeiHandanPro.Core.Domain;

public sealed record NameProfile(
    string Surname,
    string GivenName,
    string SurnameReading,
    string GivenReading,
    DateOnly? BirthDate = null,
    Gender Gender = default,
    IReadOnlyDictionary<string, int>? StrokeOverrides = null)
{
    /// <summary>
    /// A blank or whitespace-only given name yields just the trimmed surname, with no trailing
    /// space.
    /// </summary>
    public string DisplayName =>
        string.IsNullOrWhiteSpace(GivenName) ? Surname.Trim() : $"{Surname.Trim()} {GivenName.Trim()}";

    /// <summary>
    /// Recomputed on every access rather than cached.
    /// </summary>
    public IReadOnlyList<string> SurnameChars => SplitChars(Surname);
    public IReadOnlyList<string> GivenChars => SplitChars(GivenName);

    public static IReadOnlyList<string> SplitChars(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return [];
        }

        var result = new List<string>();
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
        {
            var item = (string)enumerator.Current;
            // Whitespace elements are dropped, so "山 田" yields two characters.
            if (!string.IsNullOrWhiteSpace(item))
            {
                result.Add(item);
            }
        }

        return result;
    }
}
