using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using FlashlightXT.Resources;
using Microsoft.Phone.Shell;
using Xunit;

namespace FlashlightXT.Tests
{
    /// <summary>
    /// One test for each job of the app, driven as a user would on the phone stand-in.
    /// </summary>
    public class JobTests : PhoneTest
    {
        [Fact]
        public void StartUpOpensTheSmallestCameraResolutionAndLightsTheTorch()
        {
            Launch();

            // Start-up lands on the lamp's pivot item, not the screen light's.
            Assert.Equal("led", PivotItem);
            Assert.Equal(320, Phone.Camera.CaptureResolution.Width);
            // Lit means the camera is still open and its torch-mode property holds On.
            Assert.True(Phone.IsTorchLit);
            Button power = Get<Button>("PowerButton");
            // Assert.Same checks for the theme's brush instance itself, not an equal colour.
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], power.BorderBrush);
            Assert.True(power.IsEnabled);
            Assert.Equal(new[] { "settings", "about" }, Phone.Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text));
        }

        [Fact]
        public void PowerButtonTogglesTheTorchAndItsBorder()
        {
            Launch();
            Button power = Get<Button>("PowerButton");

            Phone.Tap("PowerButton");
            Assert.False(Phone.IsTorchLit);
            // Off is shown by swapping the border to the app's OffBlackBrush resource, and back to
            // the accent brush when on; the button stays usable throughout.
            Assert.Same(Application.Current.Resources["OffBlackBrush"], power.BorderBrush);
            Assert.True(power.IsEnabled);

            Phone.Tap("PowerButton");
            Assert.True(Phone.IsTorchLit);
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], power.BorderBrush);
        }

        [Fact]
        public void ShutterKeyTogglesTheLampThenTheScreenLightUnlessTurnedOff()
        {
            Launch();
            // With the lamp on, the first shutter press turns it off and the second turns it back
            // on.
            Phone.PressShutter();
            Assert.False(Phone.IsTorchLit);
            Phone.PressShutter();
            Assert.True(Phone.IsTorchLit);

            EnableScreenLightAndSwipe();
            Rectangle screenLight = Get<Rectangle>("ScreenLightRectangle");
            // On the screen item the shutter key acts on the screen light, taking it from full
            // opacity to 0.
            Phone.PressShutter();
            Assert.Equal(0, screenLight.Opacity);

            // Once the hardware-button setting is toggled, the shutter press does nothing, so the
            // light stays at 0 instead of toggling back to 1.
            ChangeSettings("UseCameraHWButtonCheckBox");
            Phone.PressShutter();
            Assert.Equal(0, screenLight.Opacity);
        }

        [Fact]
        public void ScreenLightTurnsTheLampOffAndTogglesByButtonAndDoubleTap()
        {
            Launch();
            // Allowing the screen light adds its pivot item; minimizing makes the app bar start in
            // Minimized mode there.
            ChangeSettings("AllowScreenLightCheckBox", "MinimizeScreenLightAppBarCheckBox");
            Phone.Swipe();

            Rectangle screenLight = Get<Rectangle>("ScreenLightRectangle");
            Assert.Equal("screen", PivotItem);
            // Moving to the screen item turns the lamp off and shows a full white rectangle.
            Assert.False(Phone.IsTorchLit);
            Assert.True(IsVisible("ScreenLightRectangle"));
            Assert.Equal(Colors.White, ColorOf(screenLight.Fill));
            Assert.Equal(1, screenLight.Opacity);
            Assert.Equal(ApplicationBarMode.Minimized, Phone.Page.ApplicationBar.Mode);

            Assert.True(Phone.PressAppBarButton("turn off"));
            // Turning off only drops the rectangle's opacity to 0 and shows the hint texts,
            // including the double-tap hint.
            Assert.Equal(0, screenLight.Opacity);
            Assert.True(IsVisible("ScreenLightHintTextContainer"));
            Assert.True(IsVisible("ScreenLightDoubleTapHint"));

            // Two touches 10 pixels apart act as a double tap, bringing opacity back to 1 and
            // hiding the hint.
            Phone.Touch("ScreenLightRectangle", 200, 300);
            Phone.Touch("ScreenLightRectangle", 210, 310);
            Assert.Equal(1, screenLight.Opacity);
            Assert.False(IsVisible("ScreenLightHintTextContainer"));
            // The app bar button's label follows the state: after "turn off" is pressed, a "turn
            // on" button is there to press.
            Assert.True(Phone.PressAppBarButton("turn off"));
            Assert.True(Phone.PressAppBarButton("turn on"));

            // Swiping back to the lamp item lights the torch again.
            Phone.Swipe();
            Assert.Equal("led", PivotItem);
            Assert.True(Phone.IsTorchLit);
        }

        [Fact]
        public void ColourPickerRecoloursTheSelectedSwatchAndBackSavesIt()
        {
            Launch();
            EnableScreenLightAndSwipe();
            Assert.True(Phone.ChooseMenuItem("colors"));
            Assert.True(IsVisible("ColorsPage"));

            Phone.Tap("ColorRect1");
            // Tapping swatch 1 moves the selection border to grid column 1.
            Assert.Equal(1, Grid.GetColumn(Get<Rectangle>("BorderRect")));
            double hueHeight = Get<Rectangle>("HueRect").ActualHeight;
            // The drag starts at y 300 and moves up a quarter of the hue bar's height.
            Phone.Drag("HueRect", 30, 300, 0, -hueHeight / 4);
            Rectangle area = Get<Rectangle>("SaturationBrightnessRect");
            Phone.Touch("SaturationBrightnessRect", area.ActualWidth / 2, area.ActualHeight / 2);
            // In HSV this colour is hue 90 with saturation and value one half. The max of 127 is
            // about half of 255 and the min of 63 is half the max; hue = 60 × (2 + (63 − 95) / 64)
            // = 90, a quarter of the circle. That matches the quarter-height drag and the touch at
            // the area's centre.
            Color picked = Color.FromArgb(255, 95, 127, 63);
            Assert.Equal(picked, ColorOf(Get<Rectangle>("ColorRect1").Fill));

            Phone.Back();
            // Going back stores swatch 1 as the selected colour and applies it to the screen
            // light.
            Assert.Equal(1u, App.UserSettings.SelectedColorIndex);
            Assert.Equal(picked, ColorOf(Get<Rectangle>("ScreenLightRectangle").Fill));

            // Leaving and launching again shows that both the swatch colour and the selection were
            // saved.
            Phone.Back();
            Launch();
            Assert.Equal(picked, App.UserSettings.ColorRect1);
            Assert.Equal(picked, ColorOf(Get<Rectangle>("ScreenLightRectangle").Fill));

            Phone.Swipe();
            Phone.ChooseMenuItem("colors");
            Assert.True(Phone.ChooseMenuItem("reset colors"));
            // The defaults are white, red, green, blue, yellow and cyan, with green written as
            // 0,255,0.
            Assert.Equal(new[] { Colors.White, Colors.Red, Color.FromArgb(255, 0, 255, 0), Colors.Blue, Colors.Yellow, Colors.Cyan },
                Enumerable.Range(0, 6).Select(i => ColorOf(Get<Rectangle>("ColorRect" + i).Fill)));
            Phone.Back();
            // Index 1 stays selected after the reset, so the screen light becomes red, swatch 1's
            // default.
            Assert.Equal(Colors.Red, ColorOf(Get<Rectangle>("ScreenLightRectangle").Fill));
        }

        [Fact]
        public void SettingsShowTheSavedValuesApplyOnBackAndLastToTheNextLaunch()
        {
            Launch();
            Assert.True(Phone.ChooseMenuItem("settings"));
            string[] boxes = { "LightUpOnStartCheckBox", "UseCameraHWButtonCheckBox", "ConfirmExitCheckBox", "RunUnderLockedScreenCheckBox", "ShowInfoBarTimeCheckBox", "ShowInfoBarBatteryStatusCheckBox", "AllowScreenLightCheckBox", "MinimizeScreenLightAppBarCheckBox" };
            // The defaults, in the order of boxes: only confirm-exit, screen light and minimized
            // app bar are off.
            Assert.Equal(new bool?[] { true, true, false, true, true, true, false, false }, boxes.Select(b => Get<CheckBox>(b).IsChecked));
            Phone.Back();

            // Toggling these three flips positions 4, 5 and 6 of the list: time and battery go
            // from true to false, and screen light from false to true.
            ChangeSettings("ShowInfoBarTimeCheckBox", "ShowInfoBarBatteryStatusCheckBox", "AllowScreenLightCheckBox");
            // The screen light setting adds a second pivot item, and with the time and battery
            // both off the info bar is hidden.
            Assert.Equal(2, Phone.Pivot.Items.Count);
            Assert.False(IsVisible("DeviceInfoBar"));
            Assert.False(IsVisible("SettingsPage"));

            // With confirm-exit still off, Back on the main page ends the app at once.
            Phone.Back();
            Assert.True(Phone.Ended);
            Launch();
            Assert.Equal(new bool?[] { true, true, false, true, false, false, true, false }, boxes.Select(b => Get<CheckBox>(b).IsChecked));
            Assert.Equal(2, Phone.Pivot.Items.Count);
        }

        [Fact]
        public void AboutShowsTheManifestVersionAndOpensTheStoreAndFeedbackTasks()
        {
            Launch();
            Assert.True(Phone.ChooseMenuItem("about"));

            string version = (string)XDocument.Load(typeof(App).Assembly.Location.Replace("FlashlightXT.dll", "WMAppManifest.xml")).Descendants("App").Single().Attribute("Version");
            string majorMinor = string.Join(".", version.Split('.').Take(2));
            Assert.Equal("FLASHLIGHTXT", Get<TextBlock>("AboutAppNameBlock").Text);
            Assert.Equal("version " + majorMinor, Get<TextBlock>("AppNameAndVersionTextBlock").Text);

            Phone.Tap("rate and review");
            Assert.Equal("review in the store", PhoneStandIn.Phone.ShownTask);
            Phone.Tap("provide feedback");
            Assert.Equal("e-mail to developer@app-feedback.example, subject: FlashlightXT " + majorMinor + " feedback (StandIn StandInPhone)", PhoneStandIn.Phone.ShownTask);
        }

        [Fact]
        public void InfoBarShowsTheTimeAndFollowsBatteryAndCharger()
        {
            DateTime before = DateTime.Now;
            Launch();
            // Either reading of the clock is accepted, in case the minute changes during the
            // launch.
            Assert.Contains(Get<TextBlock>("CurrentTimeText").Text, new[] { before.ToShortTimeString(), DateTime.Now.ToShortTimeString() });
            Assert.Equal("80%", Get<TextBlock>("BatteryRemainingText").Text);

            Phone.SetBattery(5);
            Assert.Equal("5%", Get<TextBlock>("BatteryRemainingText").Text);
            // At 5 percent the critical graph replaces the normal one.
            Assert.True(IsVisible("CriticalBatteryRemainingGraph"));
            Assert.False(IsVisible("BatteryRemainingGraph"));

            Phone.SetCharger(true);
            Assert.True(IsVisible("BatteryChargingOverlay"));
            // Plugging in the charger shows the charging overlay and hides the critical graph.
            Assert.False(IsVisible("CriticalBatteryRemainingGraph"));
        }

        [Fact]
        public void ExitConfirmationSlidesInAndYesCommitsAndEnds()
        {
            Launch();
            ChangeSettings("ConfirmExitCheckBox");

            Phone.Back();
            // With confirmation on, Back shows the question, hides the app bar and locks the
            // pivot. A second Back dismisses the question instead of exiting.
            Assert.True(IsVisible("ExitQueryPanel"));
            Assert.False(Phone.Page.ApplicationBar.IsVisible);
            Assert.True(Phone.Pivot.IsLocked);
            Phone.Back();
            Assert.False(IsVisible("ExitQueryPanel"));
            Assert.True(Phone.Page.ApplicationBar.IsVisible);

            Phone.Back();
            Phone.Tap("ExitQueryPanelNoButton");
            Assert.False(IsVisible("ExitQueryPanel"));

            Phone.Back();
            // Only Yes ends the app, and the camera is released with it.
            Phone.Tap("ExitQueryPanelYesButton");
            Assert.True(Phone.Ended);
            Assert.Null(Phone.Camera);
            Launch();
            // The relaunch proves the setting was saved on that exit.
            Assert.True(App.UserSettings.ConfirmExit);
        }

        [Fact]
        public void LockScreenReleasesTheCameraUnlessAllowedAndStopsTheInfoBar()
        {
            Launch();
            Phone.Lock();
            // Running under the lock screen is on by default, so locking keeps the torch lit.
            Assert.True(Phone.IsTorchLit);
            Phone.Unlock();

            ChangeSettings("RunUnderLockedScreenCheckBox");
            Phone.Lock();
            // With that setting toggled off, locking closes the camera.
            Assert.False(Phone.IsTorchLit);
            Assert.Null(Phone.Camera);
            Phone.SetBattery(30);
            // The info bar stops updating while locked: it keeps 80 percent until unlock, then
            // shows 30.
            Assert.Equal("80%", Get<TextBlock>("BatteryRemainingText").Text);

            Phone.Unlock();
            Assert.True(Phone.IsTorchLit);
            Assert.Equal("30%", Get<TextBlock>("BatteryRemainingText").Text);
        }

        [Fact]
        public void LeavingReleasesTheCameraAndCommitsAndReturningRestoresTheLamp()
        {
            Launch();
            ChangeSettings("ConfirmExitCheckBox");

            Phone.Leave();
            // Leaving the app releases the camera, and the info bar stops until Return, when it
            // catches up from 80 to 40.
            Assert.Null(Phone.Camera);
            Phone.SetBattery(40);
            Assert.Equal("80%", Get<TextBlock>("BatteryRemainingText").Text);

            Phone.Return();
            Assert.True(Phone.IsTorchLit);
            Assert.Equal("40%", Get<TextBlock>("BatteryRemainingText").Text);

            Launch();
            // The setting changed before leaving is saved by the leave itself.
            Assert.True(App.UserSettings.ConfirmExit);
        }

        [Fact]
        public void DeviceWithoutFlashForcesSettingsAndRestartsOnTheScreenItem()
        {
            Launch(hasFlash: false);
            Assert.True(IsVisible("NoFlashPanel"));
            Assert.False(IsVisible("PowerButtonCanvas"));
            Assert.True(Phone.ChooseMenuItem("settings"));
            // Without a flash, running under the lock screen and lighting up on start are forced
            // off, and the screen light is forced on.
            Assert.Equal(new bool?[] { false, true, false }, new[] { "RunUnderLockedScreenCheckBox", "AllowScreenLightCheckBox", "LightUpOnStartCheckBox" }.Select(b => Get<CheckBox>(b).IsChecked));
            Phone.Tap("AllowScreenLightCheckBox");
            // Tapping the forced box leaves it checked.
            Assert.True(Get<CheckBox>("AllowScreenLightCheckBox").IsChecked);
            Phone.Back();

            Phone.Swipe();
            Assert.True(Phone.PressAppBarButton("turn off"));
            Phone.Back();

            Launch(hasFlash: false);
            // Without a flash, a new launch starts on the screen item, whose app bar has a "turn
            // off" button.
            Assert.Equal("screen", PivotItem);
            Assert.True(Phone.PressAppBarButton("turn off"));
        }

        [Fact]
        public void AppResourcesReturnTheStringsOfTheResx()
        {
            // No launch is needed here, since AppResources is read directly.
            Assert.Equal("LeftToRight", AppResources.ResourceFlowDirection);
            Assert.Equal("en-US", AppResources.ResourceLanguage);
            Assert.Equal("FLASHLIGHTXT", AppResources.ApplicationTitle);
            Assert.Equal("turn off", AppResources.AppBarButtonText);
            Assert.Equal("settings", AppResources.AppBarMenuItemText);
        }
    }
}
