// Plain stand-in for Sagede.OfficeLine.Data.Entities(.Main) (Sage 100, not rebuilt): account, address and
// contact person records with their USER fields. Save() keeps the record in memory only.
using Sagede.OfficeLine.Engine;

namespace Sagede.OfficeLine.Data.Entities
{
    public class UserDefinedFieldValue
    {
        public object Value { get; set; }
    }

    /// <summary>The USER field values of an account, address or contact person.</summary>
    public class UserDefinedFieldValueCollection
    {
        private readonly Dictionary<string, UserDefinedFieldValue> _values = new Dictionary<string, UserDefinedFieldValue>(StringComparer.OrdinalIgnoreCase);

        public UserDefinedFieldValue this[string name] => _values.TryGetValue(name, out var value) ? value : _values[name] = new UserDefinedFieldValue();
    }
}

namespace Sagede.OfficeLine.Data.Entities.Main
{
    public abstract class EntityItem
    {
        public UserDefinedFieldValueCollection UserDefinedFields { get; } = new UserDefinedFieldValueCollection();

        public void Save() { }
    }

    public class KontokorrentItem : EntityItem
    {
        public string Kto { get; set; }
        public int? Adresse { get; set; }
        public int AdresseValue => Adresse ?? 0;
        public short Besteuerung { get; set; }
        public short KtoTyp { get; set; }
        public short Sammelkto { get; set; }
        public short Teillieferungen { get; set; }
        public string EULand { get; set; }
        public string EUUStID { get; set; }
        public bool Preiskennzeichen { get; set; }
        public bool Aktiv { get; set; }
        public string Zahlungskond { get; set; }
        public string Gruppe { get; set; }
        public string WKz { get; set; }
        public string Matchcode { get; set; }
        public string Preisliste { get; set; }
    }

    public class AdressenItem : EntityItem
    {
        public int Adresse { get; set; }
        public short Mandant { get; set; }
        public string Anrede { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string LieferStrasse { get; set; }
        public string LieferLand { get; set; }
        public string LieferPLZ { get; set; }
        public string LieferOrt { get; set; }
        public string LieferZusatz { get; set; }
        public string Telefon { get; set; }
        public string Mobilfunk { get; set; }
        public string Telefax { get; set; }
        public string Matchcode { get; set; }
        public string Gruppe { get; set; }
        public string EMail { get; set; }
        public string Sprache { get; set; }
    }

    public class AnsprechpartnerItem : EntityItem
    {
        public int Adresse { get; set; }
        public short Mandant { get; set; }
        public int Nummer { get; set; }
        public string Anrede { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string Ansprechpartner { get; set; }
        public string ZuHaendenText { get; set; }
        public string Telefon { get; set; }
        public string Mobilfunk { get; set; }
        public string EMail { get; set; }
        public DateTime? Geburtsdatum { get; set; }
    }
}
