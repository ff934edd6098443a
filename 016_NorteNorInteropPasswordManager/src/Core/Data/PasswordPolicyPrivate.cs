/*
 * Wraps a password policy read from JSON, exposing its complexity on the simpler
 * PasswordComplexity scale along with its length limits, and produces an updated copy for saving.
 * Initialize must run before ToNewJsonObject, which otherwise throws because IsNew is still true.
 * The copy keeps every original setting except MinLength and MaxLength, which are taken from this
 * object.
 */
using System;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class PasswordPolicyPrivate : IPrivateObject<PasswordPolicyJson>
    {
        public PasswordComplexity Complexity { get; private set; }
        public int MinLength { get; private set; }
        public int MaxLength { get; private set; }
        public bool IsRequired { get; set; }
        public bool IsNew { get; set; }
        public PasswordPolicyJson OriginalValue { get; set; }

        public PasswordPolicyPrivate()
        {
            IsNew = true;
            OriginalValue = new PasswordPolicyJson();
            IsRequired = false;
        }

        public void Initialize(PasswordPolicyJson originalValue)
        {
            if (originalValue == null)
            {
                throw new ArgumentNullException("originalValue");
            }
            OriginalValue = originalValue;
            IsNew = false;
            // Five policy values map onto four levels. LettersNumbers and
            // LettersNumbersWithOneNumber both become Weak, so the original value cannot be
            // recovered from Complexity. Any other value, including a number cast to the enum
            // without a named member, throws.
            switch (originalValue.Complexity)
            {
                case PasswordPolicyComplexity.LettersNumbers:
                    Complexity = PasswordComplexity.Weak;
                    break;
                case PasswordPolicyComplexity.Letter:
                    Complexity = PasswordComplexity.Letters;
                    break;
                case PasswordPolicyComplexity.Numbers:
                    Complexity = PasswordComplexity.Numbers;
                    break;
                case PasswordPolicyComplexity.LettersNumbersWithSpecialCharacters:
                    Complexity = PasswordComplexity.Complex;
                    break;
                case PasswordPolicyComplexity.LettersNumbersWithOneNumber:
                    Complexity = PasswordComplexity.Weak;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("originalValue");
            }
            MinLength = originalValue.MinLength;
            MaxLength = originalValue.MaxLength;
        }

        /// <summary>
        /// Creates a new password policy and copies user imitated properties from this instance.
        /// </summary>
        public PasswordPolicyJson ToNewJsonObject()
        {
            if (IsNew)
                throw new InvalidOperationException("Object not initialized.");
            // MemberwiseClone is shallow, so the result shares the PasswordHistory list and any
            // other reference members with OriginalValue.
            PasswordPolicyJson result = OriginalValue.Clone();
            result.MinLength = MinLength;
            result.MaxLength = MaxLength;
            return result;
        }
    }
}
