// Stand-in for Xamarin.Essentials: the phone services that WindZero calls (Preferences kept in a
// file under HOME, DeviceDisplay, MainThread, Permissions). The served package only throws off a
// phone, because its working code is per platform; the host (stubs/Host) plays the platform and
// calls Platform.Init as the Android head would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static SynchronizationContext MainContext;
        internal static Thread MainThreadRef;
        internal static DisplayInfo Display;

        /// <summary>
        /// Called once by the host on its main thread, with that thread's loop and the screen.
        /// </summary>
        public static void Init(SynchronizationContext mainContext, DisplayInfo display)
        {
            MainContext = mainContext;
            MainThreadRef = Thread.CurrentThread;
            Display = display;
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Pixels.</summary>
        public double Width { get; }
        /// <summary>Pixels.</summary>
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => Platform.Display;
    }

    public static class MainThread
    {
        public static bool IsMainThread => Thread.CurrentThread == Platform.MainThreadRef;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Platform.MainContext.Post(_ => action(), null);
        }
    }

    /// <summary>
    /// String preferences kept in one JSON file under HOME, so they last between starts.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "preferences.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                Values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
            }
        }
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// Every permission is granted unless the setting PERMISSIONS_REFUSED names it (a comma list
    /// such as "LocationAlways,StorageWrite"), so the app's own refusal paths can be tried.
    /// </summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal PermissionStatus Status()
            {
                string refused = Environment.GetEnvironmentVariable("PERMISSIONS_REFUSED") ?? "";
                return refused.Split(',').Select(s => s.Trim()).Contains(GetType().Name)
                    ? PermissionStatus.Denied
                    : PermissionStatus.Granted;
            }
        }

        public class LocationAlways : BasePermission { }

        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(new TPermission().Status());

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(new TPermission().Status());

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => false;
    }
}
