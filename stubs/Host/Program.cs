// Stand-in for the phone (stubs/Host): the short program that does what the Android head and the
// Xamarin.Forms platform do on a phone. It gives Xamarin.Forms its platform services and a
// main-thread loop, creates the app's own App, and takes the user's touches as typed lines on
// standard input, one a touch:
//   tab NAME            the tab bar
//   tap NAME            a button, a switch or a tapped view, by x:Name
//   type NAME TEXT      an Entry (then Completed), or a numeric box's value
//   edit NAME TEXT      an Entry, left without Completed
//   pick NAME ITEM      a Picker or a combo box
//   answer BUTTON       the open alert
//   back                the back button
//   show                prints the current page: each named control and what it shows
//   wait SECONDS        lets the app run
//   quit
using System;
using System.Globalization;
using System.Threading;
using WindZero.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WindZero.Host
{
    static class Program
    {
        static int Main()
        {
            // The app's documents folder (profiles, targets, history) exists on a phone.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            var loop = new MainLoop();
            Xamarin.Essentials.Platform.Init(loop, new Xamarin.Essentials.DisplayInfo(PhoneInfo.PixelWidth, PhoneInfo.PixelHeight, PhoneInfo.Density));
            Device.PlatformServices = new PlatformServices(loop);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IExport, Export>();

            var screen = new Screen();
            loop.Post(_ => screen.Start(), null);
            var reader = new Thread(() =>
            {
                // Touches begin once the app has started.
                loop.Send(_ => { }, null);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "" || line.StartsWith("#"))
                        continue;
                    Console.WriteLine("> " + line);
                    if (line == "quit")
                        break;
                    if (line.StartsWith("wait "))
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5), CultureInfo.InvariantCulture)));
                    else
                        loop.Send(_ => screen.Do(line), null);
                }
                loop.Quit();
            }) { IsBackground = true };
            reader.Start();
            loop.Run();
            if (loop.Crash != null)
            {
                Console.WriteLine("CRASH " + loop.Crash);
                return 1;
            }
            return 0;
        }
    }
}
