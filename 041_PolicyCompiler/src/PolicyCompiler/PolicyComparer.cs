/*
 * Compares two policies by walking their Model object graphs through reflection, writing each
 * property pair to the trace output and collecting a message for each mismatch. Compare resets the
 * message list and indent counters, then hands off to CompareObjects, which reads every readable
 * public instance property of both sides and passes each pair to comparePropertyInfo. That method
 * compares the values directly, matches list items through their MfaBase lookup, or recurses into
 * CompareObjects for nested classes. The message list and indents are instance state, so calls on
 * one instance share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace PolicyCompiler
{
    public class PolicyComparer
    {
        /// <summary>
        /// Returns true with an empty list when no mismatch was recorded, otherwise false with the
        /// messages in the order found. Each call replaces the list, so a list returned earlier is
        /// left untouched.
        /// </summary>
        public Tuple<bool, List<string>> Compare(Policy policyA, Policy policyB)
        {
            ErrorMessages = new List<string>();
            ClassIndent = 0;
            ListIndent = 0;

            // Any exception during the walk ends the comparison early, and its message becomes the
            // last entry, so the result turns false even when no mismatch had been found yet.
            try
            {
                CompareObjects(policyA.Model, policyB.Model);
            }
            catch (Exception ex)
            {
                ErrorMessage($"Compare has been stopped reason={ex.Message}");
            }

            return Tuple.Create(ErrorMessages.Count == 0, ErrorMessages);
        }

        #region private methods

        /// <summary>
        /// Get all objects property and compare one by one
        /// </summary>
        private bool CompareObjects(object objA, object objB)
        {
            // A null on either side, or differing runtime types, ends this branch with false and
            // adds no error message.
            if (objA == null || objB == null)
            {
                return false;
            }

            object val1;
            object val2;
            var typeA = objA.GetType();
            var typeB = objB.GetType();

            if (!typeA.Equals(typeB))
            {
                return false;
            }

            // ClassIndent is raised for this object's properties and lowered after them, so trace
            // lines nest by object depth.
            var properties = typeA.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            ClassIndent++;

            foreach (var propertyInfo in properties)
            {
                if ( !propertyInfo.CanRead )
                {
                    continue;
                }
                // Both values come from the same PropertyInfo, which fits objB because the runtime
                // types were checked equal above.
                val1 = propertyInfo.GetValue(objA, null);
                val2 = propertyInfo.GetValue(objB, null);
                LogMessage(propertyInfo.Name, val1, val2);
                comparePropertyInfo(propertyInfo, val1, val2);
            }
            ClassIndent--;

            return true;
        }

        private bool IsAssignable(Type type)
        {
            return typeof(IComparable).IsAssignableFrom(type);
        }

        private bool IsPrimitive(Type type)
        {
            return type.IsPrimitive;
        }

        private bool IsValue(Type type)
        {
            return type.IsValueType;
        }

        private bool IsEnumerable(Type type)
        {
            return typeof(IEnumerable).IsAssignableFrom(type);
        }

        private bool CanCompare(Type type)
        {
            return IsAssignable(type) || IsPrimitive(type) || IsValue(type);
        }

        private void LogMessage(string name, object val1, object val2)
        {
            // Only IComparable values are printed, so nested objects and lists show as empty on
            // both sides of the slash.
            string v1 = ((val1 == null) || !(val1 is IComparable)) ? "" : val1.ToString();
            string v2 = ((val2 == null) || !(val2 is IComparable)) ? "" : val2.ToString();
            var line = $"{name}={v1} / {v2}";
            // PadLeft treats indent as a total width: with ClassIndent 2 the width is 8, so a
            // 6-character line gets two leading dots and a line of 8 or more characters gets none.
            var indent = ClassIndent * 4 + ListIndent * 2;
            Trace.WriteLine(line.PadLeft(indent, '.'));
        }

        private void LogErrorMessage(PropertyInfo propertyInfo, object val1, object val2, string msg = null)
        {
            if ( msg != null )
            {
                msg += ":  ";
            }
            // ReflectedType is the runtime type the property was read from, giving entries such as
            // "Values are not equal:   Outer::Name=abc", with two spaces from the suffix above and
            // one from this format.
            string name = $"{msg} {propertyInfo.ReflectedType.Name}::{propertyInfo.Name}";
            LogErrorMessage( name, val1, val2 );
        }

        private void LogErrorMessage(string name, object val1, object val2)
        {
            // Only the first value is written, so callers put the side being reported first.
            var error = $"{name}={val1.ToString()}";
            ErrorMessages.Add(error);
        }

        private void ErrorMessage(string errorMsg )
        {
            ErrorMessages.Add( errorMsg );
        }

        private bool comparePropertyInfo(PropertyInfo propertyInfo, object value1, object value2)
        {
            // This test runs before the class branch, so strings, which are classes but
            // IComparable, are compared by Equals rather than walked property by property. A null
            // on either side fails this test.
            if (value1 is IComparable && value2 is IComparable)
            {
                var rv = value1.Equals(value2);
                if (!rv)
                {
                    LogErrorMessage(propertyInfo, value1, value2, "Values are not equal");
                }
                return rv;
            }

            // The name comparison matches any generic type named List`1, so every List<T> property
            // takes this path whatever T is.
            if (propertyInfo.PropertyType.Name.Equals(typeof(List<>).Name) )
            {
                // A null list is treated as empty, so every findable item on the other side is
                // reported as missing.
                IEnumerable<object> l1 = (value1 as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
                IEnumerable<object> l2 = (value2 as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

                // Items that are not MfaBase, or that IsFindable rejects, are neither compared nor
                // reported.
                foreach (var v1 in l1)
                {
                    if (v1 is MfaBase)
                    {
                        var item = v1 as MfaBase;
                        if (item.IsFindable())
                        {
                            var v2 = item.Find(l2.OfType<MfaBase>());
                            if (v2 == null)
                            {
                                LogErrorMessage(propertyInfo, value1, value2, "Parameter is missing");
                            }
                            else
                            {
                                // Matched pairs are compared only in this pass; the reverse pass
                                // below only reports items of the second list that have no
                                // counterpart.
                                CompareObjects(v1, v2);
                            }
                        }
                    }
                }
                foreach (var v2 in l2)
                {
                    var item = v2 as MfaBase;
                    if (item != null && item.IsFindable() && item.Find(l1.OfType<MfaBase>()) == null)
                    {
                        // The arguments are swapped so the message shows the second list as the
                        // value.
                        LogErrorMessage(propertyInfo, value2, value1, "Parameter is missing");
                    }
                }
                // Results for lists reach the caller only through ErrorMessages.
                return false;
            }

            // Process Class - compare all properties
            if (propertyInfo.PropertyType.IsClass)
            {
                // A nested class value recurses, adding one level of ClassIndent.
                return CompareObjects(value1, value2);
            }
            return false;
        }

        /// <summary>
        /// Compare if values are equal
        /// </summary>
        private bool CompareValues(object value1, object value2)
        {
            // Two nulls count as equal; a single null, a nonzero CompareTo or a false Equals
            // counts as different.
            IComparable c1 = value1 as IComparable;

            if (((value1 == null) && (value2 != null)) || ((value1 != null) && (value2 == null)))
            {
                return false;
            }
            if (c1 != null && c1.CompareTo(value2) != 0)
            {
                return false;
            }
            if (!Equals(value1, value2))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region private properties

        /// <summary>
        /// Recreated by each Compare and handed to the caller as the same list instance.
        /// </summary>
        private List<string> ErrorMessages { get; set; }
        /// <summary>
        /// Object nesting depth used by LogMessage, at four dots per level.
        /// </summary>
        private int ClassIndent { get; set; }
        private int ListIndent  { get; set; }

        #endregion
    }
}
