using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using SkiaSharp;
using Xunit;

namespace WindZero.Tests
{
    /// <summary>
    /// One phone for a test: its own HOME, the host's settings, and runs of the app through
    /// stubs/Host with typed touches, as the user starts it.
    /// </summary>
    sealed class Phone : IDisposable
    {
        static readonly string HostDll = FindHost();

        public string Home { get; } = Directory.CreateTempSubdirectory("windzero").FullName;
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public string Documents => Path.Combine(Home, "Documents");
        public string Canvases => Path.Combine(Home, "canvases");
        public string Exports => Path.Combine(Home, "exports");

        /// <summary>
        /// A receiver named as the app's default receiver id, sending these notifications.
        /// </summary>
        public Phone WithReceiver(params string[] frames)
        {
            File.WriteAllLines(Path.Combine(Home, "frames.txt"), frames);
            Settings["BLE_RECEIVER"] = "WZ1";
            Settings["BLE_FRAMES"] = Path.Combine(Home, "frames.txt");
            Settings["BLE_FRAME_MS"] = "100";
            return this;
        }

        /// <summary>
        /// Starts the app, types the touches, and returns what the screen printed.
        /// </summary>
        public string Run(params string[] touches)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            foreach (string name in new[] { "BLE_RECEIVER", "BLE_FRAMES", "BLE_FRAME_MS", "PERMISSIONS_REFUSED", "EXPORT_DIR", "CANVAS_DIR" })
                start.Environment.Remove(name);
            start.Environment.Remove("LC_ALL");
            start.Environment["LANG"] = "C.UTF-8";
            start.Environment["HOME"] = Home;
            start.Environment["CANVAS_DIR"] = Canvases;
            start.Environment["EXPORT_DIR"] = Exports;
            foreach (var setting in Settings)
                start.Environment[setting.Key] = setting.Value;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(string.Join("\n", touches) + "\nquit\n");
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.True(host.ExitCode == 0, output);
                return output;
            }
        }

        /// <summary>
        /// The controls of the n-th "show" in the output (the last one by default).
        /// </summary>
        public static Dictionary<string, string> Screen(string output, int n = -1)
        {
            string[] shows = output.Split("> show\n").Skip(1).ToArray();
            string block = shows[n < 0 ? shows.Length + n : n];
            return block.Substring(0, block.IndexOf("\nEND"))
                .Split('\n')
                .Where(line => line.StartsWith("  "))
                .Select(line => line.Substring(2).Split(": ", 2))
                .ToDictionary(parts => parts[0], parts => parts.Length > 1 ? parts[1] : "");
        }

        public string Preference(string key)
        {
            string file = Path.Combine(Home, ".local", "share", "preferences.json");
            var values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
            return values.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// How many pixels of a canvas PNG have this colour.
        /// </summary>
        public int Pixels(string canvas, SKColor color)
        {
            using (SKBitmap bitmap = Bitmap(canvas))
                return bitmap.Pixels.Count(pixel => pixel == color);
        }

        /// <summary>
        /// The pixels of a canvas PNG's left columns, row by row.
        /// </summary>
        public SKColor[] LeftColumns(string canvas, int width)
        {
            using (SKBitmap bitmap = Bitmap(canvas))
                return Enumerable.Range(0, bitmap.Height).SelectMany(y => Enumerable.Range(0, width).Select(x => bitmap.GetPixel(x, y))).ToArray();
        }

        /// <summary>
        /// A canvas PNG as a bitmap, for a test that measures where something is drawn.
        /// </summary>
        public SKBitmap Bitmap(string canvas) => SKBitmap.Decode(Path.Combine(Canvases, canvas + ".png"));

        /// <summary>
        /// A binary frame: '#', RSSI, meter id, direction, speed in hundredths, battery in tenths
        /// of a volt, a spare byte, the xor of bytes 0-9, a spare byte.
        /// </summary>
        public static byte[] BinaryFrame(int meter, int direction, int speedHundredths, int battTenths = 37, int rssi = 60)
        {
            var frame = new byte[] { 0x23, (byte)rssi, (byte)meter, (byte)(meter >> 8), (byte)direction, (byte)(direction >> 8),
                (byte)speedHundredths, (byte)(speedHundredths >> 8), (byte)battTenths, 0, 0, 0 };
            frame[10] = (byte)frame.Take(10).Aggregate(0, (x, b) => x ^ b);
            return frame;
        }

        /// <summary>
        /// A '$' frame: direction in bytes 3-5 and speed in tenths of m/s in bytes 6-8.
        /// </summary>
        public static byte[] MiniFrame(int direction, int speedTenths) =>
            System.Text.Encoding.ASCII.GetBytes($"$M1{direction:000}{speedTenths:000},uu");

        public static string Hex(params byte[][] frames) =>
            string.Join(" ", frames.SelectMany(frame => frame).Select(b => b.ToString("X2")));

        public static string Binary(int meter, int direction, int speedHundredths) =>
            Hex(BinaryFrame(meter, direction, speedHundredths));

        public static string[] Repeat(int times, params string[] lines) =>
            Enumerable.Repeat(lines, times).SelectMany(l => l).ToArray();

        static string FindHost()
        {
            string dir = AppContext.BaseDirectory;
            string configuration = new DirectoryInfo(dir).Parent.Name;
            while (!File.Exists(Path.Combine(dir, "WindZero.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs", "Host", "bin", configuration, "net10.0", "Host.dll");
        }

        public void Dispose()
        {
            Directory.Delete(Home, true);
        }
    }
}
