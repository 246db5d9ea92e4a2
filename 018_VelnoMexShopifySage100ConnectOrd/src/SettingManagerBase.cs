/*
 * Caches shop settings that a subclass loads through the two LoadValue methods, one keyed by a
 * numeric id and one by group and name. Each key is loaded at most once per instance, and later
 * reads return the cached string, so a changed setting is only seen by a new instance. The typed
 * getters all read through the id cache and turn a value that does not parse into 0 or false
 * instead of throwing.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core
{
    /// <summary>
    /// Setting-Manager
    /// </summary>
    public abstract class SettingManagerBase
    {
        /// <summary>
        /// Cache for id lookups. An entry is added even when LoadValue returns null, so a missing
        /// setting is also loaded only once.
        /// </summary>
        private readonly Dictionary<int, string> _values = new Dictionary<int, string>();
        /// <summary>
        /// Cache for group and name lookups, keyed by the combined string built in GetValue(string,
        /// string).
        /// </summary>
        private readonly Dictionary<string, string> _valuesByName = new Dictionary<string, string>();

        /// <summary>
        /// Geladene ShopId der Einstellungen
        /// </summary>
        public int ShopId { get; private set; }

        /// <summary>
        /// Initialisiert die Setting-Manager-Klasse
        /// </summary>
        /// <param name="shopId">ShopId</param>
        protected SettingManagerBase(int shopId)
        {
            ShopId = shopId;
        }

        /// <summary>
        /// Findet Einstellungen für die zugehörige ID (soll nur noch vereinzelt genutzt werden).
        /// </summary>
        /// <param name="setting">Id der Einstellungen.</param>
        /// <returns>Wert der Einstellungen</returns>
        public string GetValue(int setting)
        {
            if (!_values.ContainsKey(setting))
            {
                _values.Add(setting, LoadValue(setting));
            }

            return _values[setting];
        }

        /// <summary>
        /// Findet Einstellungen für die zugehörige Gruppe und den Namen.
        /// </summary>
        /// <param name="group">Gruppe der Einstellungen.</param>
        /// <param name="name">Name der Einstellungen.</param>
        /// <returns>Wert der Einstellungen</returns>
        public string GetValue(string group, string name)
        {
            // Group and name are joined with a pipe, so group "A" and name "B" are cached and
            // looked up under the key "A|B".
            var key = $"{group}|{name}";

            if (!_valuesByName.ContainsKey(key))
            {
                _valuesByName.Add(key, LoadValue(group, name));
            }

            return _valuesByName[key];
        }

        /// <summary>
        /// Gibt die Zeichenkette, die den Einstellungen mit der zugehörigen Gruppe und dem Namen ist.
        /// </summary>
        /// <param name="group">Gruppe der Einstellungen</param>
        /// <param name="name">Name der Einstellungen</param>
        /// <returns></returns>
        public string GetString(string group, string name)
        {
            return GetValue(group, name);
        }

        /// <summary>
        /// Gibt die Ganzzahl, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">Id der Einstellungen</param>
        /// <returns></returns>
        public int GetInt32(int setting)
        {
            var value = GetValue(setting);
            int result;

            // TryParse uses the current culture and rejects null, empty or out-of-range text, all
            // of which return 0, so a failed parse cannot be told apart from a stored "0". For
            // example, "2147483648" exceeds the int range and returns 0.
            if (int.TryParse(value, out result) == false)
                return 0;

            return result;
        }

        /// <summary>
        /// Gibt die Ganzzahl, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">Id der Einstellungen</param>
        /// <returns></returns>
        public short GetInt16(int setting)
        {
            var value = GetValue(setting);
            short result;

            // The same rule applies for short: "40000" is out of range and gives 0.
            if (short.TryParse(value, out result) == false)
                return 0;

            return result;
        }

        /// <summary>
        /// Gibt die Zeichenkette, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">ID der Einstellungen</param>
        /// <returns></returns>
        public string GetString(int setting)
        {
            return GetValue(setting);
        }

        /// <summary>
        /// Gibt die eMail, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">ID der Einstellungen</param>
        /// <returns></returns>
        public string GetEmail(int setting)
        {
            // Returns the raw stored string; no e-mail format is checked here.
            return GetValue(setting);
        }

        /// <summary>
        /// Gibt den Check, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">ID der Einstellungen</param>
        /// <returns></returns>
        public bool GetBool(int setting)
        {
            bool result;
            // Only text that bool.TryParse reads as true, such as "True" or "true", returns true.
            // "1", "yes", null and empty all return false.
            return bool.TryParse(GetValue(setting), out result) && result;
        }

        /// <summary>
        /// Gibt die decimal, die den Einstellungen mit der zugehörige ID ist.
        /// </summary>
        /// <param name="setting">ID der Einstellungen</param>
        /// <returns></returns>
        public decimal GetDecimal(int setting)
        {
            decimal result;

            // decimal.TryParse uses the current culture's separators. Under a German culture "1,5"
            // reads as 1.5, while under an English culture the comma is taken as a group separator
            // and gives 15. Unparsable text gives 0.
            if (decimal.TryParse(GetValue(setting), out result) == false)
                return 0;

            return result;
        }

        /// <summary>
        /// Laden die Einstellungen mit der zugehörige ID
        /// </summary>
        /// <param name="setting">ID der Einstellungen</param>
        /// <returns></returns>
        protected abstract string LoadValue(int setting);

        /// <summary>
        /// Laden die Einstellungen mit der zugehörigen Gruppe und dem Namen
        /// </summary>
        /// <param name="group">Gruppe der Einstellungen</param>
        /// <param name="name">Name der Einstellungen</param>
        /// <returns></returns>
        protected abstract string LoadValue(string group, string name);
    }
}
