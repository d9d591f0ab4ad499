using System;
using System.IO;
using System.Linq;
using FourTwelve2.Droid;
using StandIn;
using StandIn.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FourTwelve.Tests
{
    /// <summary>
    /// A stand-in phone with the app installed and a data folder of its own. The board's fields
    /// are the screen's first 48 items, row by row.
    /// </summary>
    sealed class Phone : IDisposable
    {
        static Phone()
        {
            // Nothing listens there: a statistics upload fails at once unless a test starts a server.
            Environment.SetEnvironmentVariable("FOURTWELVE_STATISTICS_URL", "http://127.0.0.1:9/");
        }

        public Phone()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "fourtwelve-test-" + Guid.NewGuid().ToString("N"));
            Device = new StandInDevice(typeof(MainActivity).Assembly, DataDir);
        }

        public string DataDir { get; }
        public StandInDevice Device { get; }
        public string Screen { get; private set; }

        /// <summary>Starts the app; the age prompt, when it comes, is answered with the age.</summary>
        public Phone Start(int age = 18)
        {
            Screen = Checked(Device.Launch());
            if (Screen.Contains("── AgePromptPage"))
            {
                Do($"slide 2 {age}");
                Tap("OK");
            }
            return this;
        }

        /// <summary>The app is stopped, as when swiped away, and started again.</summary>
        public Phone Restart(int age = 18)
        {
            Do("sleep");
            return Start(age);
        }

        public string Do(string command)
        {
            Screen = Checked(Device.Do(command));
            Assert.False(Screen.StartsWith("? "), $"{command}: {Screen}");
            return Screen;
        }

        public string Tap(string text)
        {
            int number = Device.Find(text);
            Assert.True(number > 0, $"'{text}' is not on the screen:\n{Screen}");
            return Do($"tap {number}");
        }

        public string TapField(int row, int column) => Do($"tap {row * 12 + column + 1}");

        public string Text(int number) => Device.Texts[number - 1];

        /// <summary>Row 0 to 3 points, extra points where shown, misses and total.</summary>
        public string[] Points()
        {
            int newGame = Device.Find("🎮");
            return Device.Texts.Skip(48).Take(newGame - 49).Where(t => t != "-" && t != "=").ToArray();
        }

        static string Checked(string screen)
        {
            Assert.True(Host.Crashes.Count == 0, $"the app crashed: {string.Join("\n", Host.Crashes)}\n{screen}");
            return screen;
        }

        public void Dispose()
        {
            Directory.Delete(DataDir, true);
        }
    }
}
