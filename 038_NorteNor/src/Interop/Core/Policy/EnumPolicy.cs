using System;

namespace NorteNor.Interop.Core.Policy
{
    /// <summary>
    /// Policy implementation, that reads and writes only enum values.
    /// No edit access for user in this policy.
    /// </summary>
    /// <typeparam name="T">Type of result enum.</typeparam>
    public class EnumPolicy<T> : SimplePolicy<int>
    {
        /// <summary>
        /// Holds typeof(T). The value is stored as int by the base class and converted on read and
        /// write.
        /// </summary>
        private readonly Type enumType;

        /// <summary>
        /// Initialize policy with full set of arguments.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="policyKey">Policy key, for denine policy place.</param>
        /// <param name="defaultValue">Default value, if somethink went wrong.</param>
        public EnumPolicy(string policyName, string policyKey, object defaultValue)
            : base(policyName, policyKey, defaultValue)
        {
            Type type = typeof(T);
            // typeof never yields null, so only the IsEnum check can fail here.
            if (type == null)
                throw new ArgumentNullException("enumType");

            if (!type.IsEnum)
                throw new System.ArgumentException(string.Format("Type must be {0}.", typeof(Enum)), "T");

            this.enumType = type;
        }

        /// <summary>
        /// Initialize policy.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="policyKey">Policy key, for denine policy place.</param>
        public EnumPolicy(string policyName, string policyKey)
            : this(policyName, policyKey, null) { }

        /// <summary>
        /// Convert policy value to enum.
        /// <see cref="NorteNor.Interop.Core.Policy.PolicyBase.Read(PolicySource)"/>
        /// </summary>
        /// <returns></returns>
        public override object Read(PolicySource policySource)
        {
            object policyValue = base.Read(policySource);

            if (policyValue == null)
                return null;

            // Enum.ToObject also accepts ints that match no named member, so stored values are not
            // checked against T on read.
            return Enum.ToObject(enumType, policyValue);
        }

        /// <summary>
        /// Writes value only if it defined in type T.
        /// <see cref="NorteNor.Interop.Core.Policy.PolicyBase.Write(Object)"/>
        /// </summary>
        /// <param name="value">Specified value.</param>
        public override void Write(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Only named members of T are written. The int cast in the exception assumes value is
            // boxed as int.
            if (!Enum.IsDefined(enumType, value))
                throw new System.ComponentModel.InvalidEnumArgumentException("value", (int)value, enumType);

            object policyValue = Enum.ToObject(enumType, value);
            // The enum is stored as its int value, because the base class requires exactly type
            // int.
            base.Write((int)policyValue);
        }
    }
}
