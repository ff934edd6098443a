/*
 * Binds Windows Biometric Framework functions in Winbio.dll for sessions, unit enumeration,
 * enrollment, identification and template deletion, along with managed copies of their enums and
 * structs. WinBioOpenSession yields an IntPtr handle that the other session calls take first. Two
 * public wrappers call private imports that report counts as pointer-sized values and then narrow
 * them to int. Arrays returned through IntPtr out parameters are native memory that the caller
 * reads with Marshal and releases with WinBioFree. The imports keep PreserveSig, so each HRESULT
 * comes back as the int result.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace NorteNor.PInvoke
{
    public static class WinBio
    {
        /// <summary>
        /// The native constant is a pointer value rather than a GUID, so it goes into
        /// WinBioOpenSession's DatabaseId as new IntPtr(WINBIO_DB_DEFAULT).
        /// </summary>
        public const int WINBIO_DB_DEFAULT = 1;

        /// <summary>
        /// Each factor is a single bit, so a set of factors is an OR of them; for example,
        /// fingerprint is bit 3, 0x8.
        /// </summary>
        [Flags]
        public enum WINBIO_BIOMETRIC_TYPE
        {
            WINBIO_TYPE_MULTIPLE = 0x00000001,
            WINBIO_TYPE_FACIAL_FEATURES = 0x00000002,
            WINBIO_TYPE_VOICE = 0x00000004,
            WINBIO_TYPE_FINGERPRINT= 0x00000008,
            WINBIO_TYPE_IRIS = 0x00000010,
            WINBIO_TYPE_RETINA = 0x00000020,
            WINBIO_TYPE_HAND_GEOMETRY = 0x00000040,
            WINBIO_TYPE_SIGNATURE_DYNAMICS = 0x00000080,
            WINBIO_TYPE_KEYSTROKE_DYNAMICS = 0x00000100,
            WINBIO_TYPE_LIP_MOVEMENT = 0x00000200,
            WINBIO_TYPE_THERMAL_FACE_IMAGE = 0x00000400,
            WINBIO_TYPE_THERMAL_HAND_IMAGE = 0x00000800,
            WINBIO_TYPE_GAIT = 0x00001000,
            WINBIO_TYPE_SCENT = 0x00002000,
            WINBIO_TYPE_DNA = 0x00004000,
            WINBIO_TYPE_EAR_SHAPE = 0x00008000,
            WINBIO_TYPE_FINGER_GEOMETRY = 0x00010000,
            WINBIO_TYPE_PALM_PRINT = 0x00020000,
            WINBIO_TYPE_VEIN_PATTERN = 0x00040000,
            WINBIO_TYPE_FOOT_PRINT = 0x00080000
        }

        /// <summary>
        /// Only the zero default is declared, so there is nothing to combine.
        /// </summary>
        [Flags]
        public enum WINBIO_SESSION_FLAGS
        {
            WINBIO_FLAG_DEFAULT = 0x00000000
        }

        public enum WINBIO_POOL_TYPE
        {
            WINBIO_POOL_SYSTEM = 0x00000001,
            WINBIO_POOL_PRIVATE = 0x00000002
        }

        /// <summary>
        /// The tag selects which union member of WINBIO_IDENTITY holds data. GUID uses
        /// TemplateGuid, SID uses AccountSid_Size with AccountSid_Data, and NULL or WILDCARD use
        /// the 32-bit value at offset 4.
        /// </summary>
        public enum WINBIO_IDENTITY_TYPE
        {
            WINBIO_ID_TYPE_NULL = 0x00000000,
            WINBIO_ID_TYPE_WILDCARD = 0x00000001,
            WINBIO_ID_TYPE_GUID = 0x00000002,
            WINBIO_ID_TYPE_SID = 0x00000003
        }

        /// <summary>
        /// Backed by byte so it marshals as the one-byte native subfactor. Values 0x0B and 0x0C are
        /// not declared, and WINBIO_SUBTYPE_ANY takes the top value 0xFF.
        /// </summary>
        public enum WINBIO_BIOMETRIC_SUBTYPE : byte
        {
            WINBIO_ANSI_381_POS_UNKNOWN = 0x00,
            WINBIO_ANSI_381_POS_RH_THUMB = 0x01,
            WINBIO_ANSI_381_POS_RH_INDEX_FINGER = 0x02,
            WINBIO_ANSI_381_POS_RH_MIDDLE_FINGER = 0x03,
            WINBIO_ANSI_381_POS_RH_RING_FINGER = 0x04,
            WINBIO_ANSI_381_POS_RH_LITTLE_FINGER = 0x05,
            WINBIO_ANSI_381_POS_LH_THUMB = 0x06,
            WINBIO_ANSI_381_POS_LH_INDEX_FINGER = 0x07,
            WINBIO_ANSI_381_POS_LH_MIDDLE_FINGER = 0x08,
            WINBIO_ANSI_381_POS_LH_RING_FINGER = 0x09,
            WINBIO_ANSI_381_POS_LH_LITTLE_FINGER = 0x0A,
            WINBIO_ANSI_381_POS_RH_FOUR_FINGERS = 0x0D,
            WINBIO_ANSI_381_POS_LH_FOUR_FINGERS = 0x0E,
            WINBIO_FINGER_UNSPECIFIED_POS_01 = 0xF5,
            WINBIO_FINGER_UNSPECIFIED_POS_02 = 0xF6,
            WINBIO_FINGER_UNSPECIFIED_POS_03 = 0xF7,
            WINBIO_FINGER_UNSPECIFIED_POS_04 = 0xF8,
            WINBIO_FINGER_UNSPECIFIED_POS_05 = 0xF9,
            WINBIO_FINGER_UNSPECIFIED_POS_06 = 0xFA,
            WINBIO_FINGER_UNSPECIFIED_POS_07 = 0xFB,
            WINBIO_FINGER_UNSPECIFIED_POS_08 = 0xFC,
            WINBIO_FINGER_UNSPECIFIED_POS_09 = 0xFD,
            WINBIO_FINGER_UNSPECIFIED_POS_10 = 0xFE,
            WINBIO_SUBTYPE_ANY = 0xFF
        }

        public enum WINBIO_BIOMETRIC_SENSOR_SUBTYPE
        {
            UNKNOWN = 0,
            WINBIO_FP_SENSOR_SUBTYPE_SWIPE = 1,
            WINBIO_FP_SENSOR_SUBTYPE_TOUCH = 2
        }

        /// <summary>
        /// Capability bits combine with OR, so a unit reporting sensor and matching has
        /// Capabilities 0x3. The highest declared bit, 0x00040000, stands apart from the low group.
        /// </summary>
        [Flags]
        public enum WINBIO_CAPABILITIES
        {
            SENSOR = 0x00000001,
            MATCHING= 0x00000002,
            DATABASE = 0x00000004,
            PROCESSING = 0x00000008,
            /// <summary>
            /// This value is its own single bit, so a flag test on it matches only units that
            /// report encryption.
            /// </summary>
            ENCRYPTION = 0x00000010,
            /// <summary>
            /// This value is its own single bit, so HasFlag can test it directly.
            /// </summary>
            NAVIGATION = 0x00000020,
            /// <summary>
            /// This value is its own single bit, so a HasFlag test matches only units that report it.
            /// </summary>
            INDICATOR = 0x00000040,
            INTEL_AUTHENTICATE = 0x00040000
        }

        // Rejected biometric details
        // Generic detail codes are used for multiple biometric types.
        // Detail codes specific to single units are used for unit-specific details.
        public enum WINBIO_REJECT_DETAIL
        {
            /// <summary>
            /// Codes overlap across factors: WINBIO_FP_TOO_HIGH, WINBIO_IRIS_POOR_QUALITY and
            /// WINBIO_FACE_POOR_QUALITY all equal 1. ToString or Enum.GetName on a returned value
            /// may therefore print a name from another factor, so read the value against the unit's
            /// biometric factor.
            /// </summary>
            WINBIO_FP_TOO_HIGH          = 0x00000001,   // Fingerprint too high
            WINBIO_FP_TOO_LOW           = 0x00000002,   // Fingerprint too low
            WINBIO_FP_TOO_LEFT          = 0x00000003,   // Fingerprint too far left
            WINBIO_FP_TOO_RIGHT         = 0x00000004,   // Fingerprint too far right
            WINBIO_FP_TOO_FAST          = 0x00000005,   // Fingerprint swipe too fast
            WINBIO_FP_TOO_SLOW          = 0x00000006,   // Fingerprint swipe too slow
            WINBIO_FP_POOR_QUALITY      = 0x00000007,   // Poor quality fingerprint data
            WINBIO_FP_TOO_SKEWED        = 0x00000008,   // Fingerprint too skewed
            WINBIO_FP_TOO_SHORT         = 0x00000009,   // Fingerprint too short
            WINBIO_FP_MERGE_FAILURE     = 0x0000000A,   // Merge failure

            WINBIO_IRIS_POOR_QUALITY    = 0x00000001,   // Poor quality iris data
            WINBIO_IRIS_TOO_BRIGHT      = 0x00000002,   // Iris capture environment too bright
            WINBIO_IRIS_TOO_DARK        = 0x00000003,   // Iris capture environment too dark
            WINBIO_IRIS_SPOOF_DETECTED  = 0x00000004,   // Iris spoof detected
            WINBIO_IRIS_TOO_SKEWED      = 0x00000005,   // Iris skew too large
            WINBIO_IRIS_TOO_CLOSED      = 0x00000006,   // Iris closed or severely occluded
            WINBIO_IRIS_GLARE           = 0x00000007,   // IR light reflected back into camera
            WINBIO_IRIS_DIRTY_LENS      = 0x00000008,   // Poor quality iris data because of dirty lens
            WINBIO_IRIS_POOR_FOCUS      = 0x00000009,   // Iris blurriness due to poor focus
            WINBIO_IRIS_WRONG_ORIENTATION = 0x0000000A, // Wrong body part assigned to the camera

            /// <summary>
            /// Positional codes start at 0x00010000 and each uses its own bit, so they never equal
            /// the low quality codes 1 through 0x0A.
            /// </summary>
            WINBIO_IRIS_TOO_HIGH        = 0x00010000,   // Iris too high
            WINBIO_IRIS_TOO_LOW         = 0x00020000,   // Iris too low
            WINBIO_IRIS_TOO_LEFT        = 0x00040000,   // Iris too far left
            WINBIO_IRIS_TOO_RIGHT       = 0x00080000,   // Iris too far right
            WINBIO_IRIS_TOO_NEAR        = 0x00100000,   // Iris too close to the camera
            WINBIO_IRIS_TOO_FAR         = 0x00200000,   // Iris too far from the camera

            WINBIO_FACE_POOR_QUALITY    = 0x00000001,   // Poor quality face data
            WINBIO_FACE_TOO_BRIGHT      = 0x00000002,   // Face capture environment too bright
            WINBIO_FACE_TOO_DARK        = 0x00000003,   // Face capture environment too dark
            WINBIO_FACE_SPOOF_DETECTED  = 0x00000004,   // Face spoof detected
            WINBIO_FACE_AMBIGUOUS_TARGET= 0x00000005,   // Unable to select unique target
            WINBIO_FACE_EYES_OCCLUDED   = 0x00000006,   // Unable to see both eyes clearly
            WINBIO_FACE_WRONG_ORIENTATION = 0x00000007, // Wrong body part assigned to the camera

            /// <summary>
            /// Face positional codes reuse the iris positional values; both TOO_HIGH codes are
            /// 0x00010000.
            /// </summary>
            WINBIO_FACE_TOO_HIGH        = 0x00010000,   // Face too high
            WINBIO_FACE_TOO_LOW         = 0x00020000,   // Face too low
            WINBIO_FACE_TOO_LEFT        = 0x00040000,   // Face too far left
            WINBIO_FACE_TOO_RIGHT       = 0x00080000,   // Face too far right
            WINBIO_FACE_TOO_NEAR        = 0x00100000,   // Face too close to the camera
            WINBIO_FACE_TOO_FAR         = 0x00200000    // Face too far from the camera
        }

        /// <summary>
        /// Five 4-byte fields (20 bytes), five inline 512-byte UTF-16 strings and an 8-byte version
        /// make 2588 bytes per schema. To walk the array from WinBioEnumBiometricUnits, step by
        /// Marshal.SizeOf of this type; element 2 starts at offset 5176.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WINBIO_UNIT_SCHEMA
        {
            public int Id;
            public WINBIO_POOL_TYPE PoolType;
            public WINBIO_BIOMETRIC_TYPE BiometricFactor;
            public WINBIO_BIOMETRIC_SENSOR_SUBTYPE SensorSubType;
            public WINBIO_CAPABILITIES Capabilities;
            /// <summary>
            /// ByValTStr reads up to the first null within the 256 characters and keeps at most 255
            /// characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DeviceInstanceId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Manufacturer;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string SerialNumber;
            public WINBIO_VERSION FirmwareVersion;

            /// <summary>
            /// Shows only the unit id and factor.
            /// </summary>
            public override string ToString()
            {
                return String.Format("{0}, {1}",
                    Id, BiometricFactor);
            }
        }

        /// <summary>
        /// Two 4-byte ints, 8 bytes, embedded inline at the end of the unit schema.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINBIO_VERSION
        {
            public int MajorVersion;
            public int MinorVersion;

            public override string ToString()
            {
                return String.Format("{0}.{1}",
                    MajorVersion, MinorVersion);
            }
        }

        /// <summary>
        /// Explicit layout puts the 4-byte type tag at offset 0 and overlays the union at offset 4,
        /// where Null, Wildcard, TemplateGuid and AccountSid_Size all start. AccountSid_Data starts
        /// at 8, inside the Guid's bytes, so writing one member overwrites the others. The 68-byte
        /// buffer ends at 76, the struct's size. The fixed buffer requires compiling with unsafe
        /// code allowed.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct WINBIO_IDENTITY
        {
            [FieldOffset(0)]
            public WINBIO_IDENTITY_TYPE IdentityType;
            [FieldOffset(sizeof(Int32))]
            public UInt32 Null;
            [FieldOffset(sizeof(Int32))]
            public UInt32 Wildcard;
            [FieldOffset(sizeof(Int32))]
            public Guid TemplateGuid;
            [FieldOffset(sizeof(Int32))]
            public Int32 AccountSid_Size;
            [FieldOffset(sizeof(Int32) + sizeof(Int32))]
            public fixed byte AccountSid_Data[68];

            /// <summary>
            /// Only the tag is shown, since which payload member is valid depends on it.
            /// </summary>
            public override string ToString()
            {
                return String.Format("{0}",
                    IdentityType);
            }
        }

        /// <summary>
        /// sessionHandle receives the handle that the enrollment, enumeration, identify, cancel and
        /// close calls here take first. UnitArray and UnitCount pass a native array of unit ids and
        /// its length.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioOpenSession(
            WINBIO_BIOMETRIC_TYPE Factor,
            WINBIO_POOL_TYPE PoolType,
            WINBIO_SESSION_FLAGS Flags,
            IntPtr UnitArray,
            int UnitCount,
            IntPtr DatabaseId,
            out IntPtr sessionHandle
            );

        /// <summary>
        /// The native count is pointer-sized, so the private import reads it as IntPtr. ToInt64
        /// followed by the int cast keeps the low 32 bits; 3 units give IntPtr 3, then 3L, then 3
        /// on both 32- and 64-bit. The result is returned unchanged, and UnitCount is converted
        /// even when the call fails.
        /// </summary>
        public static int WinBioEnumBiometricUnits(
            WINBIO_BIOMETRIC_TYPE Factor,
            out IntPtr UnitSchemaArray,
            out int UnitCount
            )
        {
            IntPtr count;
            int result = WinBioEnumBiometricUnitsNative(Factor, out UnitSchemaArray, out count);
            UnitCount = (int)count.ToInt64();
            return result;
        }

        /// <summary>
        /// EntryPoint binds the native export name, so the public wrapper can reuse it.
        /// </summary>
        [DllImport("Winbio.dll", EntryPoint = "WinBioEnumBiometricUnits", CallingConvention = CallingConvention.StdCall)]
        private static extern int WinBioEnumBiometricUnitsNative(
            WINBIO_BIOMETRIC_TYPE Factor,
            out IntPtr UnitSchemaArray,
            out IntPtr UnitCount
            );

        /// <summary>
        /// Enrollment on a session runs as begin, one or more captures, then commit or discard.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioEnrollBegin(
            IntPtr SessionHandle,
            WINBIO_BIOMETRIC_SUBTYPE SubFactor,
            int UnitId
            );

        /// <summary>
        /// RejectDetail's meaning depends on the unit's factor, because codes overlap between
        /// fingerprint, iris and face.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioEnrollCapture(
            IntPtr SessionHandle,
            out WINBIO_REJECT_DETAIL RejectDetail
            );

        /// <summary>
        /// Both ref parameters carry results back: the native call fills the committed template's
        /// identity and whether the template was new.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioEnrollCommit(
            IntPtr SessionHandle,
            ref WINBIO_IDENTITY Identity,
            ref bool IsNewTemplate
            );


        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioEnrollDiscard(
         IntPtr SessionHandle
         );

        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioCancel(
         IntPtr SessionHandle
         );

        /// <summary>
        /// Releases memory returned by Winbio calls, such as the schema and subfactor arrays from
        /// the two enumeration wrappers.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioFree(
         IntPtr Address
         );

        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioCloseSession(
         IntPtr SessionHandle
         );

        /// <summary>
        /// Uses the same narrowing as WinBioEnumBiometricUnits. SubFactorArray points at
        /// SubFactorCount one-byte subtype values, so element i can be read with
        /// Marshal.ReadByte(SubFactorArray, i).
        /// </summary>
        public static int WinBioEnumEnrollments(
            IntPtr SessionHandle,
            int UnitId,
            ref WINBIO_IDENTITY Identity,
            out IntPtr SubFactorArray,
            out int SubFactorCount
            )
        {
            IntPtr count;
            int result = WinBioEnumEnrollmentsNative(SessionHandle, UnitId, ref Identity, out SubFactorArray, out count);
            SubFactorCount = (int)count.ToInt64();
            return result;
        }

        [DllImport("Winbio.dll", EntryPoint = "WinBioEnumEnrollments", CallingConvention = CallingConvention.StdCall)]
        private static extern int WinBioEnumEnrollmentsNative(
            IntPtr SessionHandle,
            int UnitId,
            ref WINBIO_IDENTITY Identity,
            out IntPtr SubFactorArray,
            out IntPtr SubFactorCount
            );

        /// <summary>
        /// Identity's tag must match the payload it carries, since the native side reads the union
        /// member that the tag selects.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioDeleteTemplate(
            IntPtr SessionHandle,
            int UnitId,
            ref WINBIO_IDENTITY Identity,
            WINBIO_BIOMETRIC_SUBTYPE SubFactor
            );

        /// <summary>
        /// Each ref parameter serves as an output: the native call writes the unit, identity,
        /// subfactor and reject detail back into the caller's variables.
        /// </summary>
        [DllImport("Winbio.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinBioIdentify(
            IntPtr SessionHandle,
            ref int UnitId,
            ref WINBIO_IDENTITY Identity,
            ref WINBIO_BIOMETRIC_SUBTYPE SubFactor,
            ref WINBIO_REJECT_DETAIL RejectDetail
            );

    }
}
