/*
 * Stores the sign-in strings as user-scoped settings through ApplicationSettingsBase. One shared
 * instance serves the whole program, and each property reads and writes the base indexer under its
 * own name, falling back to the declared default until a value is set.
 */
using System.Configuration;

namespace BrineRa.MaintenancePro.ProcedureEditor.Properties
{
    /// <summary>
    /// The user settings of the sign-in (LoginModel): the authority, its override, the client id
    /// and the protected tokens.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-synchronized wrapper, so Default can also be read and
        /// written off the UI thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("https://auth.editor.example/")]
        public string DefaultURL
        {
            // The indexer key must equal the property name, because the base class finds the
            // setting's attributes and default by that name; nameof keeps the two matched through
            // a rename.
            get => (string)this[nameof(DefaultURL)];
            set => this[nameof(DefaultURL)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OverriddenURL
        {
            get => (string)this[nameof(OverriddenURL)];
            set => this[nameof(OverriddenURL)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("procedure-editor")]
        public string ClientId
        {
            get => (string)this[nameof(ClientId)];
            set => this[nameof(ClientId)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RefreshToken
        {
            get => (string)this[nameof(RefreshToken)];
            set => this[nameof(RefreshToken)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IdToken
        {
            get => (string)this[nameof(IdToken)];
            set => this[nameof(IdToken)] = value;
        }
    }
}
