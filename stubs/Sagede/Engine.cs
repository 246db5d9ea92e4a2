// Plain stand-in for Sagede.OfficeLine.Engine and Sagede.Core.MultiUser (Sage 100, not rebuilt):
// the tenant ("Mandant") with its device, user, periods, currencies and semaphores, and the USER field collection.
using Sagede.Core.MultiUser;
using Sagede.OfficeLine.Data;

namespace Sagede.Core.MultiUser
{
    public enum SemaphoreLockMode
    {
        WaitForNoLock
    }
}

namespace Sagede.OfficeLine.Engine
{
    public class MandantBase
    {
        public short Id { get; set; }
    }

    public class Mandant : MandantBase
    {
        public Mandant(short id, GenericDevice mainDevice, string userName = "Shop")
        {
            Id = id;
            MainDevice = mainDevice;
            Benutzer = new Benutzer { Name = userName };
        }

        public GenericDevice MainDevice { get; }

        public Benutzer Benutzer { get; }

        public MultiUserService MultiUserServiceMain { get; } = new MultiUserService();

        public PeriodenManager PeriodenManager { get; } = new PeriodenManager();

        public WaehrungsManager WaehrungsManager { get; } = new WaehrungsManager();
    }

    public class Benutzer
    {
        public string Name { get; set; }
    }

    /// <summary>Named locks within this process.</summary>
    public class MultiUserService
    {
        private readonly HashSet<string> _held = new HashSet<string>();

        public Semaphore AquireSemaphore(string name, SemaphoreLockMode mode)
        {
            lock (_held)
            {
                return _held.Add(name)
                    ? new Semaphore(() => { lock (_held) { _held.Remove(name); } })
                    : new Semaphore(null) { Failed = true, LockDescription = name + " is locked" };
            }
        }
    }

    public class Semaphore : IDisposable
    {
        private readonly Action _release;

        public Semaphore(Action release) => _release = release;

        public bool Failed { get; set; }

        public string LockDescription { get; set; }

        public void Dispose() => _release?.Invoke();
    }

    public class PeriodenManager
    {
        public Perioden Perioden { get; } = new Perioden();
    }

    public class Perioden
    {
        /// <summary>Calendar periods: year and month of the date.</summary>
        public Periode Date2Periode(DateTime date) => new Periode { Jahr = date.Year, Monat = date.Month };
    }

    public class Periode
    {
        public int Jahr { get; set; }
        public int Monat { get; set; }
    }

    public enum WaehrungskursTyp
    {
        Abrechnungskurs
    }

    public class WaehrungsManager
    {
        public string Eigenwaehrung { get; set; } = "EUR";

        public Waehrung GetWaehrung(string wkz) => new Waehrung(wkz, string.Equals(wkz, Eigenwaehrung, StringComparison.OrdinalIgnoreCase));
    }

    public class Waehrung
    {
        private readonly bool _eigenwaehrung;

        public Waehrung(string wkz, bool eigenwaehrung)
        {
            Wkz = wkz;
            _eigenwaehrung = eigenwaehrung;
        }

        public string Wkz { get; }

        public int Nachkommastellen { get; set; } = 2;

        public double GetRate(short mandant, int periode, WaehrungskursTyp typ) => 1d;

        public bool IsEigenwaehrung(int periode) => _eigenwaehrung;
    }

    public enum UserDefinedFieldType
    {
        Text = 0,
        YesNo = 1,
        Number = 2,
        Key = 3,
        Currency = 4,
        DateTime = 5
    }

    public class UserDefinedField
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public UserDefinedFieldType Type { get; set; }
        public int Size { get; set; }
        public bool IsReadOnly { get; set; }
    }

    /// <summary>The USER fields of a document, a position or a surcharge.</summary>
    public class UserDefinedFieldCollection
    {
        private readonly Dictionary<string, UserDefinedField> _fields = new Dictionary<string, UserDefinedField>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string name) => _fields.ContainsKey(name);

        public UserDefinedField this[string name] => _fields.TryGetValue(name, out var field) ? field : _fields[name] = new UserDefinedField { Name = name };
    }
}
