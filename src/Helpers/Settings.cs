/*
 * Reads and writes the post's settings through Xamarin.Essentials Preferences, one key per
 * property named after it. Each property returns its default until a value is stored.
 */
using Xamarin.Essentials;

namespace Prepare_v2.Helpers
{
    /// <summary>
    /// The post's settings, kept on the device.
    /// </summary>
    public static class Settings
    {
        public static string ServerAddress { get => Preferences.Get(nameof(ServerAddress), string.Empty); set => Preferences.Set(nameof(ServerAddress), value); }
        public static string ServerPort { get => Preferences.Get(nameof(ServerPort), string.Empty); set => Preferences.Set(nameof(ServerPort), value); }
        public static string KdsCode { get => Preferences.Get(nameof(KdsCode), string.Empty); set => Preferences.Set(nameof(KdsCode), value); }
        public static string RefreshSeconds { get => Preferences.Get(nameof(RefreshSeconds), string.Empty); set => Preferences.Set(nameof(RefreshSeconds), value); }
        /// <summary>
        /// Booleans are stored as the text bool.ToString gives ("True" or "False") and are read
        /// back with bool.Parse, which throws on any other text.
        /// </summary>
        public static string DeliveryDone { get => Preferences.Get(nameof(DeliveryDone), false.ToString()); set => Preferences.Set(nameof(DeliveryDone), value); }
        public static string DarkMode { get => Preferences.Get(nameof(DarkMode), false.ToString()); set => Preferences.Set(nameof(DarkMode), value); }

        /// <summary>
        /// 1 kitchen, 2 counter; "0" until the post is known.
        /// </summary>
        public static string KdsType { get => Preferences.Get(nameof(KdsType), "0"); set => Preferences.Set(nameof(KdsType), value); }

        /// <summary>
        /// A PickerItems value: which of shift and table the cards show.
        /// </summary>
        public static int ShowItems { get => Preferences.Get(nameof(ShowItems), 0); set => Preferences.Set(nameof(ShowItems), value); }

        /// <summary>
        /// Dark mode gives white text on black, otherwise black text on white; both are computed
        /// from the stored setting on every read.
        /// </summary>
        public static string BackgroundColor => bool.Parse(DarkMode) ? "#000000" : "#FFFFFF";
        public static string TextColor => bool.Parse(DarkMode) ? "#FFFFFF" : "#000000";
    }
}
