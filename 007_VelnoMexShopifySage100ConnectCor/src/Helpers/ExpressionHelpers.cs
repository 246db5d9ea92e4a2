/*
 * Pulls the PropertyInfo out of a property-access lambda, returning null instead of throwing when
 * the body is not a property access.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers
{
    public static class ExpressionHelpers
    {
        public static PropertyInfo? GetPropertyInfo<TProp>(this Expression<Func<TProp>> expression)
        {
            if (expression.Body is not MemberExpression propertyExpression)
            {
                return null;
            }

            // Only this parameterless overload rejects read-only properties; the typed overload
            // below returns them too.
            if (propertyExpression.Member is not PropertyInfo propertyInfo
                || propertyInfo.CanWrite == false)
            {
                return null;
            }

            return propertyInfo;
        }

        public static PropertyInfo? GetPropertyInfo<TType, TProp>(this Expression<Func<TType, TProp>> expression)
        {
            // A Convert node wraps the member when the property value is converted to the lambda's
            // return type, for example x => (object)x.Id, so it is unwrapped first.
            if (expression.Body is UnaryExpression { Operand: MemberExpression unaryMemberExpression })
            {
                return GetPropertyInfo(unaryMemberExpression);
            }

            if (expression.Body is not MemberExpression memberExpression)
            {
                return null;
            }

            return GetPropertyInfo(memberExpression);
        }

        private static PropertyInfo? GetPropertyInfo(MemberExpression memberExpression)
        {
            if (memberExpression.Member is not PropertyInfo memberInfo)
            {
                return null;
            }

            return memberInfo;
        }
    }
}
