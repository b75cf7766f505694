using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using PhoneStandIn;
using Xunit;

// The phone stand-in's state is static: one app runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlashlightXT.Tests
{
    /// <summary>
    /// Launches FlashlightXT on the phone stand-in, as the host does, with storage of its own.
    /// </summary>
    public abstract class PhoneTest
    {
        protected readonly string Storage = Path.Combine(Path.GetTempPath(), "flashlightxt-" + Guid.NewGuid().ToString("N"));
        protected Phone Phone;

        protected Phone Launch(bool hasFlash = true, double cameraOpenSeconds = 0)
        {
            return Phone = Phone.Launch(typeof(App).Assembly, Storage, hasFlash, cameraOpenSeconds);
        }

        protected T Get<T>(string name) where T : class
        {
            return Phone.Find<T>(name);
        }

        protected Color ColorOf(object brush)
        {
            return ((SolidColorBrush)brush).Color;
        }

        protected bool IsVisible(string name)
        {
            return Get<UIElement>(name).Visibility == Visibility.Visible;
        }

        protected string PivotItem
        {
            get { return (string)((Microsoft.Phone.Controls.PivotItem)Phone.Pivot.SelectedItem).Header; }
        }

        // Ticks or unticks settings check boxes on the settings page and goes back.
        protected void ChangeSettings(params string[] checkBoxes)
        {
            Assert.True(Phone.ChooseMenuItem("settings"));
            foreach (string box in checkBoxes)
            {
                Phone.Tap(box);
            }
            Phone.Back();
        }

        protected void EnableScreenLightAndSwipe()
        {
            ChangeSettings("AllowScreenLightCheckBox");
            Phone.Swipe();
        }
    }
}
