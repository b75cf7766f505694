using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Shell;
using Xunit;

namespace FlashlightXT.Tests
{
    /// <summary>
    /// The rules and branches the jobs rest on.
    /// </summary>
    public class RuleTests : PhoneTest
    {
        [Fact]
        public void StartUpWithLightUpOffOrASlowCamera()
        {
            Launch();
            // The second Launch reuses the storage, so this ticked box is still changed there, and
            // the torch must stay unlit with the power button and application bar ready.
            ChangeSettings("LightUpOnStartCheckBox");
            Phone.Back();

            Launch();
            Assert.False(Phone.IsTorchLit);
            Assert.True(Get<Button>("PowerButton").IsEnabled);
            Assert.NotNull(Phone.Page.ApplicationBar);

            // With a two-second camera open, the warming-up indicator stays hidden at first, shows
            // by 1.3 s with the WarmingUpFlash text, and is gone by 2.3 s.
            Launch(cameraOpenSeconds: 2);
            ProgressIndicator progress = Get<ProgressIndicator>("StatusIndicator");
            Assert.False(progress.IsVisible);
            Phone.Wait(1.3);
            Assert.True(progress.IsVisible);
            Assert.Equal(Application.Current.Resources["WarmingUpFlash"], progress.Text);
            Phone.Wait(1);
            Assert.False(progress.IsVisible);
            Assert.False(Phone.IsTorchLit);
        }

        [Fact]
        public void DoubleTapNeedsTwoQuickCloseTapsWithoutDrag()
        {
            Launch();
            EnableScreenLightAndSwipe();
            Rectangle screenLight = Get<Rectangle>("ScreenLightRectangle");

            // Taps 0.6 s apart, taps 50 px apart vertically, and two drags each leave the screen
            // light fully opaque.
            Phone.Touch("ScreenLightRectangle", 200, 300);
            Phone.Wait(0.6);
            Phone.Touch("ScreenLightRectangle", 200, 300);
            Assert.Equal(1, screenLight.Opacity);

            Phone.Wait(0.6);
            Phone.Touch("ScreenLightRectangle", 200, 300);
            Phone.Touch("ScreenLightRectangle", 200, 350);
            Assert.Equal(1, screenLight.Opacity);

            Phone.Drag("ScreenLightRectangle", 200, 300, 0, 10);
            Phone.Drag("ScreenLightRectangle", 200, 300, 0, 10);
            Assert.Equal(1, screenLight.Opacity);

            // Two taps 49 px apart on each axis, with no wait, count as a double tap and blank the
            // rectangle.
            Phone.Touch("ScreenLightRectangle", 200, 300);
            Phone.Touch("ScreenLightRectangle", 249, 251);
            Assert.Equal(0, screenLight.Opacity);
        }

        [Fact]
        public void ColourPickerHueWrapsAndGreysAndBlackComeFromTheArea()
        {
            Launch();
            EnableScreenLightAndSwipe();
            Phone.ChooseMenuItem("colors");
            Phone.Tap("ColorRect1");
            Rectangle swatch = Get<Rectangle>("ColorRect1");

            // Dragging the strip down a quarter from red's place wraps round to hue 270.
            Phone.Drag("HueRect", 30, 300, 0, Get<Rectangle>("HueRect").ActualHeight / 4);
            // The picked colour reaches both the selected swatch and the sample rectangle.
            Assert.Equal(Color.FromArgb(255, 127, 0, 255), ColorOf(swatch.Fill));
            Assert.Equal(Color.FromArgb(255, 127, 0, 255), ColorOf(Get<Rectangle>("SampleRect").Fill));

            Rectangle area = Get<Rectangle>("SaturationBrightnessRect");
            // The bottom-left corner of the area gives black.
            Phone.Touch("SaturationBrightnessRect", 0, area.ActualHeight);
            Assert.Equal(Colors.Black, ColorOf(swatch.Fill));

            // Selecting the black swatch again puts the indicator at zero saturation and brightness.
            Phone.Tap("ColorRect2");
            Phone.Tap("ColorRect1");
            TranslateTransform indicator = Get<TranslateTransform>("SaturationBrightnessIndicatorTransform");
            Assert.Equal(0, indicator.X);
            Assert.Equal(area.ActualHeight, indicator.Y);

            // Reopening the picker puts the indicator back at the touched height.
            Phone.Touch("SaturationBrightnessRect", 0, area.ActualHeight / 2);
            // Halfway up on the left edge gives the mid grey 127, 127, 127.
            Assert.Equal(Color.FromArgb(255, 127, 127, 127), ColorOf(swatch.Fill));
            Phone.Back();
            Phone.ChooseMenuItem("colors");
            Assert.InRange(indicator.Y, area.ActualHeight / 2 - 2, area.ActualHeight / 2 + 2);
        }

        [Fact]
        public void BatteryIsCriticalAtTenPercentAndTheGraphFollowsTheCharge()
        {
            Launch();
            // At 10 percent the critical graph shows. At 50 percent the normal graph shows
            // instead, with a width of 12.
            Phone.SetBattery(10);
            Assert.True(IsVisible("CriticalBatteryRemainingGraph"));

            Phone.SetBattery(50);
            Assert.False(IsVisible("CriticalBatteryRemainingGraph"));
            Assert.True(IsVisible("BatteryRemainingGraph"));
            Assert.Equal(12, Get<Rectangle>("BatteryRemainingGraph").Width);
        }

        [Fact]
        public void ExitPanelSwallowsBackWhileSlidingAndBackClosesWhenNotConfirmed()
        {
            Launch();
            ChangeSettings("ConfirmExitCheckBox");
            // Both Back presses go in before Run, so the second one lands while the exit panel is
            // still coming up. The panel must be showing afterwards, and the app must still be
            // running.
            Phone.Back(false);
            Phone.Back(false);
            Phone.Run();
            Assert.True(IsVisible("ExitQueryPanel"));
            Assert.False(Phone.Ended);

            // After No is tapped and confirmation is switched back, a single Back ends the app.
            Phone.Tap("ExitQueryPanelNoButton");
            ChangeSettings("ConfirmExitCheckBox");
            Phone.Back();
            Assert.True(Phone.Ended);
        }

        [Fact]
        public void LockWithTheLampOffKeepsItOffOnUnlock()
        {
            Launch();
            ChangeSettings("RunUnderLockedScreenCheckBox");
            // The power button is tapped before locking. Locking releases the camera, and
            // unlocking gets it back without lighting the torch.
            Phone.Tap("PowerButton");
            Phone.Lock();
            Assert.Null(Phone.Camera);
            Phone.Unlock();
            Assert.NotNull(Phone.Camera);
            Assert.False(Phone.IsTorchLit);
            Assert.True(Get<Button>("PowerButton").IsEnabled);
        }

        [Fact]
        public void TurningScreenLightOffOnTheScreenItemReturnsToTheLamp()
        {
            Launch();
            EnableScreenLightAndSwipe();
            // Unticking the screen light while on its pivot item leaves only the "led" item, with
            // the torch lit.
            ChangeSettings("AllowScreenLightCheckBox");

            Assert.Equal("led", PivotItem);
            Assert.Single(Phone.Pivot.Items);
            Assert.True(Phone.IsTorchLit);
        }
    }
}
