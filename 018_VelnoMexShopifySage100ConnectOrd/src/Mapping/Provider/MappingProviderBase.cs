/*
 * Base for the mapping caches. Initialize stores the IOfficeLine and immediately calls
 * LoadMappings. LoadMappings runs LookupCommand with TableName put into {0} and the tenant id
 * bound to @Mandant, then passes each row to the subclass's ProcessMapping. Every IOfficeLine
 * member here forwards to the stored instance, so Initialize must run before any of them is used.
 */
using System;
using System.Data.Common;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using logicbase.Common.DataAccess.Extensions;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    public abstract class MappingProviderBase : IOfficeLine, IDisposable
    {
        public IOfficeLine OfficeLine { get; private set; }

        public abstract string TableName { get; }
        /// <summary>
        /// Subclasses append ORDER BY clauses to this text. It goes through string.Format with
        /// TableName, so any extra braces in it would break formatting.
        /// </summary>
        public virtual string LookupCommand
        {
            get { return "SELECT * FROM [{0}] WHERE [Mandant] = @Mandant"; }
        }

        public void Initialize(IOfficeLine officeLine)
        {
            OfficeLine = officeLine;
            LoadMappings();
        }

        public void LoadMappings()
        {
            OpenConnection();
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = string.Format(LookupCommand, TableName);
                    command.AppendInt16Parameter("Mandant", MandantId);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Only ArgumentException is handled per row, which is what a repeated
                        // Dictionary.Add key throws. Any other exception stops loading after the
                        // finally block closes the connection, and rows already processed stay
                        // cached.
                        try
                        {
                            ProcessMapping(reader);
                        }
                        catch (ArgumentException ex)
                        {
                            Logger.Error(GetType().Name, nameof(LoadMappings),
                                $"Mapping table '{TableName}' contains a row for tenant {MandantId} that could not be " +
                                "loaded - as a rule a duplicate key. The row is skipped; please check the table for duplicate entries.", ex);
                        }
                    }
                    reader.Close();
                }
            }
            finally
            {
                CloseConnection();
            }
        }

        public short? MandantId
        {
            get { return OfficeLine.MandantId; }
        }

        public DbConnection Connection
        {
            get { return OfficeLine.Connection; }
        }

        public void OpenConnection()
        {
            OfficeLine.OpenConnection();
        }

        public void CloseConnection()
        {
            OfficeLine.CloseConnection();
        }

        /// <summary>
        /// Disposes the wrapped IOfficeLine itself, not only this provider.
        /// </summary>
        public void Dispose()
        {
            OfficeLine.Dispose();
        }

        public abstract void ProcessMapping(DbDataReader reader);
    }
}
