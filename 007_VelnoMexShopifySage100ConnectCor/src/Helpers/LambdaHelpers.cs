/*
 * Resolves the property a model lambda such as m => m.Name points to, and reads its name or its
 * value from a model. Unlike ExpressionHelpers, it throws NotSupportedException for anything other
 * than a readable and writable property access.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers
{
    public static class LambdaHelpers
    {
        public static PropertyInfo GetPropertyInfoFromLambda<TModel, TValue>(this Expression<Func<TModel, TValue>> keySelector) where TModel : class
        {
            if (keySelector.Body is not MemberExpression memberExpression)
            {
                throw new NotSupportedException("Invalid Expression! Example: \"() => Property\"");
            }

            if (memberExpression.Member is not PropertyInfo memberInfo)
            {
                throw new NotSupportedException("Only Properties are supported!");
            }

            // Both accessors are required. The error names the property as "PropertyType:Name",
            // built by GenerateTypePropertyKey.
            if (memberInfo.CanRead is false || memberInfo.CanWrite is false)
            {
                throw new NotSupportedException("The Property \"" + GenerateTypePropertyKey(memberInfo) + "\" requires a getter and setter!");
            }

            return memberInfo;
        }

        public static string GetPropertyNameFromLambda<TModel, TValue>(this Expression<Func<TModel, TValue>> keySelector) where TModel : class
            => GetPropertyInfoFromLambda(keySelector).Name;

        public static TValue? GetPropertyValueFromLambda<TModel, TValue>(this Expression<Func<TModel, TValue>> keySelector, TModel model) where TModel : class
        {
            // The pattern fails both for a null value and for a value that is not a TValue, and
            // both cases return default.
            if (GetPropertyInfoFromLambda(keySelector).GetValue(model) is not TValue propertyValue)
            {
                return default;
            }

            return propertyValue;
        }

        private static string GenerateTypePropertyKey(PropertyInfo memberInfo)
            => $"{memberInfo.PropertyType}:{memberInfo.Name}";
    }
}
