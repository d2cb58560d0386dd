/*
 * Sets up what every test class relies on. A Lazy runs once per process: it moves the working
 * folder to the test binaries, writes Ralnoren.ini with sample values and loads it through
 * Config.Init. Running lists process command lines from /proc. The assembly attribute makes the
 * tests run one at a time, and the shared folder, ini and Config depend on that.
 */
using System;
using System.IO;
using System.Linq;
using Ralnoren.Common.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnoren.Tests
{
    /// <summary>
    /// Writes the tests' Ralnoren.ini in the test folder, which becomes the working folder, and reads it once.
    /// </summary>
    public static class TestSettings
    {
        /// <summary>
        /// The Lazy makes the write and Config.Init happen once, however many constructors call
        /// Init.
        /// </summary>
        private static readonly Lazy<bool> init = new Lazy<bool>(() =>
        {
            // Every relative path in the tests, such as video1.html or ChromiumLogs, resolves
            // against this folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The values cover each kind the Config tests parse: a key with spaces and lower case,
            // an empty value, a TimeSpan, a list of names, hex and decimal numbers, and a color
            // name.
            File.WriteAllText("Ralnoren.ini", string.Join("\r\n",
                "# Written by the tests",
                "[General]",
                "CHROMIUM_PATH=ChromiumPortable.exe",
                "SNAPSHOTS_FORMAT=PNG",
                "  cycle_support = True",
                "STREAMS_INPUT=",
                "[Controller]",
                "NUM_BROWSERS=2",
                "[VideoExtractorHandler]",
                "VIDEO_EXTRACTOR_EX_PATH=VideoExtractor",
                "DELAY_BETWEEN_SNAPSHOTS=100",
                "[Fmts]",
                "TIME_BETWEEN_WINDOWS=00:01:30",
                "DEFAULT_WINDOW_ACTIONS=Identify, Verify",
                "[Ocr]",
                "SC_ID1=0x1F",
                "ALLOWED_IDS=0x10, 7",
                "[FingerPrint]",
                "FP_CHAR_COLOR=Yellow",
                "FP_REGION_HEIGHT=40"));
            Config.Init();
            return true;
        });

        public static void Init()
        {
            // Reading Value runs the factory on the first call only.
            var done = init.Value;
        }

        /// <summary>
        /// The command lines of the running processes that hold the given text.
        /// </summary>
        public static string[] Running(string text)
        {
            // Keeps /proc entries whose names start with a digit, which are process ids. Each
            // cmdline has its NUL separators turned into spaces, so arguments can be matched as
            // one line.
            return Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])).Select(d =>
            {
                // A process may end between listing and reading; it then counts as an empty line
                // that matches no text.
                try { return File.ReadAllText(d + "/cmdline").Replace('\0', ' '); }
                catch (Exception) { return ""; }
            }).Where(c => c.Contains(text)).ToArray();
        }
    }
}
