using System;
using System.Collections.Generic;
using System.Data.Common;

using logicbase.Common.DataAccess.Extensions;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Base;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    /// <summary>
    /// Loads the type/size definitions of the USER fields of the account and address classes
    /// from USysClassFields into memory.
    /// </summary>
    public class UserFieldDefinitionProvider : MappingProviderBase
    {
        public const string AccountClass = "Kontokorrent";
        public const string AddressClass = "Adresse";

        private readonly Dictionary<string, UserFieldDefinition> _definitions = new Dictionary<string, UserFieldDefinition>(StringComparer.OrdinalIgnoreCase);

        public override string TableName => "USysClassFields";

        public override string LookupCommand => "SELECT [Class], [Field], [Type], [Size], [Readonly], [Nullable] FROM [{0}] WHERE [Class] IN ('Kontokorrent', 'Adresse')";

        public override void ProcessMapping(DbDataReader reader)
        {
            var definition = new UserFieldDefinition(
                reader.GetString("Class"),
                reader.GetString("Field"),
                reader.GetNullableInt16("Type"),
                reader.GetNullableInt32("Size"),
                reader.GetInt16("Readonly"),
                reader.GetInt16("Nullable"));

            _definitions[Key(definition.SageClass, definition.Field)] = definition;
        }

        /// <param name="sageClass">The Sage class, e.g. <see cref="AccountClass"/> or
        /// <see cref="AddressClass"/>.</param>
        /// <param name="field">The USER field name, e.g. <c>USER_8</c>.</param>
        /// <returns>The definition of that field or <c>null</c> if it is unknown.</returns>
        public UserFieldDefinition Get(string sageClass, string field)
        {
            return _definitions.TryGetValue(Key(sageClass, field), out var definition) ? definition : null;
        }

        private static string Key(string sageClass, string field) => $"{sageClass}|{field}";
    }
}
