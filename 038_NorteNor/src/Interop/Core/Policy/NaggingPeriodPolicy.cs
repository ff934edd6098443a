using System;

namespace NorteNor.Interop.Core.Policy
{
    /// <summary>
    /// Policy implementation, that use only for nagging period values.
    /// All rules of SimplePolicy class plus specifix rules for nagging period.
    /// No edit access for user in this policy.
    /// </summary>
    internal class NaggingPeriodPolicy : SimplePolicy<string>
    {
        public NaggingPeriodPolicy(string policyName, string policyKey)
            : base(policyName, policyKey)
        { }

        public override object Read(PolicySource policySource)
        {
            string policyDate = (string)base.Read(policySource);
            if (string.IsNullOrEmpty(policyDate))
                return null;

            // The OLE Automation date 0 (1899-12-30) is treated as "no date set" and returned as
            // null.
            DateTime minDateTime = DateTime.FromOADate(0);
            // Stored dates use the invariant "yyyy-MM-dd" form. A malformed string throws
            // FormatException here.
            DateTime result = DateTime.Parse(policyDate, System.Globalization.CultureInfo.InvariantCulture);
            if (minDateTime == result)
                return null;

            return result;
        }

        public override void Write(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (! (value is DateTime))
                throw new ArgumentException(String.Format("Expected type of {0} is {1}", "value", typeof(DateTime)), "value");

            DateTime localValue = (DateTime)value;
            // Only dates after today are accepted. Today and past dates are rejected.
            if (localValue <= DateTime.Today)
                throw new System.ArgumentException("value");

            // Only the date part is kept. For example, 2030-05-07 14:30 is stored as "2030-05-07".
            string dateString = localValue.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            base.Write(dateString);
        }
    }
}
