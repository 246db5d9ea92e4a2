/*
 * Reads per-shop configuration values from the SC_Config_Settings table of the current Mandant,
 * either by numeric setting id or by group and name. An empty string comes back when no row
 * matches. Each Instance call builds a new manager, so nothing is cached in this class.
 */
using System;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
    public class SettingManager : SettingManagerBase
    {
        /// <summary>
        /// A fresh object per call; CustomerProcessor calls Instance(shopId) each time it reads a
        /// setting.
        /// </summary>
        public static SettingManager Instance(int shopId)
        {
            return new SettingManager(shopId);
        }

        private SettingManager(int shopId) : base(shopId)
        {
        }

        protected override string LoadValue(int setting)
        {
            return ServiceContext.Current.Mandant.MainDevice.Lookup.GetString(
                "Value",
                "SC_Config_Settings WITH (READUNCOMMITTED)",
                "ShopId=" + ShopId + " AND Id=" + setting,
                string.Empty);
        }

        protected override string LoadValue(string group, string name)
        {
            // Group and name go in as quoted literals with single quotes doubled by Escape. ShopId
            // and the setting id are numbers placed directly in the text.
            return ServiceContext.Current.Mandant.MainDevice.Lookup.GetString(
                "Value",
                "SC_Config_Settings WITH (READUNCOMMITTED)",
                "ShopId=" + ShopId + " AND [Group]='" + Escape(group) + "' AND [Name]='" + Escape(name) + "'",
                string.Empty);
        }

        private static string Escape(string value)
        {
            // Null becomes an empty string, and a'b becomes a''b.
            return value == null ? string.Empty : value.Replace("'", "''");
        }
    }
}
