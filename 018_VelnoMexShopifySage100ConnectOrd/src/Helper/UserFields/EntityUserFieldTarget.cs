/*
 * Lets an account or address expose its USER fields through the shared target interface. The
 * values and the definitions come from two separate sources. Find asks the definitions callback
 * first; only with a definition does it take the value entry and pair the two in a Slot. The Slot
 * reads type, size and read-only state from the definition but writes to the value entry.
 */
using System;
using Sagede.OfficeLine.Data.Entities;
using Sagede.OfficeLine.Engine;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields
{
    /// <summary>
    /// The USER fields of an account or address, whose type and size come from the field
    /// definitions (USysClassFields); a field without a definition is not found.
    /// </summary>
    public sealed class EntityUserFieldTarget : IUserFieldTarget
    {
        private readonly UserDefinedFieldValueCollection _values;
        /// <summary>
        /// The callback returns a field's definition by name, or null when the field has none.
        /// </summary>
        private readonly Func<string, UserFieldDefinition> _definitions;

        public EntityUserFieldTarget(UserDefinedFieldValueCollection values, Func<string, UserFieldDefinition> definitions)
        {
            _values = values;
            _definitions = definitions;
        }

        public IUserFieldSlot Find(string userField)
        {
            var definition = userField != null ? _definitions(userField) : null;
            // A null definition ends the lookup before the value collection is indexed.
            return definition == null ? null : new Slot(_values[userField], definition);
        }

        private sealed class Slot : IUserFieldSlot
        {
            private readonly UserDefinedFieldValue _value;
            private readonly UserFieldDefinition _definition;

            public Slot(UserDefinedFieldValue value, UserFieldDefinition definition)
            {
                _value = value;
                _definition = definition;
            }

            /// <summary>
            /// Read-only state, type and size come from the definition, not from the value entry.
            /// </summary>
            public bool IsReadOnly => _definition.IsReadOnly;
            public UserDefinedFieldType Type => _definition.Type;
            public int Size => _definition.Size;
            public string TypeDescription => _definition.Type.ToString();
            public void Reset() => _value.Value = null;
            public void SetValue(object value) => _value.Value = value;
        }
    }
}
