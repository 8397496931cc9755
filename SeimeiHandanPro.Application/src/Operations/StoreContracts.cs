/*
 * The ports of the local JSON stores for the practitioner's notes and mail templates.
 */
namespace SeimeiHandanPro.Application.Operations;

/// <summary>講師用鑑定メモ（コクピット）の保存先。</summary>
public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);

    void Append(string customerId, CockpitNoteEntry entry);

    void Update(string customerId, CockpitNoteEntry entry);

    void Delete(string customerId, string entryId);

    void DeleteAll(string customerId);
}

/// <summary>メール鑑定の挨拶・結び・免責文の保存先。</summary>
public interface IMailTemplateStore
{
    MailTemplateSet Load();

    void Save(MailTemplateSet templates);
}
