using Sagede.OfficeLine.Engine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields
{
    /// <summary>The USER fields of one Sage object, found by name.</summary>
    public interface IUserFieldTarget
    {
        /// <returns>The field, or <c>null</c> if the object has no such field.</returns>
        IUserFieldSlot Find(string userField);
    }

    /// <summary>One USER field with its declared type and size.</summary>
    public interface IUserFieldSlot
    {
        bool IsReadOnly { get; }

        UserDefinedFieldType Type { get; }

        int Size { get; }

        string TypeDescription { get; }

        void Reset();

        void SetValue(object value);
    }
}
