// Stand-in for logicbase.Common and logicbase.OfficeLine.Common (partner library of the ERP, not served):
// plain client context with its event log, and the account and address libraries over the Sagede stand-ins.
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;

namespace logicbase.Common
{
    public enum Modules
    {
        JobScheduler,
        PP,
        Software
    }
}

namespace logicbase.Common.Log
{
    /// <summary>The ERP event log; here the entries go to the standard error output.</summary>
    public class EventLog
    {
        public void LogEvent(string source, string reference, string description) => Write("Info", source, reference, description);

        public void LogHint(string source, string reference, string description) => Write("Hint", source, reference, description);

        public void LogError(string source, string reference, string description) => Write("Error", source, reference, description);

        public void LogError(string source, string reference, string description, Exception exception) => Write("Error", source, reference, description + " " + exception);

        public void LogDebug(string source, string reference, string description) => Write("Debug", source, reference, description);

        private static void Write(string kind, string source, string reference, string description)
        {
            Console.Error.WriteLine($"{kind}: {source}/{reference}: {description}");
        }
    }
}

namespace logicbase.OfficeLine.Common
{
    using logicbase.Common;
    using logicbase.Common.Log;

    public interface IOfficeLineClientContext
    {
        Mandant Mandant { get; }

        EventLog EventLog { get; }
    }

    public class OfficeLineClientContext : IOfficeLineClientContext, IDisposable
    {
        public OfficeLineClientContext(Mandant mandant, Modules module, string application)
        {
            Mandant = mandant;
            Module = module;
            Application = application;
        }

        public Mandant Mandant { get; }

        public Modules Module { get; }

        public string Application { get; }

        public EventLog EventLog { get; } = new EventLog();

        public void Dispose()
        {
        }
    }

    public enum AccountTypes
    {
        Customer
    }

    /// <summary>Accounts of the tenant, looked up over its device.</summary>
    public class AccountLibrary : IDisposable
    {
        private readonly IOfficeLineClientContext _context;

        public AccountLibrary(IOfficeLineClientContext context) => _context = context;

        public KontokorrentItem GetAccount(string kto)
        {
            var adresse = _context.Mandant.MainDevice.Lookup.GetInt32("[Adresse]", "[KHKKontokorrent]",
                $"[Mandant] = {_context.Mandant.Id} AND [Kto] = '{kto?.Replace("'", "''")}'", -1);
            return adresse < 0 ? null : new KontokorrentItem { Kto = kto, Adresse = adresse };
        }

        /// <summary>A new customer account ("D" and the address number) for the address.</summary>
        public KontokorrentItem CreateDefaultAccount(int adresse, AccountTypes type, string template)
        {
            return new KontokorrentItem { Kto = "D" + adresse, Adresse = adresse, Aktiv = true };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Addresses of the tenant.</summary>
    public class AddressLibrary : IDisposable
    {
        private static int _lastAdresse;
        private readonly IOfficeLineClientContext _context;

        public AddressLibrary(IOfficeLineClientContext context) => _context = context;

        public AdressenItem GetAddress(int adresse)
        {
            var lookup = _context.Mandant.MainDevice.Lookup;
            var where = $"[Mandant] = {_context.Mandant.Id} AND [Adresse] = {adresse}";
            if (lookup.GetInt32("[Adresse]", "[KHKAdressen]", where, -1) < 0)
                return null;

            return new AdressenItem { Adresse = adresse, Mandant = _context.Mandant.Id, EMail = lookup.GetString("[EMail]", "[KHKAdressen]", where, null) };
        }

        public AdressenItem CreateDefaultAddress()
        {
            return new AdressenItem { Adresse = Interlocked.Increment(ref _lastAdresse), Mandant = _context.Mandant.Id };
        }

        public void Dispose()
        {
        }
    }
}
