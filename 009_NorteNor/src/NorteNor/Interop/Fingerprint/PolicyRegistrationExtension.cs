/*
 * Registers five fingerprint policies on an IDPApiCore, each under a fixed identifier string:
 * false accept rate, minimum and maximum enrolled fingers, power management level and sound
 * feedback. Two nested SimplePolicy<int> subclasses change how values are read and written.
 * EnrolledFingersPolicy clamps reads and rejects writes outside 1 to 10. FalseAcceptRatePolicy
 * stores an integer rate but reads and writes a FalseAcceptRateLevel.
 */
using System;
using System.ComponentModel;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;
using Microsoft.Win32.SafeHandles;

namespace NorteNor.Interop.Fingerprint
{
	public static class PolicyRegistrationExtension
	{
		public static void RegisterPolicyFingerprint(this IDPApiCore coreInstance)
		{
			if (coreInstance == null)
			{
				throw new ArgumentNullException("coreInstance");
			}

			coreInstance.RegisterPolicy("060182B1-D616-48B8-B44B-97BC84A6EEFD", new FalseAcceptRatePolicy());
			coreInstance.RegisterPolicy("60186104-3EC2-4DA0-A0F5-7EC4E89AB935", new EnrolledFingersPolicy("PolicyKeysFingerprintMinimumEnrolledFingers", "MinNumberOfFingerprints", defaultMinimumFingers));
			coreInstance.RegisterPolicy("D8332693-1D40-4712-9ACA-145B35DE1A61", new EnrolledFingersPolicy("PolicyKeysFingerprintMaximumEnrolledFingers", "MaxNumberOfFingerprints", defaultMaximumFingers));
			coreInstance.RegisterPolicy("185D7728-9467-405C-908A-A9ED1FF79190", new EnumPolicy<PowerManagementLevel>("PolicyKeysFingerprintPowerManagementLevel", "EnableSmartSelectiveSuspend", PowerManagementLevel.SelectiveSuspendOn));
			coreInstance.RegisterPolicy("ADBE728B-8883-4931-A782-19F368CCA4B9", new SimplePolicy<bool>("PolicyKeysFingerprintIsSoundFeedbackEnabled", "SoundFeedback", PolicyEditRights.Full, true));
		}

		/// <summary>
		/// Both defaults lie within EnrolledFingersPolicy's 1 to 10 range, so neither default is
		/// clamped on read.
		/// </summary>
		const int defaultMinimumFingers = 2;
		const int defaultMaximumFingers = 10;

		class EnrolledFingersPolicy : SimplePolicy<int>
		{
			const int minimumFingers = 1;
			const int maximumFingers = 10;

			public EnrolledFingersPolicy(string policyName, string policyKey, int defaultValue)
				: base(policyName, policyKey, defaultValue)
			{
			}

			/// <summary>
			/// Out-of-range stored values are clamped rather than rejected; for example, 15 reads
			/// as 10, 0 reads as 1, and 4 stays 4.
			/// </summary>
			public override object Read(PolicySource policySource)
			{
				var currentValue = (int)base.Read(policySource);
				if (currentValue > maximumFingers)
				{
					return maximumFingers;
				}
				if (currentValue < minimumFingers)
				{
					return minimumFingers;
				}
				return currentValue;
			}

			public override void Write(object value)
			{
				// The boxed value must be exactly int; a boxed long 5, for example, is rejected
				// here.
				if (!(value is int))
				{
					throw new ArgumentException(string.Format("Expected type is {0} instead {1}", typeof(int), value.GetType()), "value");
				}

				int numberOfFingers = (int)value;
				// Both bounds are inclusive, so 1 and 10 are accepted, while 0 and 11 throw.
				if ((numberOfFingers < minimumFingers) || (numberOfFingers > maximumFingers))
				{
					throw new ArgumentOutOfRangeException(string.Format("Enrolled fingers count must be beetwen {0} and {1}", minimumFingers, maximumFingers));
				}
				base.Write(value);
			}
		}

		class FalseAcceptRatePolicy : SimplePolicy<int>
		{
			const int farLowValue    =  10000;
			const int farMediumValue = 100000;
			const int farHighValue   = 1000000;

			public FalseAcceptRatePolicy()
				: base("PolicyKeysFingerprintFalseAcceptRateLevel", "FalseAcceptRate", farMediumValue)
			{
			}

			/// <summary>
			/// Mapping of stored values: 0 or less reads as Medium, 1 to 10000 as Low, 10001 to
			/// 999999 as Medium, and 1000000 or more as High. For example, 500000 reads as Medium.
			/// </summary>
			public override object Read(PolicySource policySource)
			{
				var currentValue = (int)base.Read(policySource);
				if (currentValue <= 0)
				{
					return FalseAcceptRateLevel.Medium;
				}
				if (currentValue <= farLowValue)
				{
					return FalseAcceptRateLevel.Low;
				}

				if (currentValue < farHighValue)
				{
					return FalseAcceptRateLevel.Medium;
				}

				return FalseAcceptRateLevel.High;
			}

			public override void Write(object value)
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (!Enum.IsDefined(typeof(FalseAcceptRateLevel), value))
				{
					throw new InvalidEnumArgumentException("value", (int)value, typeof(FalseAcceptRateLevel));
				}

				var acceptRate = (FalseAcceptRateLevel)value;
				// Each level is written as its own threshold, so Read maps it back to the same
				// level: 10000 reads as Low, 100000 as Medium, 1000000 as High.
				var intValue = farMediumValue;
				switch (acceptRate)
				{
					case FalseAcceptRateLevel.Low:
						intValue = farLowValue;
						break;
					case FalseAcceptRateLevel.Medium:
						intValue = farMediumValue;
						break;
					case FalseAcceptRateLevel.High:
						intValue = farHighValue;
						break;
				}
				base.Write(intValue);
			}
		}
	}
}
