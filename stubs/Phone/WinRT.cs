// Stand-in for the Windows Phone Runtime parts that FlashlightXT uses (Windows.Foundation, the
// camera, the battery, thread pool timers): not the real platform (see README.md). The camera and
// battery are no device: PhoneStandIn.Phone sets what they report.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
    }
}

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation { Back, Front }

    public enum VideoTorchMode { Off, Auto, On }

    public static class KnownCameraAudioVideoProperties
    {
        public static Guid VideoTorchMode { get; } = new Guid("2e5b0a7c-4f1d-4c07-9a1e-6f3c2d8b5a10");
    }

    public sealed class AudioVideoCaptureDevice : IDisposable
    {
        // What the phone's camera offers; set by PhoneStandIn.Phone at launch.
        internal static bool HasFlash = true;
        internal static TimeSpan OpenDelay = TimeSpan.Zero;
        internal static AudioVideoCaptureDevice LastOpened;

        readonly Dictionary<Guid, uint> _properties = new Dictionary<Guid, uint>();

        AudioVideoCaptureDevice(Size resolution) { CaptureResolution = resolution; }

        public Size CaptureResolution { get; }
        internal bool IsOpen { get; private set; } = true;
        internal bool IsTorchLit { get { return IsOpen && (uint)GetProperty(KnownCameraAudioVideoProperties.VideoTorchMode) == (uint)Capture.VideoTorchMode.On; } }

        public static IReadOnlyList<object> GetSupportedPropertyValues(CameraSensorLocation sensor, Guid propertyId)
        {
            // Both arguments are ignored here: any property id gets the three torch modes, or none
            // without a flash. The platform lists the values of the property and sensor that were
            // asked for.
            return HasFlash ? new object[] { (uint)Capture.VideoTorchMode.Off, (uint)Capture.VideoTorchMode.On, (uint)Capture.VideoTorchMode.Auto } : new object[0];
        }

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            // The sensor is ignored and the list is fixed; the platform reports the chosen
            // sensor's own resolutions.
            return new[] { new Size(1280, 720), new Size(320, 240), new Size(640, 480) };
        }

        // Completes on the UI thread's dispatcher once the phone's open delay has passed.
        public static IAsyncOperation<AudioVideoCaptureDevice> OpenForVideoOnlyAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            AsyncOperation<AudioVideoCaptureDevice> operation = new AsyncOperation<AudioVideoCaptureDevice>();
            Dispatcher.Main.Schedule(OpenDelay, () =>
            {
                operation.Result = LastOpened = new AudioVideoCaptureDevice(initialResolution);
                operation.Completed?.Invoke(operation, AsyncStatus.Completed);
            });
            return operation;
        }

        public object GetProperty(Guid propertyId)
        {
            _properties.TryGetValue(propertyId, out uint value);
            return value;
        }

        public void SetProperty(Guid propertyId, object value)
        {
            _properties[propertyId] = Convert.ToUInt32(value);
        }

        public void Dispose()
        {
            IsOpen = false;
        }

        sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
        {
            internal TResult Result;
            /// <summary>
            /// In this stub a handler set after the operation has finished is never called. WinRT
            /// calls a handler assigned to an already finished operation at once.
            /// </summary>
            public AsyncOperationCompletedHandler<TResult> Completed { get; set; }
            public TResult GetResults() { return Result; }
        }
    }
}

namespace Windows.Phone.Devices.Power
{
    public sealed class Battery
    {
        static Battery _default = new Battery();

        public static Battery GetDefault() { return _default; }

        public int RemainingChargePercent { get; private set; } = 80;

        public event EventHandler<object> RemainingChargePercentChanged;

        internal void SetRemainingChargePercent(int percent)
        {
            RemainingChargePercent = percent;
            RemainingChargePercentChanged?.Invoke(this, null);
        }

        internal static void Reset() { _default = new Battery(); }
    }
}

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    // Fires once, on a thread pool thread, after its delay.
    public sealed class ThreadPoolTimer
    {
        Timer _timer;

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            ThreadPoolTimer t = new ThreadPoolTimer();
            t._timer = new Timer(_ => handler(t), null, delay, Timeout.InfiniteTimeSpan);
            return t;
        }

        public void Cancel()
        {
            _timer.Dispose();
        }
    }
}
