/*
 * Lets a document, position or surcharge expose its USER fields through the shared target
 * interface. Find looks a name up in the Sage field collection. The Slot it returns reads type,
 * size and read-only state from the field itself and writes the value straight back to it.
 */
using Sagede.OfficeLine.Engine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields
{
    /// <summary>The USER fields of a document, position or surcharge, which declare their own type and size.</summary>
    public sealed class DocumentUserFieldTarget : IUserFieldTarget
    {
        private readonly UserDefinedFieldCollection _fields;

        public DocumentUserFieldTarget(UserDefinedFieldCollection fields)
        {
            _fields = fields;
        }

        public IUserFieldSlot Find(string userField)
        {
            // A null name or a name the collection lacks gives null, so callers never get a slot
            // for a field that does not exist.
            return userField != null && _fields.Contains(userField) ? new Slot(_fields[userField]) : null;
        }

        private sealed class Slot : IUserFieldSlot
        {
            private readonly UserDefinedField _field;

            public Slot(UserDefinedField field)
            {
                _field = field;
            }

            public bool IsReadOnly => _field.IsReadOnly;
            public UserDefinedFieldType Type => _field.Type;
            public int Size => _field.Size;
            public string TypeDescription => _field.Type.ToString();
            /// <summary>
            /// Reset clears the field by setting its value to null.
            /// </summary>
            public void Reset() => _field.Value = null;
            public void SetValue(object value) => _field.Value = value;
        }
    }
}
