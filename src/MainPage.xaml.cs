using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using Windows.Phone.Media.Capture;
using Windows.Phone.Devices.Power;
using Windows.System.Threading;


namespace FlashlightXT
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Constants

        private const double _kExitQueryRectangleOpacityScreenLight = 0.0;
        private const double _kExitQueryRectangleOpacityLed = 0.95;

        /// <summary>
        /// The maximum time in milliseconds from the start of the first tap to the end of the
        /// second for a double tap.
        /// </summary>
        private const int _kDoubleTapInterval = 500; // 500 milli-seconds
        /// <summary>
        /// The maximum distance on each axis between the two taps of a double tap.
        /// </summary>
        private const int _kDoubleTapMaxSquare = 50; // 50 raster units of maximum gliding distance allowed between 2 tap points

        private const bool _kDoubleTapForScreenlightMode = true;

        /// <summary>
        /// A remaining charge at or below this percentage is shown with the critical battery graph.
        /// </summary>
        private const double _kBatteryCriticalZone = 10.0;
        private const byte kMax = 255;

        #endregion

        #region Fields

        // Localized strings
        private string _warmingUpString;
        private string _turnOnString;
        private string _turnOffString;
        private string _appNameString;
        private string _appVersionString = null;
        private string _appVersionTemplateString;
        private string _emailSubjectTemplateString;

        // Boolean to determine if this page has been obscured and unobscured
        private bool _fScreenLocked = false;

        // Boolean to determine if the off->on transition is taking place or not
        private bool _fLampOn = false;

        // Boolean to determine if we need to call TurnOnCameraLampAsync after OpenForVideoOnlyAsync finishes initializing camera
        private bool _fTurnOnLampWhenInitializationComplete = true;

        // Boolean to determine if we need to call TurnOnCameraLampAsync after Led Pivot is finished loading (layouting)
        private bool _fTurnOnLampWhenLedPivotLoaded = false;

        // Timer to determine if we need to display the Load Progress Indicator
        private DispatcherTimer _loadProgressTimer = null;

        // Theme-aware colors for powered on/off states to draw the Power Button
        private SolidColorBrush _poweredOnBrush = null;
        private SolidColorBrush _poweredOffBrush = null;

        // Colors
        private Color _kColorSilver;
        private Color _kColorOffBlack;
        private Color _kColorAlmostWhite;

        // Application Bar menus for Led and Screenlight mode and color picker page
        private ApplicationBar _colorPickerAppBar;
        private ApplicationBar _ledAppBar;
        private ApplicationBar _screenLightAppBar;

        private ApplicationBarIconButton _appBarPowerButton;

        // Boolean to determine if the App Bar menu items are currently visible
        private bool _fAppBarMenuItemsVisible = false;

        // Boolean to determine if video torch mode is supported on this device
        private bool _fVideoTorchModeSupported = false;

        // Timer to update the current time indicator
        private ThreadPoolTimer _timeIndicatorUpdateTimer = null;

        // Boolean to determine if this page instance navigated to for the first time or the nth time
        private bool _fNewPageInstance = false;

        // Boolean to determine if the OnOpenForVideoOnlyAsyncCompleted() event handler was called before or after the page was loaded
        private bool _fPageLoadCompleted = false;

        // Boolean to determine if the OnOpenForVideoOnlyAsyncCompletedWorker() should be explicitly called in the Loaded event
        private bool _fCallOpenForVideoCompletedWorkerOnPageLoadCompleted;

        // Boolean to determine if we have already registered for power notifications or not
        private bool _fRegisteredForPowerNotifications = false;

        // Boolean to determine if the exit query panel is being animated
        private bool _fAnimatingExitQueryPanel = false;

        // Do we need to toggle Screen light because of a screen lock or double-tap?
        private Point _screenLightManipulationStartedPosition;
        private DateTime _screenLightManipulationStartedTime = DateTime.Now;
        private bool _fFirstTapDone = false;
        private bool _fCancelDoubleTap = false;
        private bool _fScreenLightOn = true;

        // Video Capture Device
        private AudioVideoCaptureDevice _cameraDevice = null;

        // Battery
        private Battery _deviceBattery;

        // Colors
        private bool _fPhoneLightThemeEnabled = false;

        private Rectangle _selectedRect = null;
        private bool _fLightUpOnStart = true;
        private object[] _colorRects;
        private double _selectedHue = 0.0d;
        private double _selectedSaturation = 1.0d;
        private double _selectedBrightness = 1.0d;
        #endregion

        #region Initialization

        public MainPage()
        {
            // Required to initialize variables
            InitializeComponent();

            // This marks a fresh instance, used by the completion worker to apply LightUpOnStart
            // once and by OnNavigatedTo to skip the info bar start-up on the first entry.
            _fNewPageInstance = true;

            // Read the localized strings
            _warmingUpString = (string)(Application.Current.Resources["WarmingUpFlash"]);
            _turnOnString = (string)(Application.Current.Resources["AppBarTurnOn"]);
            _turnOffString = (string)(Application.Current.Resources["AppBarTurnOff"]);
            _appNameString = (string)(Application.Current.Resources["AppName"]);
            _appVersionTemplateString = (string)(Application.Current.Resources["AppVersionTemplate"]);
            _emailSubjectTemplateString = (string)(Application.Current.Resources["EmailSubjectTemplate"]);

            // Read the theme-aware color resources
            _kColorOffBlack = (Color)(Application.Current.Resources["OffBlackColor"]);
            _kColorSilver = (Color)(Application.Current.Resources["SilverColor"]);
            _kColorAlmostWhite = (Color)(Application.Current.Resources["AlmostWhiteColor"]);

            // Get theme-aware colors for the device info bar's foreground
            _poweredOffBrush = (SolidColorBrush)(Application.Current.Resources["OffBlackBrush"]);
            _poweredOnBrush = (SolidColorBrush)(Application.Current.Resources["PhoneAccentBrush"]);

            // Create the Application Bar menus
            _colorPickerAppBar = (ApplicationBar)(Resources["AppBarColorPicker"]);
            _ledAppBar = (ApplicationBar)(Resources["AppBarLed"]);
            _screenLightAppBar = (ApplicationBar)(Resources["AppBarScreenLight"]);
            // Index 0 is the power icon button declared first in AppBarScreenLight, whose label
            // ToggleScreenLight switches.
            _appBarPowerButton = (ApplicationBarIconButton)(_screenLightAppBar.Buttons[0]);

            // By default disable the Power Button
            EnablePowerButton(false);

            // Initialize storyboard transform panels that are moved off-screen by default
            SettingsPageTransform.X = -480;
            AboutPageTransform.X = -480;
            ColorsPageTransform.X = -480;

            _fVideoTorchModeSupported = IsVideoTorchModeSupported(VideoTorchMode.On);

            // If video device doesn't support video torch mode
            // 1) there is no power button
            // 2) there is no warning text block
            // 3) hide locked screen settings
            // 4) inform the user that our app doesn't support their device
            if (!_fVideoTorchModeSupported)
            {
                PowerButtonCanvas.Visibility = Visibility.Collapsed;
                NoFlashPanel.Visibility = Visibility.Visible;
                // Without a torch, the lock screen and light-on-start options cannot apply, and
                // screen light must stay allowed, so these settings are forced and their
                // checkboxes disabled.
                App.UserSettings.RunUnderLockedScreen = false;
                RunUnderLockedScreenCheckBox.IsEnabled = false;
                App.UserSettings.AllowScreenLight = true;
                AllowScreenLightCheckBox.IsEnabled = false;
                App.UserSettings.LightUpOnStart = false;
                LightUpOnStartCheckBox.IsEnabled = false;
            }

            // Honour the startup setting in this new page instance
            if (!_fVideoTorchModeSupported && (App.UserSettings.StartInScreenLightMode == true))
            {
                MainPivot.SelectedItem = ScreenLightPivotItem;
            }

            _deviceBattery = Battery.GetDefault();
            _fPhoneLightThemeEnabled = IsPhoneLightThemeEnabled();
            _colorRects = new object[6];
            InitializeColorRect(ColorRect0, App.UserSettings.ColorRect0, 0);
            InitializeColorRect(ColorRect1, App.UserSettings.ColorRect1, 1);
            InitializeColorRect(ColorRect2, App.UserSettings.ColorRect2, 2);
            InitializeColorRect(ColorRect3, App.UserSettings.ColorRect3, 3);
            InitializeColorRect(ColorRect4, App.UserSettings.ColorRect4, 4);
            InitializeColorRect(ColorRect5, App.UserSettings.ColorRect5, 5);
            // SelectedColorIndex must be 0..5, or the array index throws.
            SelectRectangle((Rectangle)_colorRects[(int)App.UserSettings.SelectedColorIndex]);

            // Setup text blocks
            String appNameStringUpperCase = _appNameString.ToUpper();

            InfoText.Text = appNameStringUpperCase;
            SettingsAppNameBlock.Text = appNameStringUpperCase;
            AboutAppNameBlock.Text = appNameStringUpperCase;
            ColorsAppNameBlock.Text= appNameStringUpperCase;
        }

        // Run code after the visuals are loaded up
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable application idle detection for this page to keep screen active
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;

            // Events to be handled when obscured (e.g., due to a lock screen appearing or a toast notification shown)
            PhoneApplicationFrame currentFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (currentFrame != null)
            {
                // Loaded runs again when the page is re-entered, so the handlers are removed first
                // to keep each subscribed once.
                currentFrame.Obscured -= RootFrame_Obscured;
                currentFrame.Unobscured -= RootFrame_Unobscured;
                currentFrame.Obscured += RootFrame_Obscured;
                currentFrame.Unobscured += RootFrame_Unobscured;
            }

            // Show/hide the device indicator bar as necessary
            SetDeviceInfoBarVisibility(App.UserSettings.ShowInfoBarTime || App.UserSettings.ShowInfoBarBatteryStatus);

            //
            // Sync all settings to UI
            //
            RunUnderLockedScreenCheckBox.IsChecked = App.UserSettings.RunUnderLockedScreen;
            AllowScreenLightCheckBox.IsChecked = App.UserSettings.AllowScreenLight;
            MinimizeScreenLightAppBarCheckBox.IsChecked = App.UserSettings.MinimizeScreenLightAppBar;
            LightUpOnStartCheckBox.IsChecked = App.UserSettings.LightUpOnStart;
            UseCameraHWButtonCheckBox.IsChecked = App.UserSettings.UseCameraHWButton;
            ConfirmExitCheckBox.IsChecked = App.UserSettings.ConfirmExit;
            ShowInfoBarTimeCheckBox.IsChecked = App.UserSettings.ShowInfoBarTime;
            ShowInfoBarBatteryStatusCheckBox.IsChecked = App.UserSettings.ShowInfoBarBatteryStatus;

            // Set appBar state for Screen light
            if (App.UserSettings.MinimizeScreenLightAppBar)
            {
                _screenLightAppBar.Mode = ApplicationBarMode.Minimized;
            }
            else
            {
                _screenLightAppBar.Mode = ApplicationBarMode.Default;
            }

            ScreenLightRectangle.Fill = new SolidColorBrush(App.UserSettings.SelectedColor);

            // Initialize app bar here ...
            if (!_fVideoTorchModeSupported)
            {
                // No Led App bar on pages where the Flash button is not supported
                if (MainPivot.SelectedItem.Equals(ScreenLightPivotItem))
                {
                    ApplicationBar = _screenLightAppBar;
                }
                else
                {
                    ApplicationBar = _ledAppBar;
                }
            }

            // Read config from settings store as we need to run this only once, even if this function is called multiple times due to obscuring and unobscuring
            _fLightUpOnStart = App.UserSettings.LightUpOnStart;

            SyncShowBatteryStatusSetting();
            SyncShowCurrentTimeSetting();

            // If the Camera Flash SBC event fired before the page was loaded (glitch in older 7720 RTM version) then call this method explicitly
            if (_fVideoTorchModeSupported)
            {
                if (_fCallOpenForVideoCompletedWorkerOnPageLoadCompleted)
                {
                    OnOpenForVideoOnlyAsyncCompletedWorker();
                    _fCallOpenForVideoCompletedWorkerOnPageLoadCompleted = false;
                }
            }

            // This is set last, so a completion callback arriving from now on runs the worker
            // immediately.
            _fPageLoadCompleted = true;
        }

        // Run repeatedly every time the page is re-entered
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (App.UserSettings.AllowScreenLight)
            {
                // Create and add the Screen Light Conveyor Pivot item to the Main Pivot control
                InsertScreenLightPivotItem();
            }
            else
            {
                RemoveScreenLightPivotItem();
            }

            if (_fVideoTorchModeSupported)
            {
                // Start video recorder, prepare camera flash
                InitializeVideoCamera();
            }

            // Listen for the hardware camera button events
            CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;

            // Initialize timers, determine battery levels and start listening for updates if we are not returning from a disabled state
            // i.e do not execute this in OnContinue()
            if (!_fNewPageInstance)
            {
                // On the first entry, Loaded starts these components through
                // SyncShowBatteryStatusSetting and SyncShowCurrentTimeSetting.
                StartUpDeviceInfoBarComponents();
            }

            base.OnNavigatedTo(e);
        }

        // Run repeatedly when we leave this page
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Stop listening for the hardware camera button events
            CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;

            // Remember if the lamp was on or off so we know for our next OnOpenForVideoOnlyAsyncCompletedWorker() when we re-enter the page

            _fTurnOnLampWhenInitializationComplete = _fLampOn;

            // Make power buttons look off, disable the power button. It will get enabled in OnOpenForVideoOnlyAsyncCompletedWorker() which gets
            // called whenever we re-enter this page. Even if the camera is already initialized, we'll get a call to OnOpenForVideoOnlyAsyncCompletedWorker so
            // we don't have to manually call it here.
            PowerButton.BorderBrush = _poweredOffBrush;
            EnablePowerButton(false);

            // Release video camera resources so that next app which enters foreground will not find them unavailable
            TerminateVideoCamera();

            // Remember state for next startup session
            if (!_fVideoTorchModeSupported)
            {
                // Only devices without a torch remember the selected pivot, because only there can
                // the app start in screen light mode.
                App.UserSettings.StartInScreenLightMode = MainPivot.SelectedItem.Equals(ScreenLightPivotItem);
            }

            // We need to clean up the exit panel because the call to NavigationService.RemoveBackEntry() is
            // fouling up our animations
            if (ExitQueryPanel.Visibility == Visibility.Visible)
            {
                CleanUpAfterExitQueryPanel();
            }

            // We need to hide menus before the animations become invisible
            if (_fAppBarMenuItemsVisible)
            {
                // The menu is closed without animation because storyboards started during
                // navigation away would not be seen.
                if (ApplicationBar == _ledAppBar)
                {
                    LedAppBar_StateChangedWorker(false, false);
                }
                else
                {
                    ScreenLightAppBar_StateChangedWorker(false);
                }
            }

            // Stop updating battery usage and absolute time (to save power)
            // i.e do not execute this in OnPause()
            ShutDownDeviceInfoBarComponents();

            // From now on OnNavigatedTo treats entries as returns and restarts the info bar
            // components itself. On the first entry, Loaded does this through the Sync methods.
            _fNewPageInstance = false;

            base.OnNavigatedFrom(e);
        }

        #endregion

        #region App and Page Lifetime Handlers

        // Handling obscured and unobscured screen events
        private void RootFrame_Obscured(object sender, ObscuredEventArgs e)
        {
            // Only the first locked obscuring is handled. Repeated Obscured events, and obscuring
            // by toasts or calls that don't lock, leave the lamp and camera alone.
            if ((e.IsLocked) && !_fScreenLocked)
            {
                _fScreenLocked = true;

                ShutDownDeviceInfoBarComponents();

                if (_fVideoTorchModeSupported)
                {
                    //
                    // If lamp is on and 'on locked screen' setting is not enabled
                    // then turn off the lamp without clicking it
                    //
                    if (_fLampOn)
                    {
                        if (!App.UserSettings.RunUnderLockedScreen)
                        {
                            // This runs the same toggle a tap uses but skips the spin animation,
                            // so the border colour is set to off by hand.
                            ToggleCameraLamp();
                            PowerButton.BorderBrush = _poweredOffBrush;

                            // When we return from this locked and obscured state, we must power on the lamp again
                            _fTurnOnLampWhenInitializationComplete = true;
                        }
                        else
                        {
                            // When running under the lock screen is allowed and the lamp is on,
                            // the camera stays open and the lamp lit. The info bar has already
                            // been shut down.
                            return;
                        }
                    }
                    else
                    {
                        _fTurnOnLampWhenInitializationComplete = false;
                    }

                    EnablePowerButton(false);
                    // The camera is released while locked. RootFrame_Unobscured reopens it.
                    TerminateVideoCamera();
                }
            }
        }

        private void RootFrame_Unobscured(object sender, EventArgs e)
        {
            _fScreenLocked = false;

            // Unobscured restarts the info bar unconditionally, pairing with the shutdown done on
            // lock.
            StartUpDeviceInfoBarComponents();

            if (_fVideoTorchModeSupported)
            {
                InitializeVideoCamera();
            }
        }

        private void StartUpDeviceInfoBarComponents()
        {
            // Battery registration is guarded inside UpdatePowerNotificationRegistration, so
            // calling this more than once does not double-subscribe.
            if (App.UserSettings.ShowInfoBarBatteryStatus)
            {
                UpdateBatteryStatusIndicator();
                UpdatePowerNotificationRegistration(true);
            }

            if (App.UserSettings.ShowInfoBarTime)
            {
                UpdateCurrentTimeIndicator();
            }
        }

        private void ShutDownDeviceInfoBarComponents()
        {
            if (App.UserSettings.ShowInfoBarBatteryStatus)
            {
                UpdatePowerNotificationRegistration(false);
            }

            // The timer is cancelled regardless of the time setting, so a timer armed before the
            // setting changed cannot keep firing.
            if (_timeIndicatorUpdateTimer != null)
            {
                _timeIndicatorUpdateTimer.Cancel();
                _timeIndicatorUpdateTimer = null;
            }
        }

        private void LoadProgressTimer_Tick(object sender, EventArgs e)
        {
            // Null means the tick was already handled. The timer is one-shot in effect: stopped,
            // unhooked and dropped on the first tick.
            if (_loadProgressTimer != null)
            {
                _loadProgressTimer.Stop();
                _loadProgressTimer.Tick -= LoadProgressTimer_Tick;
                _loadProgressTimer = null;

                // The spinner is shown only if the camera hasn't finished opening within the
                // one-second interval, so fast opens never flash it.
                if (_cameraDevice == null)
                {
                    ShowIndeterminateStatus(true, _warmingUpString);
                }
            }
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //
            // If Settings Page is visible then slide it down and show the Main Pivot page with a built-in animation
            //
            if ((SettingsPage.Visibility == Visibility.Visible) && (SettingsPageTransform.X == 0))
            {
                MainPivot.IsLocked = false;

                // Setup screen light support settings
                if (AllowScreenLightCheckBox.IsChecked != App.UserSettings.AllowScreenLight)
                {
                    if (AllowScreenLightCheckBox.IsChecked == true)
                    {
                        InsertScreenLightPivotItem();
                    }
                    else
                    {
                        // Select the LED pivot before removing the screen pivot, so the pivot
                        // never holds a selection pointing at a removed item.
                        MainPivot.SelectedItem = LedPivotItem;
                        RemoveScreenLightPivotItem();
                    }

                    App.UserSettings.AllowScreenLight = AllowScreenLightCheckBox.IsChecked == true;
                }

                // Screen Light App Bar
                if (MinimizeScreenLightAppBarCheckBox.IsChecked == true)
                    _screenLightAppBar.Mode = ApplicationBarMode.Minimized;
                else
                    _screenLightAppBar.Mode = ApplicationBarMode.Default;
                App.UserSettings.MinimizeScreenLightAppBar = MinimizeScreenLightAppBarCheckBox.IsChecked == true;

                // Change Help text for Screen Light mode
                ScreenLightDoubleTapHint.Visibility = (App.UserSettings.MinimizeScreenLightAppBar ? Visibility.Visible : Visibility.Collapsed);

                // Screenlight Mode MUST be full height so fix it in case adjustments were made on the Settings page
                ResetScreenLightRectangleLayout();

                // Lock Screen Setting: If checkbox is unchecked then don't allow continuous functioning of the app
                App.UserSettings.RunUnderLockedScreen = RunUnderLockedScreenCheckBox.IsChecked == true;

                // Remember this setting across app restarts
                App.UserSettings.LightUpOnStart = LightUpOnStartCheckBox.IsChecked == true;
                App.UserSettings.UseCameraHWButton = UseCameraHWButtonCheckBox.IsChecked == true;
                App.UserSettings.ConfirmExit = ConfirmExitCheckBox.IsChecked == true;

                // Device Info Bar settings
                if (App.UserSettings.ShowInfoBarTime != ShowInfoBarTimeCheckBox.IsChecked)
                {
                    // IsChecked is a nullable bool. These checkboxes are not three-state, so the
                    // cast never receives null here.
                    App.UserSettings.ShowInfoBarTime = (bool)ShowInfoBarTimeCheckBox.IsChecked;
                    SyncShowCurrentTimeSetting();
                }

                if (App.UserSettings.ShowInfoBarBatteryStatus != ShowInfoBarBatteryStatusCheckBox.IsChecked)
                {
                    App.UserSettings.ShowInfoBarBatteryStatus = (bool)ShowInfoBarBatteryStatusCheckBox.IsChecked;
                    SyncShowBatteryStatusSetting();
                }

                SetDeviceInfoBarVisibility(App.UserSettings.ShowInfoBarTime || App.UserSettings.ShowInfoBarBatteryStatus);

                SettingsPageHideStoryboard.Begin();
                e.Cancel = true;
            }
            //
            // If About Page is visible then slide it down and show the Main Pivot page with a built-in animation
            //
            else if ((AboutPage.Visibility == Visibility.Visible) && (AboutPageTransform.X == 0))
            {
                MainPivot.IsLocked = false;
                SetDeviceInfoBarVisibility(App.UserSettings.ShowInfoBarTime || App.UserSettings.ShowInfoBarBatteryStatus);
                AboutPageHideStoryboard.Begin();
                e.Cancel = true;
            }
            //
            // If Colors Page is visible then slide it down and show the Main Pivot page with a built-in animation
            //
            else if ((ColorsPage.Visibility == Visibility.Visible) && (ColorsPageTransform.X == 0))
            {
                MainPivot.IsLocked = false;

                // Write user's selected color choice back to the isolated storage user settings store
                uint index = Convert.ToUInt32(_selectedRect.Tag);
                // Tag holds "0".."5" from the XAML, matching the index used for _colorRects and
                // the settings slots.
                App.UserSettings.SelectedColorIndex = index;
                App.UserSettings.ColorRect0 = GetColorRectColor(0);
                App.UserSettings.ColorRect1 = GetColorRectColor(1);
                App.UserSettings.ColorRect2 = GetColorRectColor(2);
                App.UserSettings.ColorRect3 = GetColorRectColor(3);
                App.UserSettings.ColorRect4 = GetColorRectColor(4);
                App.UserSettings.ColorRect5 = GetColorRectColor(5);
                ScreenLightRectangle.Fill = new SolidColorBrush(App.UserSettings.SelectedColor);

                SetDeviceInfoBarVisibility(App.UserSettings.ShowInfoBarTime || App.UserSettings.ShowInfoBarBatteryStatus);
                ColorsPageHideStoryboard.Begin();
                e.Cancel = true;
            }
            //
            // If no special window is open, then slide the exit query panel
            //
            else if (App.UserSettings.ConfirmExit)
            {
                // While the exit panel is sliding, Back is swallowed so show and hide storyboards
                // cannot overlap.
                if (!_fAnimatingExitQueryPanel)
                {
                    if (ExitQueryPanel.Visibility != Visibility.Visible)
                    {
                        // With ConfirmExit on, Back never leaves the page directly. The first
                        // press shows the panel, and a second press hides it again. Only the Yes
                        // button terminates.
                        e.Cancel = true;
                        ShowExitQueryPanel();
                    }
                    else
                    {
                        e.Cancel = true;
                        HideExitQueryPanel();
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion

        #region Led mode handler functions

        // Handling App bar state change events, pass false for animate if during navigation away from this page
        private void LedAppBar_StateChangedWorker(bool fMenuItemsVisible, bool fAnimate)
        {
            _fAppBarMenuItemsVisible = fMenuItemsVisible;

            if (fMenuItemsVisible)
            {
                if (fAnimate)
                {
                    // Hide the text.
                    InfoTextHideStoryboard.Begin();
                }
                else
                {
                    // Without animation the text jumps straight to the storyboard's end value.
                    // This is used while navigating away, when storyboards would not run.
                    InfoTextTranslateTransform.Y = (double)InfoTextHideAnimation.To;
                }
            }
            else
            {
                if (fAnimate)
                {
                    // Show the text.
                    InfoTextShowStoryboard.Begin();
                }
                else
                {
                    InfoTextTranslateTransform.Y = (double)InfoTextShowAnimation.To;
                }
            }
        }

        private void LedAppBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            LedAppBar_StateChangedWorker(e.IsMenuVisible, true);
        }

        // Power button handler
        private void PowerButton_Click(object sender, RoutedEventArgs e)
        {
            HandlePowerButtonPress();
        }

        #endregion

        #region Screen Light and Exit query handler functions

        // Handling App bar state change events
        private void ScreenLightAppBar_StateChangedWorker(bool fMenuItemsVisible)
        {
            if (fMenuItemsVisible)
            {
                SetDeviceInfoBarForeground(_screenLightAppBar.ForegroundColor);
                DeviceInfoBarShowStoryboard.Begin();
            }
            else
            {
                SetDeviceInfoBarForeground(_kColorSilver);
                DeviceInfoBarHideStoryboard.Begin();
            }

            _fAppBarMenuItemsVisible = fMenuItemsVisible;
        }

        private void ScreenLightAppBar_StateChanged(object sender, ApplicationBarStateChangedEventArgs e)
        {
            ScreenLightAppBar_StateChangedWorker(e.IsMenuVisible);
        }

        // Camera hardware button handler event
        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            // The shutter event is handled on the UI thread through the dispatcher, because it
            // touches controls and the pivot selection.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (App.UserSettings.UseCameraHWButton)
                {
                    if (MainPivot.SelectedItem.Equals(LedPivotItem))
                    {
                        // In Led mode we must do validation in case the lamp is still warming up
                        if (IsPowerButtonEnabled())
                        {
                            HandlePowerButtonPress();
                        }
                    }
                    else
                    {
                        ToggleScreenLight();
                    }
                }
            });
        }

        // Exit QUERY panel Yes handler
        private void ExitQueryYesButton_Click(object sender, RoutedEventArgs e)
        {
            // The camera is released and settings are committed before Terminate, because
            // Terminate ends the process without running navigation handlers.
            this.Dispatcher.BeginInvoke(() =>
            {
                TerminateVideoCamera();

                if (!_fVideoTorchModeSupported)
                {
                    App.UserSettings.StartInScreenLightMode = MainPivot.SelectedItem.Equals(ScreenLightPivotItem);
                }

                // Save whatever changes have been done to the config settings in this page
                App.UserSettings.Commit();

                Application.Current.Terminate();
            });
        }

        // Exit QUERY panel No handler
        private void ExitQueryNoButton_Click(object sender, RoutedEventArgs e)
        {
            HideExitQueryPanel();
        }

        private void UseCameraHWButtonCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            App.UserSettings.UseCameraHWButton = true;
        }

        private void UseCameraHWButtonCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            App.UserSettings.UseCameraHWButton = false;
        }

        private void RunUnderLockedScreenCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            App.UserSettings.RunUnderLockedScreen = true;
        }

        private void RunUnderLockedScreenCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            App.UserSettings.RunUnderLockedScreen = false;
        }

        private void ToggleScreenLight()
        {
            // When switching from Screen Light ON mode to Screen Light OFF mode by click or double tap, the screen should switch off
            if (_fScreenLightOn)
            {
                // App bar
                _screenLightAppBar.ForegroundColor = _kColorSilver;
                _appBarPowerButton.Text = _turnOnString;

                // Opacity 0 leaves the rectangle in place, so it still receives the taps used to
                // switch the light back on.
                ScreenLightRectangle.Opacity = _kExitQueryRectangleOpacityScreenLight;
                // The double-tap hint is shown only when the app bar is minimised, the state in
                // which the hint says to double tap.
                ScreenLightDoubleTapHint.Visibility = (App.UserSettings.MinimizeScreenLightAppBar ? Visibility.Visible : Visibility.Collapsed);
                ScreenLightHintTextContainer.Visibility = (App.UserSettings.ShowScreenLightHintText ? Visibility.Visible : Visibility.Collapsed);

                _fScreenLightOn = false;
            }
            // When switching from Screen Light OFF mode by touching or double tapping, the screen should come up at the specified light level
            else
            {
                // App bar
                _screenLightAppBar.ForegroundColor = _kColorAlmostWhite;
                _appBarPowerButton.Text = _turnOffString;

                ScreenLightRectangle.Opacity = 1.0;
                ScreenLightHintTextContainer.Visibility = Visibility.Collapsed;
                _fScreenLightOn = true;
            }
        }

        private void AppBarPowerButton_Click(object sender, EventArgs e)
        {
            ToggleScreenLight();
        }

        // Rectangle touch handler event
        private void ScreenLightRectangle_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // A first tap older than the 500 ms interval is discarded, so this touch starts a new
            // pair.
            if (_fFirstTapDone)
            {
                if ((DateTime.Now - _screenLightManipulationStartedTime).TotalMilliseconds > _kDoubleTapInterval)
                {
                    _fFirstTapDone = false;
                }
            }

            if (!_fFirstTapDone)
            {
                _screenLightManipulationStartedTime = DateTime.Now;
                // The position of the first tap of a pair is kept and compared with the second
                // tap's position in ManipulationCompleted.
                _screenLightManipulationStartedPosition = new Point(e.ManipulationOrigin.X, e.ManipulationOrigin.Y);
                _fCancelDoubleTap = false;
            }

            double h;
            // While the rectangle spans the full content height, it is shortened by the current
            // app bar size and top-aligned so it stops above the bar.
            // ResetScreenLightRectangleLayout restores full height.
            if (ScreenLightRectangle.ActualHeight >= Application.Current.Host.Content.ActualHeight)
            {
                if (ApplicationBar.Mode == ApplicationBarMode.Default)
                {
                    h = Application.Current.Host.Content.ActualHeight - ApplicationBar.DefaultSize;
                }
                else
                {
                    h = Application.Current.Host.Content.ActualHeight - ApplicationBar.MiniSize;
                }
                ScreenLightRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                ScreenLightRectangle.Height = h;
            }
        }

        // Rectangle touch handler event
        private void ScreenLightRectangle_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Any movement turns the touch into a drag, which cannot count toward a double tap.
            _fCancelDoubleTap = true;
        }

        // Rectangle touch handler event
        private void ScreenLightRectangle_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (!_fCancelDoubleTap)
            {
                // The elapsed time is measured from the first tap's start, so both taps together
                // must fit in 500 ms.
                if ((DateTime.Now - _screenLightManipulationStartedTime).TotalMilliseconds <= _kDoubleTapInterval)
                {
                    if (_fFirstTapDone == false)
                    {
                        _fFirstTapDone = true;
                        return;
                    }
                    else if ((Math.Abs(_screenLightManipulationStartedPosition.X - e.ManipulationOrigin.X) < _kDoubleTapMaxSquare)
                                &&
                             (Math.Abs(_screenLightManipulationStartedPosition.Y - e.ManipulationOrigin.Y) < _kDoubleTapMaxSquare))
                    {
                        ToggleScreenLight();
                    }
                    // After a second tap the pair is always reset, whether or not it toggled, so a
                    // third tap starts fresh.
                    _fFirstTapDone = false;
                }
                else
                {
                    _fFirstTapDone = false;
                }
            }
            else
            {
                _fFirstTapDone = false;
            }
        }

        #endregion

        #region Color Picker

        private void SetupColorPickerPage()
        {
            // The picker starts from hue 180 with the strip at Y = 0. This matches the wrap
            // formula in HueRect_ManipulationDelta, where Y = 0 selects hue 180.
            _selectedHue = 180.0;
            _selectedSaturation = 1.0;
            _selectedBrightness = 1.0;

            HueRectTransform.Y = 0;
            SaturationBrightnessIndicatorTransform.X = SaturationBrightnessRect.ActualWidth / 2;
            SaturationBrightnessIndicatorTransform.Y = SaturationBrightnessRect.ActualHeight / 2;
            // The indicator's canvas is clipped to the current size of the saturation and
            // brightness area, so the ring cannot be drawn outside it.
            SaturationBrightnessGeometry.Rect = new Rect(0.0, 0.0, SaturationBrightnessRect.ActualWidth, SaturationBrightnessRect.ActualHeight);

            Color color = ((SolidColorBrush)_selectedRect.Fill).Color;
            double h, s, v;
            RGB2HSV(color, out h, out s, out v);
            UpdateSampleRect(h);
        }

        private void ColorsMenuItem_Click(object sender, EventArgs e)
        {
            ApplicationBar = _colorPickerAppBar;
            ScreenLightAppBar_StateChangedWorker(false);
            ColorsPage.Visibility = Visibility.Visible;
            // X is set to 0 before the storyboard starts, which also lets the Back handler treat
            // the page as open right away.
            ColorsPageTransform.X = 0;
            SetupColorPickerPage();
            SetDeviceInfoBarVisibility(false);
            ColorsPageShowStoryboard.Begin();
            MainPivot.IsLocked = true;
        }

        #endregion

        #region Menu Handling

        // Handling About/Settings menu
        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            // The app bar is hidden and the pivot locked while the overlay page is up, so pivot
            // swipes and menu items can't act underneath it. The matching hide handlers undo both.
            ApplicationBar.IsVisible = false;
            SettingsPage.Visibility = Visibility.Visible;
            SettingsPageTransform.X = 0;
            SettingsPage_SetCheckBoxVisibility(Visibility.Visible);
            SetDeviceInfoBarVisibility(false);
            SettingsPageShowStoryboard.Begin();
            MainPivot.IsLocked = true;
        }

        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            ApplicationBar.IsVisible = false;
            AboutPage.Visibility = Visibility.Visible;
            AboutPageTransform.X = 0;
            SetDeviceInfoBarVisibility(false);
            AboutPageShowStoryboard.Begin();

            // Fill in the app version for the first time
            if (_appVersionString == null)
            {
                _appVersionString = GetAppMajorMinorVersion();
                AppNameAndVersionTextBlock.Text = String.Format(_appVersionTemplateString, _appVersionString);
            }

            MainPivot.IsLocked = true;
        }

        // About page: rate and review button handler
        private void RateAndReview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // InvalidOperationException from Show is swallowed. Launching a task while another
                // is being shown throws this on the platform.
                MarketplaceReviewTask rateAndReview = new MarketplaceReviewTask();
                rateAndReview.Show();
            }
            catch (InvalidOperationException)
            {
            }
        }

        // About page: Provide Feedback button handler
        private void ProvideFeedback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get device info
                string deviceName = DeviceStatus.DeviceName;
                string deviceManufacturer = DeviceStatus.DeviceManufacturer;

                // Compose e-mail (fixed recipient as developer) with app name, version, device name and device manufacturer
                EmailComposeTask emailComposeTask = new EmailComposeTask();
                emailComposeTask.To = "developer@app-feedback.example";
                emailComposeTask.Subject = String.Format(_emailSubjectTemplateString, _appNameString, _appVersionString, deviceManufacturer, deviceName);
                emailComposeTask.Show();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ExitQueryPanelShowStoryboard_Completed(object sender, EventArgs e)
        {
            _fAnimatingExitQueryPanel = false;
        }

        // Setting Device Info Bar foreground color
        private void SetDeviceInfoBarForeground(Color color)
        {
            DeviceInfoDummyText.Foreground = new SolidColorBrush(color);
        }

        // Setting Device Info Bar background color
        private void SetDeviceInfoBarBackground(Color color)
        {
            DeviceInfoBar.Background = new SolidColorBrush(color);
        }

        // Setting the visibility of the Device Info Bar
        private void SetDeviceInfoBarVisibility(bool fVisible)
        {
            DeviceInfoBar.Visibility = (fVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        // Show exit query panel
        private void ShowExitQueryPanel()
        {
            ExitQueryPanelYesButton.IsEnabled = true;
            ExitQueryPanelNoButton.IsEnabled = true;

            ExitQueryPanel.Visibility = Visibility.Visible;
            ExitQueryRectangle.Visibility = Visibility.Visible;
            MainPivot.IsLocked = true;
            ApplicationBar.IsVisible = false;
            _fAnimatingExitQueryPanel = true;

            if (MainPivot.SelectedItem.Equals(LedPivotItem))
            {
                // In LED mode the backdrop darkens to 0.95. In screen light mode it stays at 0, so
                // the light colour is not dimmed by the exit prompt.
                ExitQueryRectangleShowAnimation.To = _kExitQueryRectangleOpacityLed;
            }
            else
            {
                ExitQueryRectangleShowAnimation.To = _kExitQueryRectangleOpacityScreenLight;
            }

            ExitQueryPanelShowStoryboard.Begin();
        }

        // Clean up after the exit panel is gone
        private void CleanUpAfterExitQueryPanel()
        {
            ExitQueryPanel.Visibility = Visibility.Collapsed;
            ExitQueryRectangle.Opacity = 0;
            ExitQueryPanelTransform.X = -480;
            ExitQueryRectangle.Visibility = Visibility.Collapsed;
            MainPivot.IsLocked = false;
            ApplicationBar.IsVisible = true;
        }

        private void ExitQueryPanelHideStoryboard_Completed(object sender, EventArgs e)
        {
            CleanUpAfterExitQueryPanel();
            _fAnimatingExitQueryPanel = false;
        }

        // Hide exit query panel
        private void HideExitQueryPanel()
        {
            // The buttons are disabled first, so Yes cannot be tapped while the panel slides away.
            ExitQueryPanelYesButton.IsEnabled = false;
            ExitQueryPanelNoButton.IsEnabled = false;

            // This flag is cleared in ExitQueryPanelHideStoryboard_Completed. Until then the Back
            // handler ignores presses.
            _fAnimatingExitQueryPanel = true;

            if (MainPivot.SelectedItem.Equals(LedPivotItem))
            {
                // The hide animation starts from the opacity the show animation ended at, so the
                // backdrop doesn't jump.
                ExitQueryRectangleHideAnimation.From = _kExitQueryRectangleOpacityLed;
            }
            else
            {
                ExitQueryRectangleHideAnimation.From = _kExitQueryRectangleOpacityScreenLight;
            }

            ExitQueryPanelHideStoryboard.Begin();
        }

        #endregion

        #region About and Settings Pages

        private void SettingsPageHideStoryboard_Completed(object sender, EventArgs e)
        {
            SettingsPage.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
            SettingsScrollViewer.ScrollToVerticalOffset(0);
            SettingsPage_SetCheckBoxVisibility(Visibility.Collapsed);
        }

        private void AboutPageHideStoryboard_Completed(object sender, EventArgs e)
        {
            AboutPage.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        private void ColorsPageHideStoryboard_Completed(object sender, EventArgs e)
        {
            ColorsPage.Visibility = Visibility.Collapsed;
            // The colour picker swaps in its own app bar, and closing it always returns to the
            // screen light bar, because the picker is opened only from that bar.
            ApplicationBar = _screenLightAppBar;
        }

        #endregion

        #region Power Button animations

        private void PowerButtonSpinPhase1Storyboard_Completed(object sender, EventArgs e)
        {
            // The border colour flips at the midpoint of the spin, when the button is edge-on at
            // 90 degrees, so the change is hidden.
            if (PowerButton.BorderBrush == _poweredOffBrush)
            {
                PowerButton.BorderBrush = _poweredOnBrush;
            }
            else
            {
                PowerButton.BorderBrush = _poweredOffBrush;
            }

            StartPowerButtonSpinPhase2Storyboard();
        }

        private void PowerButtonSpinPhase2Storyboard_Completed(object sender, EventArgs e)
        {
            // The button is re-enabled only after the second spin phase completes. This makes the
            // whole toggle and animation behave as one step.
            EnablePowerButton(true);

            // This must be the first time a particular page instance is navigated to
            if (ApplicationBar == null)
            {
                ApplicationBar = _ledAppBar;
            }
        }

        private void StartPowerButtonSpinPhase1Storyboard()
        {
            // Animations run only when they can be seen. When locked or on the screen pivot, the
            // completed handler is called directly, so the border and enabled state still advance.
            if (!_fScreenLocked && (MainPivot.SelectedItem.Equals(LedPivotItem)))
            {
                PowerButtonSpinPhase1Storyboard.Begin();
            }
            else
            {
                PowerButtonSpinPhase1Storyboard_Completed(null, null);
            }
        }

        private void StartPowerButtonSpinPhase2Storyboard()
        {
            if (!_fScreenLocked && (MainPivot.SelectedItem.Equals(LedPivotItem)))
            {
                PowerButtonSpinPhase2Storyboard.Begin();
            }
            else
            {
                PowerButtonSpinPhase2Storyboard_Completed(null, null);
            }
        }

        #endregion

        #region Camera lamp toggle

        // Use false for OpenForVideoOnlyAsync() update and true for _power button activity update
        private void ShowIndeterminateStatus(bool fShow, string text = "")
        {
            // While locked, the progress indicator is forced hidden whatever the caller asks.
            if (_fScreenLocked)
            {
                fShow = false;
            }

            StatusIndicator.IsIndeterminate = fShow;
            StatusIndicator.IsVisible = fShow;

            if (fShow)
            {
                StatusIndicator.Text = text;
            }
        }

        void OnOpenForVideoOnlyAsyncCompletedWorker()
        {
            // This flag holds the lamp state recorded when the page was left or locked. When it is
            // false, the lamp stays off and only the button is enabled.
            if (_fTurnOnLampWhenInitializationComplete)
            {
                bool fTurnOnLamp = true;

                // For a fresh page instance, the LightUpOnStart setting decides once. The value is
                // then reset to true, so later reopens follow the saved lamp state.
                if (_fNewPageInstance)
                {
                    fTurnOnLamp = _fLightUpOnStart;

                    // This is a one-time activity
                    _fLightUpOnStart = true;
                }

                if (fTurnOnLamp)
                {
                    HandlePowerButtonPress();
                }
                else
                {
                    EnablePowerButton(true);

                    // This must be the first time a particular page instance is navigated to
                    if (ApplicationBar == null)
                    {
                        ApplicationBar = _ledAppBar;
                    }
                }
            }
            else
            {
                EnablePowerButton(true);
            }

            // The spinner is always cleared once the camera is ready, even if the load timer
            // already showed it.
            ShowIndeterminateStatus(false);
        }

        void OnOpenForVideoOnlyAsyncCompleted(Windows.Foundation.IAsyncOperation<AudioVideoCaptureDevice> asyncInfo, Windows.Foundation.AsyncStatus asyncStatus)
        {
            // The completion callback may run off the UI thread. Only the device reference is
            // stored here, and all UI work is sent through the dispatcher.
            _cameraDevice = asyncInfo.GetResults();

            this.Dispatcher.BeginInvoke(() =>
            {
                // If this function was called after the page load completed, then invoke the worker function. Otherwise it is undefined at this point to invoke the
                // it because as of 7x27.7720, Page Loaded event is being called after OnOpenForVideoOnlyAsyncCompletedWorker.
                if (_fPageLoadCompleted)
                {
                    OnOpenForVideoOnlyAsyncCompletedWorker();
                }
                else
                {
                    // The worker is deferred to the Loaded handler, which checks this flag and
                    // runs it there.
                    _fCallOpenForVideoCompletedWorkerOnPageLoadCompleted = true;
                }
            });
        }

        private void InitializeVideoCamera()
        {
            // Await initialization only if there is no camera
            if (_cameraDevice == null)
            {
                //
                // Determine best/smallest resolution available to conserve memory
                //
                var availableResolutions = AudioVideoCaptureDevice.GetAvailableCaptureResolutions(CameraSensorLocation.Back);
                Windows.Foundation.Size sizeResolution = Windows.Foundation.Size.Empty;

                // With no capture resolutions, the camera is never opened and no progress timer is
                // started, so the power button stays disabled.
                if (availableResolutions.Count > 0)
                {
                    sizeResolution = availableResolutions[0];
                    double fArea = sizeResolution.Width * sizeResolution.Height;

                    foreach (Windows.Foundation.Size size in availableResolutions)
                    {
                        // This picks the resolution with the smallest pixel area. The torch does
                        // not need a large capture size.
                        if (size.Width * size.Height < fArea)
                        {
                            sizeResolution = size;
                            fArea = size.Width * size.Height;
                        }
                    }

                    //
                    // Asynchronously initialize a video capture device using Open static method
                    //
                    AudioVideoCaptureDevice.OpenForVideoOnlyAsync(CameraSensorLocation.Back, sizeResolution).Completed = OnOpenForVideoOnlyAsyncCompleted;

                    // The spinner is shown only if opening takes more than one second. See
                    // LoadProgressTimer_Tick.
                    _loadProgressTimer = new DispatcherTimer();
                    _loadProgressTimer.Tick += LoadProgressTimer_Tick;
                    _loadProgressTimer.Interval = TimeSpan.FromSeconds(1.0);
                    _loadProgressTimer.Start();
                }
            }
        }

        private void TerminateVideoCamera()
        {
            // Release video camera resources if any
            if (_cameraDevice != null)
            {
                // The torch is turned off explicitly before Dispose, so the LED does not stay lit
                // after the device is released.
                _cameraDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, VideoTorchMode.Off);
                _cameraDevice.Dispose();
                _cameraDevice = null;
            }
        }

        private void EnablePowerButton(bool fEnable)
        {
            PowerButton.IsEnabled = fEnable;
        }

        private bool IsPowerButtonEnabled()
        {
            return PowerButton.IsEnabled;
        }

        private void HandlePowerButtonPress()
        {
            EnablePowerButton(false);

            if (ToggleCameraLamp())
            {
                StartPowerButtonSpinPhase1Storyboard();
            }
        }

        private bool IsVideoTorchModeSupported(VideoTorchMode videoTorchMode)
        {
            var supportedTorchModes = AudioVideoCaptureDevice.GetSupportedPropertyValues(CameraSensorLocation.Back, KnownCameraAudioVideoProperties.VideoTorchMode);

            // The supported values come back as boxed uints, so the enum is cast to uint for
            // Contains to match.
            return (supportedTorchModes.Contains((uint)videoTorchMode));
        }

        private bool SetVideoTorchMode(AudioVideoCaptureDevice cameraDevice, VideoTorchMode videoTorchMode)
        {
            // This returns false, and never throws, when the device is null or SetProperty fails,
            // so callers can leave _fLampOn unchanged.
            bool fResult = false;

            try
            {
                if (cameraDevice != null)
                {
                    cameraDevice.SetProperty(KnownCameraAudioVideoProperties.VideoTorchMode, videoTorchMode);
                    fResult = true;
                }
            }
            catch
            {
                fResult = false;
            }

            return fResult;
        }

        // Initiate the toggling of the lamp on the back of the device
        private bool ToggleCameraLamp()
        {
            bool fResult = false;

            try
            {
                if (_cameraDevice != null)
                {
                    // The current mode is read from the device, not from _fLampOn, so the toggle
                    // follows the actual torch state.
                    if ((uint)_cameraDevice.GetProperty(KnownCameraAudioVideoProperties.VideoTorchMode) == (uint)VideoTorchMode.On)
                    {
                        fResult = SetVideoTorchMode(_cameraDevice, VideoTorchMode.Off);

                        // _fLampOn changes only when the device accepted the new mode.
                        if (fResult == true)
                        {
                            _fLampOn = false;
                        }
                    }
                    else
                    {
                        fResult = SetVideoTorchMode(_cameraDevice, VideoTorchMode.On);

                        if (fResult == true)
                        {
                            _fLampOn = true;
                        }
                    }
                }
            }
            catch
            {
                fResult = false;
            }

            return fResult;
        }
        #endregion

        #region Current Time display

        /// <summary>
        /// ThreadPoolTimer callbacks run on a worker thread, so the UI update is sent to the
        /// dispatcher.
        /// </summary>
        private void OnCurrentTimeIndicatorUpdateRequired(ThreadPoolTimer timer)
        {
            // Update the time indicator on the UI thread

            Dispatcher.BeginInvoke(UpdateCurrentTimeIndicator);
        }

        private void UpdateCurrentTimeIndicator()
        {
            // Update text
            CurrentTimeText.Text = System.DateTime.Now.ToShortTimeString();

            // Restart the task
            if (App.UserSettings.ShowInfoBarTime)
            {
                DateTime now = DateTime.Now;
                // Truncate the current time to its whole minute, then add one, to get the next
                // minute boundary. For example, at 10:41:23.4 this gives nextMinute = 10:42:00 and
                // timeToNextMinute = 36.6 s, so the clock text changes right when the minute turns.
                DateTime nextMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1);
                TimeSpan timeToNextMinute = nextMinute.Subtract(now);

                // This is a one-shot timer. Each firing calls back into this method, which re-arms
                // it for the next boundary. Keeping the reference lets
                // ShutDownDeviceInfoBarComponents and SyncShowCurrentTimeSetting cancel the
                // pending firing, and lets a call made while one is pending cancel it here, so
                // only one chain runs.
                if (_timeIndicatorUpdateTimer != null)
                {
                    _timeIndicatorUpdateTimer.Cancel();
                }
                _timeIndicatorUpdateTimer = ThreadPoolTimer.CreateTimer(OnCurrentTimeIndicatorUpdateRequired, timeToNextMinute);
            }
        }
        #endregion

        #region Remaining battery

        // On battery status change, re-arrange UI
        private void UpdateBatteryStatusIndicator()
        {
            int rem = _deviceBattery.RemainingChargePercent;
            String text = rem.ToString() + "%";

            //
            // Display charge percentage
            //
            BatteryRemainingGraph.Visibility = Visibility.Collapsed;
            CriticalBatteryRemainingGraph.Visibility = Visibility.Collapsed;
            BatteryChargingOverlay.Visibility = Visibility.Collapsed;

            // Always check for this first as charger may be plugged in with battery still low and in this instance we don't want to show critical battery
            if (DeviceStatus.PowerSource == PowerSource.External)
            {
                BatteryChargingOverlay.Visibility = System.Windows.Visibility.Visible;
            }
            else if (rem <= _kBatteryCriticalZone)
            {
                CriticalBatteryRemainingGraph.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                BatteryRemainingGraph.Visibility = System.Windows.Visibility.Visible;
            }

            // Change the width of the rectangle to graphically indicate battery remaining percent
            BatteryRemainingGraph.Width = rem * BatteryRemainingGraph.MaxWidth / 100.0;

            BatteryRemainingText.Text = text;
        }

        private void UpdatePowerNotificationRegistration(bool fRegisterForEvents)
        {
            if (fRegisterForEvents)
            {
                // Only register under these conditions
                if (!_fRegisteredForPowerNotifications)
                {
                    _deviceBattery.RemainingChargePercentChanged += OnRemainingBatteryChargeChanged;
                    DeviceStatus.PowerSourceChanged += OnPowerSourceChanged;
                    _fRegisteredForPowerNotifications = true;
                }
            }
            else
            {
                // Only unregister under these conditions
                if (_fRegisteredForPowerNotifications)
                {
                    _deviceBattery.RemainingChargePercentChanged -= OnRemainingBatteryChargeChanged;
                    DeviceStatus.PowerSourceChanged -= OnPowerSourceChanged;
                    _fRegisteredForPowerNotifications = false;
                }
            }
        }

        // On battery charge change, re-arrange UI asynchronously
        private void OnRemainingBatteryChargeChanged(object sender, object e)
        {
            // Battery and power source events arrive off the UI thread, so the indicator is
            // updated through the dispatcher.
            Dispatcher.BeginInvoke(UpdateBatteryStatusIndicator);
        }

        // On power source change, re-arrange UI asynchronously
        private void OnPowerSourceChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(UpdateBatteryStatusIndicator);
        }

        // To sync Battery setting from the settings store
        private void SyncShowBatteryStatusSetting()
        {
            if (App.UserSettings.ShowInfoBarBatteryStatus)
            {
                UpdateBatteryStatusIndicator();
                UpdatePowerNotificationRegistration(true);
                DeviceInfoBattery.Visibility = Visibility.Visible;
            }
            else
            {
                UpdatePowerNotificationRegistration(false);
                DeviceInfoBattery.Visibility = Visibility.Collapsed;
            }
        }

        // To sync Current time setting from the settings store
        private void SyncShowCurrentTimeSetting()
        {
            if (App.UserSettings.ShowInfoBarTime)
            {
                UpdateCurrentTimeIndicator();
                DeviceInfoTime.Visibility = Visibility.Visible;
            }
            else
            {
                if (_timeIndicatorUpdateTimer != null)
                {
                    _timeIndicatorUpdateTimer.Cancel();
                    _timeIndicatorUpdateTimer = null;
                }

                DeviceInfoTime.Visibility = Visibility.Collapsed;
            }
        }

        // Determine whether the phone is running the light theme
        private bool IsPhoneLightThemeEnabled()
        {
            Visibility lightThemeVisibility = (Visibility)(Application.Current.Resources["PhoneLightThemeVisibility"]);
            return lightThemeVisibility == Visibility.Visible;
        }

        #endregion

        #region Main Pivot functions

        // Handling the switching between LED and Screen light modes

        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            if (e.Item == LedPivotItem)
            {
                bool fTurnOnLamp = false;

                ScreenLightRectangle.Visibility = Visibility.Collapsed;
                DeviceInfoBarShowStoryboard.Begin();

                // _fTurnOnLampWhenLedPivotLoaded is set when leaving the screen pivot with the
                // screen light on. Returning to LED then lights the lamp, unless it is already on.
                if (_fTurnOnLampWhenLedPivotLoaded && !_fLampOn)
                {
                    fTurnOnLamp = true;
                }

                _fTurnOnLampWhenLedPivotLoaded = false;

                // ApplicationBar for LedPivotItem Page is assigned in the LoadOnComplete event handler
                if (fTurnOnLamp)
                {
                    // The press is queued on the dispatcher so it runs after the pivot has
                    // finished loading the item.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        HandlePowerButtonPress();
                    });
                }
            }
            else if (e.Item == ScreenLightPivotItem)
            {
                ScreenLightRectangle.Visibility = Visibility.Visible;
                DeviceInfoBarHideStoryboard.Begin();

                // A null bar means the camera is still initialising on a first visit. The LED bar
                // assignment there must not be pre-empted.
                if (ApplicationBar != null)
                {
                    ApplicationBar = _screenLightAppBar;
                    ApplicationBar.IsVisible = true;
                }

                // Entering the screen pivot with the lamp on turns the LED off, so only one light
                // source is active.
                if (_fLampOn)
                {
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        HandlePowerButtonPress();
                    });
                }
            }
        }

        private void Pivot_UnloadedPivotItem(object sender, PivotItemEventArgs e)
        {
            if (e.Item == LedPivotItem)
            {
                //
                // Make both toggles the same at this point to guarantee the right animations in the Led page and status on the Screen Light page
                //
                if (_fVideoTorchModeSupported)
                {
                    // The screen light state is made to match the lamp state when leaving LED. The
                    // screen pivot then opens lit if the lamp was on, and dark if it was off.
                    if (_fLampOn && !_fScreenLightOn)
                    {
                        ToggleScreenLight();
                    }
                    else if (!_fLampOn && _fScreenLightOn)
                    {
                        ToggleScreenLight();
                    }
                }
            }
            else if (e.Item == ScreenLightPivotItem)
            {
                ApplicationBar = _ledAppBar;
                ApplicationBar.IsVisible = true;

                if (_fVideoTorchModeSupported)
                {
                    // The lamp will follow the screen light's state when the LED pivot loads.
                    _fTurnOnLampWhenLedPivotLoaded = _fScreenLightOn;
                }

                ResetScreenLightRectangleLayout();
            }
        }

        #endregion

        #region UI

        private void SettingsPage_SetCheckBoxVisibility(Visibility visibility)
        {
            RunUnderLockedScreenCheckBox.Visibility = visibility;
            ShowInfoBarTimeCheckBox.Visibility = visibility;
            ShowInfoBarBatteryStatusCheckBox.Visibility = visibility;
            AllowScreenLightCheckBox.Visibility = visibility;
            MinimizeScreenLightAppBarCheckBox.Visibility = visibility;
            LightUpOnStartCheckBox.Visibility = visibility;
            UseCameraHWButtonCheckBox.Visibility = visibility;
            ConfirmExitCheckBox.Visibility = visibility;
        }

        private void RemoveScreenLightPivotItem()
        {
            // Both helpers check membership first, so they can be called on every navigation
            // without duplicating or failing.
            if (MainPivot.Items.Contains(ScreenLightPivotItem))
            {
                MainPivot.Items.Remove(ScreenLightPivotItem);
            }
        }

        private void InsertScreenLightPivotItem()
        {
            if (!MainPivot.Items.Contains(ScreenLightPivotItem))
            {
                MainPivot.Items.Add(ScreenLightPivotItem);
            }
        }

        // In Screenlight Mode, a non full-height rectangle will cause all kinds of gestures to break unless it is fully resized to fit
        private void ResetScreenLightRectangleLayout()
        {
            ScreenLightRectangle.VerticalAlignment = VerticalAlignment.Stretch;
            ScreenLightRectangle.Height = Application.Current.Host.Content.ActualHeight;
        }

        /*
         * Get the build version from the manifest
         */
        private string GetAppMajorMinorVersion()
        {
            // Locate manifest file and load it as an XML document.
            Uri manifestUri = new Uri("WMAppManifest.xml", UriKind.Relative);
            System.Windows.Resources.StreamResourceInfo streamInfo = Application.GetResourceStream(manifestUri);
            string appMajorMinorVersion = "";

            if (streamInfo != null)
            {
                using (StreamReader sr = new StreamReader(streamInfo.Stream))
                {
                    bool fIsPlatformVersionSeen = false;

                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();

                        // Process the app version
                        if (!fIsPlatformVersionSeen)
                        {
                            int pos1 = line.IndexOf("AppPlatformVersion=\"", StringComparison.InvariantCulture);

                            if (pos1 >= 0)
                            {
                                // Skip past the 20-character AppPlatformVersion=" attribute.
                                // Otherwise the Version=" search below would match inside
                                // AppPlatformVersion and return the platform version instead of
                                // the app's own.
                                line = line.Substring(pos1 + 20);
                                fIsPlatformVersionSeen = true;
                            }
                        }

                        int pos2 = line.IndexOf("Version=\"", StringComparison.InvariantCulture);

                        if (pos2 >= 0)
                        {
                            // 9 is the length of Version=", so the substring starts at the first
                            // character of the value.
                            line = line.Substring(pos2 + 9);

                            int pos3 = line.IndexOf("\"", StringComparison.InvariantCulture);

                            if (pos3 >= 0)
                            {
                                // Get the app version string and split it by '.' to get the required information
                                string appVersion = line.Substring(0, pos3);
                                string[] tokens = appVersion.Split(new char[] { '.' });

                                // We need the major and minor build version
                                appMajorMinorVersion = tokens[0] + "." + tokens[1];
                                break;
                            }
                        }
                    }
                }
            }

            // If the manifest cannot be opened, or no Version attribute is found, this returns an
            // empty string.
            return appMajorMinorVersion;
        }

        private void InitializeColorRect(Rectangle colorRect, Color color, uint index)
        {
            colorRect.Fill = new SolidColorBrush(color);
            // In the light theme, unselected swatches get a foreground outline. In the dark theme
            // they have none.
            colorRect.Stroke = _fPhoneLightThemeEnabled ? (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"] : null;
            _colorRects[index] = colorRect;
        }

        private Color GetColorRectColor(uint index)
        {
            return ((SolidColorBrush)((Rectangle)_colorRects[index]).Fill).Color;
        }

        #endregion

        private void ColorsPageShowStoryboard_Completed(object sender, EventArgs e)
        {
            // Forced with animation, so the picker moves from its centred starting state to the
            // selected swatch's colour.
            OnColorRectPressed(_selectedRect, true, true);
        }

        #region Reset Color Rects
        private void RevertToDefaultColors()
        {
            InitializeColorRect(ColorRect0, App.UserSettings.ColorRect0Default, 0);
            InitializeColorRect(ColorRect1, App.UserSettings.ColorRect1Default, 1);
            InitializeColorRect(ColorRect2, App.UserSettings.ColorRect2Default, 2);
            InitializeColorRect(ColorRect3, App.UserSettings.ColorRect3Default, 3);
            InitializeColorRect(ColorRect4, App.UserSettings.ColorRect4Default, 4);
            InitializeColorRect(ColorRect5, App.UserSettings.ColorRect5Default, 5);
            // The selected swatch is re-applied so the picker shows its reset default colour.
            OnColorRectPressed(_selectedRect, true, true);
        }

        private void RevertToDefaultColorsMenuItem_Click(object sender, EventArgs e)
        {
            RevertToDefaultColors();
        }
        #endregion

        #region Color Picker
        private void SelectRectangle(Rectangle rectangle)
        {
            // Unselect last rectangle
            if (_selectedRect != null)
                _selectedRect.Stroke = _fPhoneLightThemeEnabled ? (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"] : null;

            _selectedRect = rectangle;
            // The selected swatch's stroke uses the background brush, and BorderRect moves to the
            // same grid cell behind it as a highlight frame.
            _selectedRect.Stroke = (SolidColorBrush)Application.Current.Resources["PhoneBackgroundBrush"];
            Grid.SetColumn(BorderRect, Grid.GetColumn(_selectedRect));
            Grid.SetRow(BorderRect, Grid.GetRow(_selectedRect));
        }

        private void OnColorRectPressed(Rectangle rectangle, bool fForceUpdate = false, bool fAnimate = true)
        {
            if (!rectangle.Equals(_selectedRect) || fForceUpdate)
            {
                SelectRectangle(rectangle);
                // Capture the hue's position before the new colour's hue overwrites _selectedHue,
                // so the strip can be moved by the difference between the old and new positions.
                double fCurrentHuePos = (_selectedHue / 360d) * HueRect.ActualHeight;

                SolidColorBrush colorBrush = (SolidColorBrush)_selectedRect.Fill;
                RGB2HSV(colorBrush.Color, out _selectedHue, out _selectedSaturation, out _selectedBrightness);
                double pos = ((_selectedHue / 360d) * HueRect.ActualHeight);

                if (fAnimate)
                {
                    HueAnimation.From = HueRectTransform.Y;
                    // The strip moves opposite to the hue change. Moving the gradient up brings a
                    // larger hue under the fixed marker.
                    HueAnimation.To = HueRectTransform.Y - (pos - fCurrentHuePos);
                    SaturationBrightnessAnimationX.From = SaturationBrightnessIndicatorTransform.X;
                    SaturationBrightnessAnimationX.To = SaturationBrightnessRect.ActualWidth * _selectedSaturation;
                    SaturationBrightnessAnimationY.From = SaturationBrightnessIndicatorTransform.Y;
                    // Brightness 1 maps to the top edge (Y = 0) and brightness 0 maps to the
                    // bottom. This is the inverse of the mapping in
                    // OnSaturationBrightnessSelectionChanged.
                    SaturationBrightnessAnimationY.To = SaturationBrightnessRect.ActualHeight * (1.0 - _selectedBrightness);
                    // Touches on the picker are blocked until ColorRectChangedStoryboard
                    // completes. This stops a drag from fighting the running transform animations.
                    SelectorGrid.IsHitTestVisible = false;
                    ColorRectChangedStoryboard.Begin();
                }
                else
                {
                    HueRectTransform.Y = HueRectTransform.Y - (pos - fCurrentHuePos);
                    SaturationBrightnessIndicatorTransform.X = SaturationBrightnessRect.ActualWidth * _selectedSaturation;
                    SaturationBrightnessIndicatorTransform.Y = SaturationBrightnessRect.ActualHeight * (1.0 - _selectedBrightness);
                }

                UpdateSampleRect(_selectedHue);
            }
        }

        private void ColorRect_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            OnColorRectPressed((Rectangle)sender, false, true);
        }

        private void ColorRectChangedStoryboard_Completed(object sender, EventArgs e)
        {
            SelectorGrid.IsHitTestVisible = true;
        }

        private void UpdateSampleRect(double hue)
        {
            Color color = HSV2RGB(hue, 1.0, 1.0);
            SampleRect.Fill = new SolidColorBrush(color);
        }

        private void OnHueSelectionChanged(double Y, double maxY)
        {
            // A hue of exactly 360 from the wrap maps to 0, keeping HSV2RGB inside sectors 0..5.
            _selectedHue = VerifyH((Y / maxY) * 360);
            UpdateSampleRect(_selectedHue);
            Color color = HSV2RGB(_selectedHue, _selectedSaturation, _selectedBrightness);
            // Editing changes the selected swatch's fill directly. It is saved to settings only
            // when the colours page is closed with Back.
            _selectedRect.Fill = new SolidColorBrush(color);
        }

        private void HueRect_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            HueRectTransform.Y += e.DeltaManipulation.Translation.Y;
            double maxY = ((Rectangle)sender).ActualHeight;
            // Map the strip's translation back to a position inside one strip height, so dragging
            // past either end wraps around. With maxY = 400: Y = 0 gives (400 - 0 - 200) % 400 =
            // 200, which is hue 180. That is the hue SetupColorPickerPage uses with Y = 0. Y = 250
            // gives -50, which becomes 350 after the wrap, or hue 315.
            double y = (maxY - HueRectTransform.Y - maxY / 2) % maxY;
            // The C# % operator keeps the sign of the dividend, so a negative remainder has to be
            // shifted into 0..maxY.
            if (y < 0)
                y += maxY;
            OnHueSelectionChanged(y, maxY);
        }
        private void UpdateSaturationBrightnessIndicatorPosition(double X, double Y)
        {
            // The indicator position is clamped to the area's bounds, while the raw point is
            // passed separately to the value calculation.
            if (X < 0)
                SaturationBrightnessIndicatorTransform.X = 0;
            else if (X >= SaturationBrightnessRect.ActualWidth)
                SaturationBrightnessIndicatorTransform.X = SaturationBrightnessRect.ActualWidth;
            else
                SaturationBrightnessIndicatorTransform.X = X;

            if (Y < 0)
                SaturationBrightnessIndicatorTransform.Y = 0;
            else if (Y >= SaturationBrightnessRect.ActualHeight)
                SaturationBrightnessIndicatorTransform.Y = SaturationBrightnessRect.ActualHeight;
            else
                SaturationBrightnessIndicatorTransform.Y = Y;
        }

        private void OnSaturationBrightnessSelectionChanged(double X, double Y, double maxX, double maxY)
        {
            _selectedSaturation = VerifySV(X / maxX);
            // Y is inverted so the top of the area is full brightness. VerifySV clamps both
            // results to 0..1.
            _selectedBrightness = VerifySV((maxY - Y) / maxY);
            Color color = HSV2RGB(_selectedHue, _selectedSaturation, _selectedBrightness);
            _selectedRect.Fill = new SolidColorBrush(color);
        }

        private void SaturationBrightnessRect_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            Point point = e.ManipulationOrigin;
            FrameworkElement element = (FrameworkElement)sender;
            OnSaturationBrightnessSelectionChanged(point.X, point.Y, element.ActualWidth, element.ActualHeight);
            UpdateSaturationBrightnessIndicatorPosition(point.X, point.Y);
        }

        private void SaturationBrightnessRect_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            Point point = e.ManipulationOrigin;
            FrameworkElement element = (FrameworkElement)sender;
            OnSaturationBrightnessSelectionChanged(point.X, point.Y, element.ActualWidth, element.ActualHeight);
            UpdateSaturationBrightnessIndicatorPosition(point.X, point.Y);
        }

        private void SaturationBrightnessRect_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Point point = e.ManipulationOrigin;
            FrameworkElement element = (FrameworkElement)sender;
            OnSaturationBrightnessSelectionChanged(point.X, point.Y, element.ActualWidth, element.ActualHeight);
            UpdateSaturationBrightnessIndicatorPosition(point.X, point.Y);
            SaturationBrightnessIndicator.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Out-of-range input is clamped to the nearest bound, 0 or 1.
        /// </summary>
        private double VerifySV(double sv)
        {
            if (sv < 0)
                return 0;
            if (sv > 1)
                return 1;
            return sv;
        }

        /// <summary>
        /// Negative hues and hues of 360 or more both become 0 rather than wrapping.
        /// </summary>
        private double VerifyH(double h)
        {
            if (h < 0)
                return 0;
            if (h >= 360)
                return 0;
            return h;
        }

        private static Color HSV2RGB(double h, double s, double v)
        {
            // With zero saturation the colour is a grey whose three channels all equal v scaled to
            // 0..255. For example, v = 0.5 gives (127, 127, 127).
            if (s == 0)
                return Color.FromArgb(255, (byte)(kMax * v), (byte)(kMax * v), (byte)(kMax * v));

            // Split the hue circle into six 60-degree sectors. i is the sector, and h - i is the
            // fraction through it. For example, hue 90 gives h = 1.5, i = 1, fraction 0.5.
            h /= 60; // sector 0 to 5
            int i = (int)Math.Floor(h);

            byte lowest = (byte)(kMax * v * (1.0 - s));
            // For hue 90, s = 1, v = 1: lowest = 0, middle1 = 255 * (1 - 0.5) = 127, highest =
            // 255. Sector 1 then yields (127, 255, 0).
            byte middle1 = (byte)(kMax * v * (1.0 - s * (h - i)));
            byte middle2 = (byte)(kMax * v * (1.0 - s * (1.0 - (h - i))));
            byte highest = (byte)(kMax * v);

            switch (i)
            {
                case 0: return Color.FromArgb(255, highest, middle2, lowest);
                case 1: return Color.FromArgb(255, middle1, highest, lowest);
                case 2: return Color.FromArgb(255, lowest, highest, middle2);
                case 3: return Color.FromArgb(255, lowest, middle1, highest);
                case 4: return Color.FromArgb(255, middle2, lowest, highest);
                case 5: return Color.FromArgb(255, highest, lowest, middle1);
            }

            // A hue of 360 or more gives i = 6 and falls through to black. VerifyH maps 360 to 0
            // so slider input never reaches this.
            return Colors.Black;
        }

        private static Color H2RGB(double h)
        {
            h /= 60; // sector 0 to 5
            int i = (int)Math.Floor(h);
            double distance = kMax * (1.0 - (h - i));

            byte higher = (byte)distance;
            byte lower = (byte)(kMax - distance);

            switch (i)
            {
                case 0: return Color.FromArgb(255, kMax, lower, 0); // es rood
                case 1: return Color.FromArgb(255, higher, kMax, 0); // es groen
                case 2: return Color.FromArgb(255, 0, kMax, lower); // es cyaan
                case 3: return Color.FromArgb(255, 0, higher, kMax); // es blauw
                case 4: return Color.FromArgb(255, lower, 0, kMax); // es magenta
                case 5: return Color.FromArgb(255, kMax, 0, higher); // es rood
            }

            return Colors.Black;
        }

        // Màx : R = [0..1], G = [0..1], B = [0..1]
        // Output : H = [0..360], S= [0..1], V = [0..1]
        private static void RGB2HSV(Color c, out double h, out double s, out double v)
        {
            double min, max, delta;
            // Normalise channels to 0..1. Example: (255, 128, 0) gives r = 1, g = 0.502, b = 0, so
            // max = 1, min = 0, delta = 1, v = 1, s = 1.
            double r = c.R / 255.0;
            double g = c.G / 255.0;
            double b = c.B / 255.0;
            min = Math.Min(r, Math.Min(g, b));
            max = Math.Max(r, Math.Max(g, b));
            v = max;
            delta = max - min;
            // Pure black has no defined hue or saturation, so all three outputs are zeroed and the
            // method returns before dividing by max.
            if (max != 0)
                s = delta / max;
            else
            {
                h = 0;
                s = 0;
                v = 0;
                return;
            }
            if (delta != 0)
            {
                // The hue formula depends on which channel is largest. For (255, 128, 0) red is
                // max, so h = (0.502 - 0) / 1 = 0.502, which times 60 is about 30 degrees.
                if (r == max) h = (g - b) / delta;
                else if (g == max) h = 2 + (b - r) / delta;
                else h = 4 + (r - g) / delta;
                h *= 60;
                // Red-dominant colours with more blue than green come out negative. For example,
                // (255, 0, 128) gives about -30, which is wrapped to about 330.
                if (h < 0) h += 360;
            }
            else
            {
                // Greys (delta 0) have no hue. 0 is used so the output always stays in 0..360.
                h = 0;
            }

        }
        #endregion
    }
}
