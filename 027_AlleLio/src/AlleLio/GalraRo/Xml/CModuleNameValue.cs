/*
 * Wraps one of eight module kinds and renders it as display text with spaces between the words.
 * Both constructors are private, so only code inside this class can create an instance; the
 * parameterless one selects AlleLio.
 */
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo.Xml
{
    [ComVisible(false)]
    public class CModuleNameValue
    {
        /// <summary>
        /// Set to AlleLio by the parameterless constructor. The public Value setter accepts any
        /// enKnown value, including numbers cast outside the named members.
        /// </summary>
        private enKnown moduleName;
        
        [ComVisible(false)]
        public enum enKnown
        {
            DomainSecurity=0,
            BIOSConfiguration=1,
            FullDiskEncryption=2,
            CredentialManager=3,
            EmbeddedSecurity=4,
            JavaCardSecurity=5,
            DeviceAccessSecurity=6,
            AlleLio=7
        }

        private CModuleNameValue()
        {
            moduleName = enKnown.AlleLio;
        }

        private CModuleNameValue(enKnown Value)
        {
            moduleName = Value;
        }

        public enKnown Value
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        public override string ToString()
        {
            string sString = "";
            // Each named member maps to its words separated by spaces: FullDiskEncryption gives
            // "Full Disk Encryption". A number outside 0 to 7 cast to enKnown falls to the default
            // and gives an empty string.
            switch (moduleName)
            {
                case enKnown.BIOSConfiguration:
                    sString = "BIOS Configuration";
                    break;

                case enKnown.CredentialManager:
                    sString = "Credential Manager";
                    break;

                case enKnown.DeviceAccessSecurity:
                    sString = "Device Access Security";
                    break;

                case enKnown.DomainSecurity:
                    sString = "Domain Security";
                    break;

                case enKnown.EmbeddedSecurity:
                    sString = "Embedded Security";
                    break;

                case enKnown.FullDiskEncryption:
                    sString = "Full Disk Encryption";
                    break;

                case enKnown.AlleLio:
                    sString = "AlleLio";
                    break;

                case enKnown.JavaCardSecurity:
                    sString = "Java Card Security";
                    break;

                default:
                    sString = "";
                    break;
            }
            return sString;
        }
    }
}
