/*
 * Returns the name of an instance property referenced by a lambda, e.g. () => this.Title yields
 * "Title". Separate checks reject a null expression, a body that is not a member access, a member
 * that is a field, and a static property, each with its own ArgumentException message.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SelneTro.Common.Utls
{
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            // A conversion such as boxing wraps the member access in a UnaryExpression, so such
            // lambdas fail this check.
            MemberExpression memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("memberExpression is null", "propertyExpression");
            }

            PropertyInfo property = memberExpression.Member as PropertyInfo;
            if (property == (PropertyInfo)null)
            {
                throw new ArgumentException("property is null", "propertyExpression");
            }

            MethodInfo getMethod = property.GetMethod;
            if (getMethod.IsStatic)
            {
                throw new ArgumentException("Method is static", "propertyExpression");
            }

            // This is the same name as property.Name, since both come from the checked member.
            return memberExpression.Member.Name;
        }
    }
}
