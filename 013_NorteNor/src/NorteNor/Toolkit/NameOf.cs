using System;
using System.Linq.Expressions;

namespace NorteNor.Toolkit
{
    /// <summary>
    /// Для свойств типа T - возвращает символьное имя
    /// </summary>
    /// <typeparam name="T">Свойство какого типа</typeparam>
    public static class NameOf<T>
    {
        /// <summary>
        /// Возвращает символьное имя свойства
        /// </summary>
        /// <typeparam name="TProp"></typeparam>
        /// <param name="expression">lambda-выражение</param>
        /// <returns></returns>
        public static string Property<TProp>(Expression<Func<T, TProp>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            // Only a direct member access qualifies. For x => x.Address.City the outermost member,
            // City, is returned. Fields count as well as properties.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("'expression' should be a member expression");
            }
            return memberExpression.Member.Name;
        }
    }
}
