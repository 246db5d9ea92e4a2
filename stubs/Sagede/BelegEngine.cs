// Plain stand-in for Sagede.OfficeLine.Wawi.BelegEngine and Sagede.OfficeLine.Wawi.Tools (Sage 100's sales
// document engine, not rebuilt): a document with positions and surcharges that holds what it is given,
// sums its positions on Calculate and numbers itself on Save, without writing to the ERP.
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.Tools;

namespace Sagede.OfficeLine.Wawi.Tools
{
    public enum Positionstyp
    {
        Artikel
    }

    public enum Belegherkunft
    {
        WEButNotRelevantForTax
    }
}

namespace Sagede.OfficeLine.Wawi.BelegEngine
{
    public enum Erfassungsart
    {
        VKBeleg
    }

    public class BelegErrors : List<string>
    {
        public int NumberOfErrors => Count;

        public int NumberOfWarnings { get; set; }
    }

    public class Beleg
    {
        private static int _lastHandle;

        public Beleg(Mandant mandant, Erfassungsart erfassungsart)
        {
            Mandant = mandant;
            Erfassungsart = erfassungsart;
        }

        public Mandant Mandant { get; }
        public Erfassungsart Erfassungsart { get; }
        public string Belegart { get; private set; }
        public DateTime Belegdatum { get; private set; }
        public short Jahr { get; private set; }
        public int Handle { get; private set; }
        public string BelegnummerFormatiert { get; private set; }
        public string A0Konto { get; private set; }
        public string Zahlungskond { get; private set; }
        public BelegErrors Errors { get; } = new BelegErrors();
        public List<BelegPosition> Positionen { get; } = new List<BelegPosition>();
        public List<BelegZuschlag> Zuschlaege { get; } = new List<BelegZuschlag>();
        public UserDefinedFieldCollection UserProperties { get; } = new UserDefinedFieldCollection();

        public string Bearbeiter { get; set; }
        public string Wkz { get; set; }
        public Waehrung Waehrung => Mandant.WaehrungsManager.GetWaehrung(Wkz);
        public int Periode => Belegdatum.Year * 1000 + Belegdatum.Month;
        public int Steuerperiode => Periode;
        public decimal Fremdwaehrungskurs { get; set; }
        public decimal Rabattbetrag1 { get; set; }
        public decimal Rabattbetrag2 { get; set; }
        public decimal Rabattbetrag3 { get; set; }
        public decimal Rabattbasis1 { get; set; }
        public decimal Rabattbasis2 { get; set; }
        public decimal Rabattbasis3 { get; set; }
        public string Rabatttext1 { get; set; }
        public string Rabatttext2 { get; set; }
        public string Rabatttext3 { get; set; }
        public string Kontogruppe { get; set; }
        public string Memo { get; set; }
        public bool HatBruttopreise { get; set; }
        public string Sprache { get; set; }
        public string Referenznummer { get; set; }
        public string Matchcode { get; set; }
        public string HauptvorgangsMatchcode { get; set; }
        public string Referenzzeichen { get; set; }
        public string VKWSBestellnummer { get; set; }
        public string VKWSEmail { get; set; }
        public string Versand { get; set; }
        public string Lieferbedingung { get; set; }
        public int A1AnsprechpartnerHandle { get; set; }
        public int RechnungAnsprechpartnerHandle { get; set; }
        public int FibuHandle { get; set; }
        public int VKFibuHandleWareneinsatz { get; set; }
        public string A0Anrede { get; set; }
        public string A0Strasse { get; set; }
        public string A0Land { get; set; }
        public string A0Postleitzahl { get; set; }
        public string A0Ort { get; set; }
        public string A0Name1 { get; set; }
        public string A0Name2 { get; set; }
        public string A0Zusatz { get; set; }
        public string A1Anrede { get; set; }
        public string A1Strasse { get; set; }
        public string A1Land { get; set; }
        public string A1Postleitzahl { get; set; }
        public string A1Ort { get; set; }
        public string A1Name1 { get; set; }
        public string A1Name2 { get; set; }
        public string A1Zusatz { get; set; }
        public string A2Zusatz { get; set; }
        public short Besteuerung { get; set; }
        public string EULand { get; set; }
        public string EUUmsatzsteuerId { get; set; }
        public short Steuercode { get; private set; }
        public Belegherkunft BelegHerkunft { get; set; }

        public void Initialize(string belegart, DateTime belegdatum, short jahr)
        {
            Belegart = belegart;
            Belegdatum = belegdatum;
            Jahr = jahr;
        }

        /// <summary>
        /// This stub only stores the account number and ignores refresh. The real engine also loads
        /// the account's data, such as its address, into the document.
        /// </summary>
        public void SetKonto(string konto, bool refresh) => A0Konto = konto;

        public bool SetZkd(string zahlungskond)
        {
            Zahlungskond = zahlungskond;
            return !string.IsNullOrEmpty(zahlungskond);
        }

        public void ReadStandardTexte(bool refresh)
        {
        }

        /// <summary>
        /// This stub copies the taxation code as the tax code and ignores the country. The real
        /// engine derives the tax code from both.
        /// </summary>
        public void RefreshSteuercode(short besteuerung, string euLand) => Steuercode = besteuerung;

        public void Renumber()
        {
        }

        /// <summary>Sums the positions; each discount basis is the one before less its discount.</summary>
        public bool Calculate(bool refresh)
        {
            foreach (var position in Positionen)
                position.Calculate();

            Rabattbasis1 = Positionen.Sum(position => position.Gesamtpreis);
            Rabattbasis2 = Rabattbasis1 - Rabattbetrag1;
            Rabattbasis3 = Rabattbasis2 - Rabattbetrag2;
            return true;
        }

        public bool Validate() => Errors.NumberOfErrors == 0;

        public bool Save(bool refresh)
        {
            if (Handle == 0)
            {
                // Here handles come from a process-wide counter starting at 1, and the number is
                // the document type, a dash and the handle. The real engine takes both from the
                // database and its number ranges.
                Handle = Interlocked.Increment(ref _lastHandle);
                BelegnummerFormatiert = Belegart + "-" + Handle;
            }

            return Validate();
        }

        /// <summary>
        /// This stub accepts any handle without reading anything and always succeeds. The real Load
        /// reads the stored document.
        /// </summary>
        public bool Load(int handle)
        {
            Handle = handle;
            BelegnummerFormatiert = Belegart + "-" + handle;
            return true;
        }
    }

    public class BelegPosition
    {
        public BelegPosition(Beleg beleg) => Beleg = beleg;

        public Beleg Beleg { get; }
        public Positionstyp Positionstyp { get; private set; }
        public string Artikelnummer { get; private set; }
        public int AuspraegungID { get; private set; }
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }
        public decimal Menge { get; set; }
        public decimal Basismenge { get; private set; }
        public decimal Einzelpreis { get; set; }
        public decimal Gesamtpreis { get; private set; }
        public string Langtext { get; set; }
        public string Dimensionstext { get; set; }
        public UserDefinedFieldCollection UserProperties { get; } = new UserDefinedFieldCollection();

        public void Initialize(Positionstyp positionstyp) => Positionstyp = positionstyp;

        public bool SetArtikel(string artikelnummer) => SetArtikel(artikelnummer, 0);

        /// <summary>
        /// This stub accepts any non-blank number without looking it up and uses that number as the
        /// description. The real engine checks the article and loads its data.
        /// </summary>
        public bool SetArtikel(string artikelnummer, int auspraegungId)
        {
            if (string.IsNullOrWhiteSpace(artikelnummer))
                return false;

            Artikelnummer = artikelnummer;
            AuspraegungID = auspraegungId;
            Bezeichnung1 = artikelnummer;
            return true;
        }

        public void RefreshBasismenge() => RefreshBasismenge(true, 0);

        public void RefreshBasismenge(bool refresh, int mode) => Basismenge = Menge;

        public void Calculate() => Gesamtpreis = Menge * Einzelpreis;
    }

    public class BelegZuschlag
    {
        public BelegZuschlag(Beleg beleg) => Beleg = beleg;

        public Beleg Beleg { get; }
        public int Handle { get; set; }
        public string Zuschlagsart { get; set; }
        public short Kontocode { get; set; }
        public string Sachkonto { get; set; }
        public short Steuerklasse { get; set; }
        public int SteuerPeriode { get; set; }
        public short Steuercode { get; set; }
        public short OriginalSteuercode => Beleg.Steuercode;
        public decimal Zuschlagsbetrag { get; set; }
        public decimal ZuschlagsbetragIntern { get; set; }
        public decimal Steuerbetrag { get; set; }
        public UserDefinedFieldCollection UserProperties { get; } = new UserDefinedFieldCollection();

        /// <summary>Reports whether a tax code is set.</summary>
        public void Refresh(ref bool isSteuercodeSet) => isSteuercodeSet = Steuercode != 0;
    }
}
