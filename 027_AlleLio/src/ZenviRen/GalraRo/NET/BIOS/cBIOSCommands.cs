/*
 * Two uint-backed code tables for BIOS requests: one for the command class and one for the
 * security sub-command. Security sub-codes run mostly in sequence from 0x02 to 0x24, with gaps
 * such as 0x04 and 0x15 to 0x19.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviRen.GalraRo.NET.BIOS
{
    [ComVisible(false)]
    public enum enBIOSCommands : uint
    {
        /// <summary>
        /// Each command value is a single distinct bit: bits 0, 1 and 17.
        /// </summary>
        e_READ_COMMAND = 0x00000001,
        e_WRITE_COMMAND = 0x00000002,
        e_SECURITY_COMMAND = 0x00020000,
    };
    

    [ComVisible(false)]
    public enum enBIOSSecurityCommandTypes : uint
    {
        e_GET_SEC_VERSION       = 0x02, // 0x02 is actually Get Version
        e_LEGACY_GET_SEC_CAPABILITIES = 0x03, // 0x03 is Get Capabilities replaced by 1Eh
        e_LEGACY_GET_SEC_STATUS = 0x05, // 0x05 is Get Status replaced by 13h
        e_MANAGE_PT_USER        = 0x09,
        e_VERIFY_PT_USER        = 0x0a,
        e_START_SEC_SESSION     = 0x0C,
        /// <summary>
        /// This is the only value with bit 31 set, and its low byte 0x0D follows 0x0C; the uint
        /// base type is required because it exceeds int.MaxValue.
        /// </summary>
        e_END_SEC_SESSION_SECURE = 0x8000000D,
        e_START_UPDATE_KEYS     = 0x0E,
        e_COMPLETE_UPDATE_KEYS  = 0x0F,
        e_RESET_KEYS            = 0x10,
        e_GET_SYSTEM_POLICY     = 0x11,
        e_SET_SYSTEM_POLICY     = 0x12,
        e_GET_AUTH_STATUS       = 0x13,
        e_GET_PT_USERS_LIST     = 0x14,
        e_GET_VALIDATE_WINDOWS_PASSWORD = 0x1A,
        e_GET_KEYBOARD_LAYOUT_LIST		= 0x1b,
        e_GET_HP_SPAREKEY_FEATURES		= 0x1C,
        e_SET_HP_SPAREKEY_FEATURES		= 0x1D,
        e_GET_SYSTEM_CAPABILITIES = 0x1E,
        e_RESET_KEYS_EX = 0x1F,
        e_FORCE_END_SESSION_KEYS = 0x20,      
        e_MANAGE_PT_USER_UUK       = 0x21,   
        e_GET_PER_USER_TOKEN_POLICY = 0x22,
        e_CLEAR_SYSTEM_POLICY   = 0x23,
        e_MANAGE_PT_USER_SPAREKEY20  = 0x24,

        // Internal test
        e_Test = 0x099
    };
}
