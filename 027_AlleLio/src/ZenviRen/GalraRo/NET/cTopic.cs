/*
 * Holds help-topic identifiers as string constants, numbered in steps of 100 from "100" to "3700"
 * with no gaps or duplicates, 37 in all. Because they are strings, they are passed and compared as
 * text rather than numbers, so an ordinal sort puts "1000" before "200". The names group the
 * topics: security manager setup first, then user management, the backup and restore wizards,
 * add-on modules, and a closing glossary.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviRen.GalraRo.NET
{   /// <summary>
    /// Structuring of Help topics like Technical Guide, User Guide.
    /// <see cref="ZenviRen.GalraRo.NET.cTopic"/>
    /// </summary>
    [ComVisible(false)]
    public static class cTopic
    {
        public const String about_sec_mgr                 = "100";
        public const String open_sec_mgr                  = "200";
        public const String config_sec_mgr_admin          = "300";
        public const String set_levels_of_security        = "400";
        public const String protect_win_acct              = "500";
        public const String protect_system_before_start   = "600";
        public const String protect_data_encrypt_hd       = "700";
        public const String set_sec_login_methods         = "800";
        public const String review_enable_sec_settings    = "900";
        /// <summary>
        /// First four-digit identifier; from here on, text comparison alone no longer keeps numeric
        /// order.
        /// </summary>
        public const String enroll_fingerprints           = "1000";
        public const String register_java_card            = "1100";
        public const String config_sec_mgr_user           = "1200";
        public const String config_sparekey               = "1300";
        public const String login_sec_mgr                 = "1400";
        public const String manage_users_admin            = "1500";
        public const String manage_add_user               = "1600";
        public const String manage_remove_user            = "1700";
        public const String manage_check_user_status      = "1800";        
        public const String backup_restore                = "1900";
        /// <summary>
        /// Backup wizard pages take 2000 through 2300; the restore wizard and its pages follow at
        /// 2400 through 2800.
        /// </summary>
        public const String backup_wizard                 = "2000";        
        public const String back_wiz_sec_modules          = "2100";
        public const String back_wiz_file_location        = "2200";
        public const String back_wiz_backup_comp          = "2300";
        public const String restore_wizard                = "2400";
        public const String rest_wiz_file_location        = "2500";        
        public const String rest_wiz_security_modules     = "2600";
        public const String rest_wiz_confirmation         = "2700";
        public const String rest_wiz_rest_comp            = "2800";        
        public const String change_sec_mgr_settings       = "2900";
        /// <summary>
        /// Identifiers from 3000 on cover add-on modules, from TPM through file sanitizer.
        /// </summary>
        public const String add_on_modules                = "3000";        
        public const String about_tpm                     = "3100";
        public const String embedded_sec                  = "3200";
        public const String bios_config                   = "3300";
        public const String device_acc_mgr                = "3400";
        public const String pm_sign_chat                  = "3500";
        public const String file_sanitizer                = "3600";
        /// <summary>
        /// Highest identifier, so the sequence ends at 3700.
        /// </summary>
        public const String glossary                      = "3700";

    }
}
