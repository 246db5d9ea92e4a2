/*
 * Describes one user field of a Sage class, turning nullable numbers and short flags from its
 * source into typed, read-only properties.
 */
using System;
using Sagede.OfficeLine.Engine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    /// <summary>Definition of one user field: type, maximum size and read-only/nullable flags.</summary>
    public sealed class UserFieldDefinition
    {
        public UserFieldDefinition(string sageClass, string field, short? type, int? size, short readOnly, short nullable)
        {
            SageClass = sageClass;
            Field = field;
            // A missing type becomes enum value 0 and a missing size becomes 0. Any nonzero
            // readOnly or nullable value, such as 1 or -1, counts as true.
            Type = (UserDefinedFieldType)(type ?? 0);
            Size = size ?? 0;
            IsReadOnly = readOnly != 0;
            IsNullable = nullable != 0;
        }

        public string SageClass { get; }
        public string Field { get; }
        public UserDefinedFieldType Type { get; }
        public int Size { get; }
        public bool IsReadOnly { get; }
        public bool IsNullable { get; }
    }
}
