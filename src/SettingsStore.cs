/*
 * Keeps the flashlight app's user preferences in the isolated-storage application settings
 * dictionary and exposes each one as a typed property. Every getter goes through GetSetting, which
 * returns a built-in default until something has been stored under that property's key. Every
 * setter goes through SaveSetting, which changes only the in-memory dictionary. Nothing is written
 * to storage until Commit runs, so callers assign properties first and then commit. A stored
 * index, read through SelectedColor, picks one of six stored palette colours.
 */
using System.IO.IsolatedStorage;
using System.Windows.Media;

namespace FlashlightXT
{
    /// <summary>
    /// Apart from the reference to the shared settings dictionary, the class holds no state; every
    /// value is read from and written to that dictionary on each access.
    /// </summary>
    public class SettingsStore
    {
        public SettingsStore()
        {
            // ApplicationSettings is the application-wide instance, so several SettingsStore
            // objects read and write the same values.
            _userSettings = IsolatedStorageSettings.ApplicationSettings;
        }

        public void Commit()
        {
            // Writes the whole dictionary to isolated storage, including changes made through any
            // instance. Values assigned through the setters since the last save are lost if the
            // app ends before this runs.
            _userSettings.Save();
        }

        T GetSetting<T>(string key, T defaultValue)
        {
            // Checking Contains first lets a missing key return the default without storing it.
            // Users who never set a value therefore follow whatever default the code holds.
            if (_userSettings.Contains(key))
            {
                // This is an unboxing cast. A value stored under the key with a different type,
                // such as an int under SelectedColorIndex instead of a uint, throws
                // InvalidCastException rather than falling back to the default.
                return (T)_userSettings[key];
            }
            return defaultValue;
        }

        void SaveSetting<T>(string key, T value)
        {
            // The indexer adds the key or replaces its value in memory only; it persists after
            // Commit.
            _userSettings[key] = value;
        }

        /// <summary>
        /// The key strings are the names saved in storage. Renaming one hides any value saved
        /// earlier under the old name, and the getter goes back to its default.
        /// </summary>
        const string kRunUnderLockedScreenString = "RunUnderLockedScreen";
        const bool kRunUnderLockedScreenDefault = true;
        public bool RunUnderLockedScreen
        {
            get
            {
                return GetSetting<bool>(kRunUnderLockedScreenString, kRunUnderLockedScreenDefault);
            }
            set
            {
                SaveSetting<bool>(kRunUnderLockedScreenString, value);
            }
        }

        const string kAllowScreenLightString = "AllowScreenLight";
        const bool kAllowScreenLightDefault = false;
        public bool AllowScreenLight
        {
            get
            {
                return GetSetting<bool>(kAllowScreenLightString, kAllowScreenLightDefault);
            }
            set
            {
                SaveSetting<bool>(kAllowScreenLightString, value);
            }
        }

        const string kMinimizeScreenLightAppBarString = "MinimizeScreenLightAppBar";
        const bool kMinimizeScreenLightAppBarDefault = false;
        public bool MinimizeScreenLightAppBar
        {
            get
            {
                return GetSetting<bool>(kMinimizeScreenLightAppBarString, kMinimizeScreenLightAppBarDefault);
            }
            set
            {
                SaveSetting<bool>(kMinimizeScreenLightAppBarString, value);
            }
        }

        const string kShowScreenLightHintTextString = "ShowScreenLightHintText";
        const bool kShowScreenLightHintTextDefault = true;
        public bool ShowScreenLightHintText
        {
            get
            {
                return GetSetting<bool>(kShowScreenLightHintTextString, kShowScreenLightHintTextDefault);
            }
            set
            {
                SaveSetting<bool>(kShowScreenLightHintTextString, value);
            }
        }

        const string kLightUpOnStartString = "LightUpOnStart";
        const bool kLightUpOnStartDefault = true;
        public bool LightUpOnStart
        {
            get
            {
                return GetSetting<bool>(kLightUpOnStartString, kLightUpOnStartDefault);
            }
            set
            {
                SaveSetting<bool>(kLightUpOnStartString, value);
            }
        }

        const string kUseCameraHWButtonString = "UseCameraHWButton";
        const bool kUseCameraHWButtonDefault = true;
        public bool UseCameraHWButton
        {
            get
            {
                return GetSetting<bool>(kUseCameraHWButtonString, kUseCameraHWButtonDefault);
            }
            set
            {
                SaveSetting<bool>(kUseCameraHWButtonString, value);
            }
        }

        const string kConfirmExitString = "ConfirmExit";
        const bool kConfirmExitDefault = false;
        public bool ConfirmExit
        {
            get
            {
                return GetSetting<bool>(kConfirmExitString, kConfirmExitDefault);
            }
            set
            {
                SaveSetting<bool>(kConfirmExitString, value);
            }
        }

        const string kStartInScreenLightModeString = "StartInScreenLightMode";
        const bool kStartInScreenLightModeDefault = false;
        public bool StartInScreenLightMode
        {
            get
            {
                return GetSetting<bool>(kStartInScreenLightModeString, kStartInScreenLightModeDefault);
            }
            set
            {
                SaveSetting<bool>(kStartInScreenLightModeString, value);
            }
        }

        const string kShowInfoBarBatteryStatusString = "ShowInfoBarBatteryStatus";
        const bool kShowInfoBarBatteryStatusDefault = true;
        public bool ShowInfoBarBatteryStatus
        {
            get
            {
                return GetSetting<bool>(kShowInfoBarBatteryStatusString, kShowInfoBarBatteryStatusDefault);
            }
            set
            {
                SaveSetting<bool>(kShowInfoBarBatteryStatusString, value);
            }
        }

        const string kShowInfoBarTimeString = "ShowInfoBarTime";
        const bool kShowInfoBarTimeDefault = true;
        public bool ShowInfoBarTime
        {
            get
            {
                return GetSetting<bool>(kShowInfoBarTimeString, kShowInfoBarTimeDefault);
            }
            set
            {
                SaveSetting<bool>(kShowInfoBarTimeString, value);
            }
        }

        /// <summary>
        /// This must stay above kColorRect0Default. Static field initializers run in textual order,
        /// and declared below it, the initializer at 207 would copy default(Color) instead of
        /// white.
        /// </summary>
        static Color kSelectedColorDefault = Colors.White;
        const string kSelectedColorSettingString = "SelectedColor";
        public Color SelectedColor
        {
            get
            {
                // Maps the stored index to a palette slot. For example, index 3 returns
                // ColorRect3, which is blue unless it has been changed. Any index above 5, such as
                // 9, takes the default branch and yields ColorRect5. There is no setter, so the
                // selection changes through SelectedColorIndex.
                switch (SelectedColorIndex)
                {
                    case 0: return ColorRect0;
                    case 1: return ColorRect1;
                    case 2: return ColorRect2;
                    case 3: return ColorRect3;
                    case 4: return ColorRect4;
                    case 5: return ColorRect5;
                    default:
                        return ColorRect5;
                }
            }
        }

        const string kSelectedColorIndexSettingString = "SelectedColorIndex";
        /// <summary>
        /// With no stored index, slot 0 is selected, and that slot is white by default.
        /// </summary>
        const uint kSelectedColorIndexDefault = 0;
        public uint SelectedColorIndex
        {
            get
            {
                // Because the type is uint, the index cannot be negative, so only values above 5
                // reach the default branch of SelectedColor.
                return GetSetting<uint>(kSelectedColorIndexSettingString, kSelectedColorIndexDefault);
            }
            set
            {
                SaveSetting<uint>(kSelectedColorIndexSettingString, value);
            }
        }

        /// <summary>
        /// Slot 0 starts as the same white used as the selected-colour default.
        /// </summary>
        static Color kColorRect0Default = kSelectedColorDefault;
        const string kColorRect0SettingString = "ColorRect0";
        public Color ColorRect0
        {
            get
            {
                return GetSetting<Color>(kColorRect0SettingString, kColorRect0Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect0SettingString, value);
            }
        }

        /// <summary>
        /// Returns the built-in colour whatever is stored, so assigning it back to ColorRect0
        /// restores the slot.
        /// </summary>
        public Color ColorRect0Default
        {
            get { return kColorRect0Default; }
        }

        static Color kColorRect1Default = Colors.Red;
        const string kColorRect1SettingString = "ColorRect1";
        public Color ColorRect1
        {
            get
            {
                return GetSetting<Color>(kColorRect1SettingString, kColorRect1Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect1SettingString, value);
            }
        }

        public Color ColorRect1Default
        {
            get { return kColorRect1Default; }
        }

        /// <summary>
        /// Arguments are in ARGB order: alpha 255 makes it opaque, with red 0, green 255 and blue
        /// 0.
        /// </summary>
        static Color kColorRect2Default = Color.FromArgb(255, 0, 255, 0);
        const string kColorRect2SettingString = "ColorRect2";
        public Color ColorRect2
        {
            get
            {
                return GetSetting<Color>(kColorRect2SettingString, kColorRect2Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect2SettingString, value);
            }
        }

        public Color ColorRect2Default
        {
            get { return kColorRect2Default; }
        }

        static Color kColorRect3Default = Colors.Blue;
        const string kColorRect3SettingString = "ColorRect3";
        public Color ColorRect3
        {
            get
            {
                return GetSetting<Color>(kColorRect3SettingString, kColorRect3Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect3SettingString, value);
            }
        }

        public Color ColorRect3Default
        {
            get { return kColorRect3Default; }
        }

        static Color kColorRect4Default = Colors.Yellow;
        const string kColorRect4SettingString = "ColorRect4";
        public Color ColorRect4
        {
            get
            {
                return GetSetting<Color>(kColorRect4SettingString, kColorRect4Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect4SettingString, value);
            }
        }

        public Color ColorRect4Default
        {
            get { return kColorRect4Default; }
        }

        /// <summary>
        /// The cyan slot is also what SelectedColor returns for any out-of-range index.
        /// </summary>
        static Color kColorRect5Default = Colors.Cyan;
        const string kColorRect5SettingString = "ColorRect5";
        public Color ColorRect5
        {
            get
            {
                return GetSetting<Color>(kColorRect5SettingString, kColorRect5Default);
            }
            set
            {
                SaveSetting<Color>(kColorRect5SettingString, value);
            }
        }

        public Color ColorRect5Default
        {
            get { return kColorRect5Default; }
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced, so Commit saves the same dictionary
        /// the properties change.
        /// </summary>
        IsolatedStorageSettings _userSettings;
    }
}
