/*
 * Holds the monitor's per-user settings on top of ApplicationSettingsBase, which supplies each
 * declared default until a value has been stored for the current user and persists changes only
 * when Save is called. Every property is a thin typed wrapper around the base indexer, keyed by a
 * string that must match the property name exactly. Only PatientFileFolderPath adds logic, falling
 * back to the Desktop when nothing is stored. The room collection and the three string lists are
 * serialized as XML, while flags, limits and plain strings are converted from text defaults.
 */
using CeilingMonitor.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Collections.ObjectModel;

namespace CeilingMonitor
{
    /// <summary>
    /// Every property is user-scoped, so stored values belong to the current Windows user rather
    /// than to the application's own config file.
    /// </summary>
    public sealed class CeilingMonitorSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The room collection's default is an empty string, not a serialized collection, unlike
        /// the string lists below.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue(""), SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public System.Collections.ObjectModel.ObservableCollection<Room> RoomsList
        {
            get
            {
                // The indexer returns object, so each getter casts back; if the key string differs
                // from the property name, the base class cannot find the setting and throws.
                return ((System.Collections.ObjectModel.ObservableCollection<Room>)(this["RoomsList"]));
            }
            set
            {
                this["RoomsList"] = value;
            }
        }

        /// <summary>
        /// The default is an XML-serialized string list with the single entry "Not Specified", so a
        /// fresh user starts with that one choice; WardNames and Radiopharmaceuticals share the
        /// same default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>Not Specified</string>\r\n</ArrayOfString>")]
        public List<string> ChemicalForms
        {
            get { return (List<string>)this["ChemicalForms"]; }
            set { this["ChemicalForms"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>Not Specified</string>\r\n</ArrayOfString>")]
        public List<string> WardNames
        {
            get { return (List<string>)this["WardNames"]; }
            set { this["WardNames"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>Not Specified</string>\r\n</ArrayOfString>")]
        public List<string> Radiopharmaceuticals
        {
            get { return (List<string>)this["Radiopharmaceuticals"]; }
            set { this["Radiopharmaceuticals"] = value; }
        }

        /// <summary>
        /// Free-text setting whose default is the placeholder "This Hospital Name" until the user
        /// replaces it.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("This Hospital Name")]
        public string UserText
        {
            get
            {
                return ((string)(this["UserText"]));
            }
            set
            {
                this["UserText"] = value;
            }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PatientFileFolderPath
        {
            get
            {
                // A null or empty stored value, which includes the declared default, resolves to
                // the current user's Desktop folder, so callers get a folder path rather than the
                // empty default.
                if (string.IsNullOrEmpty((string)this["PatientFileFolderPath"]))
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                else
                    return ((string)(this["PatientFileFolderPath"]));
            }
            set
            {
                // Stores the value as given, without checking that the folder exists; assigning an
                // empty string brings the Desktop fallback back.
                this["PatientFileFolderPath"] = value;
            }
        }

        /// <summary>
        /// Three warning switches, all off by default, whose names match the three integer limits
        /// further down.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WarnIfBackgroundLess
        {
            // The cast unboxes the stored object, so the value must be a bool; when no user value
            // exists, the text default "False" is converted to one.
            get { return ((bool)(this["WarnIfBackgroundLess"])); }
            set { this["WarnIfBackgroundLess"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WarnIfBackgroundGreater
        {
            get { return ((bool)(this["WarnIfBackgroundGreater"])); }
            set { this["WarnIfBackgroundGreater"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WarnIfBackgroundOlder
        {
            get { return ((bool)(this["WarnIfBackgroundOlder"])); }
            set { this["WarnIfBackgroundOlder"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowConfigChecker
        {
            get { return ((bool)(this["ShowConfigChecker"])); }
            set { this["ShowConfigChecker"] = value; }
        }

        /// <summary>
        /// Off by default; the Password setting further down also defaults to an empty string.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RequirePassword
        {
            get { return ((bool)(this["RequirePassword"])); }
            set { this["RequirePassword"] = value; }
        }

        /// <summary>
        /// Editing and deletion of readings are separate switches, both off by default, so each
        /// must be enabled on its own.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowReadingsEditing
        {
            get { return ((bool)(this["AllowReadingsEditing"])); }
            set { this["AllowReadingsEditing"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowReadingsDeletion
        {
            get { return ((bool)(this["AllowReadingsDeletion"])); }
            set { this["AllowReadingsDeletion"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExpectReceivedReadingsToBeDeadtimeCorrected
        {
            get { return ((bool)(this["ExpectReceivedReadingsToBeDeadtimeCorrected"])); }
            set { this["ExpectReceivedReadingsToBeDeadtimeCorrected"] = value; }
        }

        /// <summary>
        /// Default limits are 10, 500 and 7; the setters accept any int, even a lower limit above
        /// the upper one.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int BackgroundLessThanValue
        {
            get { return ((int)(this["BackgroundLessThanValue"])); }
            set { this["BackgroundLessThanValue"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int BackgroundGreaterThanValue
        {
            get { return ((int)(this["BackgroundGreaterThanValue"])); }
            set { this["BackgroundGreaterThanValue"] = value; }
        }

        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public int BackgroundOlderThanValue
        {
            get { return ((int)(this["BackgroundOlderThanValue"])); }
            set { this["BackgroundOlderThanValue"] = value; }
        }

        /// <summary>
        /// Holds the password text exactly as assigned; empty by default.
        /// </summary>
        [UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }
    }
}
