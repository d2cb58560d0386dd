/*
 * Starts, waits on and kills Windows processes, and manages temporary copies of a portable
 * Chromium executable. RunProcess is the shared launcher. KillAllProcesses and
 * KillAllProcessesStartingWith hand it a taskkill command line and then check the live process
 * list to confirm. StopProcess falls back to it when Process.Kill fails. OpenChromiumPortable
 * starts a copy of the executable under a prefixed unique name, with its own user-data folder
 * under ChromiumLogs. CloseChromiumPortable needs the same path and unique name to kill that copy,
 * delete it, keep its debug log and remove the folder. CloseAllChromiumProcessesAndRemoveTempFiles
 * sweeps every prefixed copy and folder at once.
 */
using IEX.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Ralnoren.Common.Utilities
{
    public static class ProcessUtils
    {
        /// <summary>
        /// This relative path is resolved by Path.GetFullPath against the current working
        /// directory. Each Chromium instance gets a subfolder named after its prefixed unique name,
        /// and its saved logs sit beside those subfolders.
        /// </summary>
        private const string ChromiumPortableTempFolder = @"ChromiumLogs\";
        /// <summary>
        /// Both the executable copies and their user-data folders carry this prefix, so
        /// CloseAllChromiumProcessesAndRemoveTempFiles can find them with one wildcard.
        /// </summary>
        private const string ChromiumProcessNamePrefix = "Chromium_";
        private const int ProcessExitTimeout = 5000;

        /// <summary>
        /// taskkill needs the name with its extension, while Process.GetProcessesByName needs it
        /// without, so the name is split first. Each attempt returns as soon as no matching process
        /// remains. If every attempt fails, the result is only traced and nothing is thrown. A
        /// retries value of zero or less does nothing.
        /// </summary>
        public static void KillAllProcesses(string processName, int retries = 1, int retriesInterval = 0, int timeout = ProcessExitTimeout)
        {
            // Remove file extension.
            int i = processName.LastIndexOf('.');
            var extension = string.Empty;
            // Example: "Chromium_a.exe" gives processName "Chromium_a" and extension ".exe". A
            // name with no dot keeps an empty extension.
            if (i >= 0)
            {
                extension = processName.Substring(i);
                processName = processName.Substring(0, i);
            }

            for (int attempt = 0; attempt < retries; attempt++)
            {
                // A timeout of 0 makes RunProcess return right after starting, so the wait for
                // taskkill happens on the next line. Quotes are stripped so the name stays inside
                // the quoted /im value.
                var process = RunProcess("taskkill.exe", "/fi \"pid gt 0\" /f /t /im \"" + (processName + extension).Replace("\"", string.Empty) + "\"", 0, "Kill all processes named: " + processName);
                if (!process.WaitForExit(timeout))
                {
                    Tracer.Write(Tracer.TraceLevel.Error, $"Process {processName} was not existed within {timeout}", "Ralnoren");
                }
                process.Dispose();
            
                // Success is judged by the live process list, not by taskkill's exit code.
                if (Process.GetProcessesByName(processName).Length == 0)
                {
                    Tracer.Write(Tracer.TraceLevel.Info, "Process " + processName + " has successfully killed.", "Ralnoren");
                    return;
                }

                // Only the last attempt is traced as an Error. The sleep also runs after the last
                // attempt.
                Tracer.Write(attempt == retries - 1 ? Tracer.TraceLevel.Error : Tracer.TraceLevel.Warning, $"Kill {processName} process has failed (attempt #{attempt + 1}).", "Ralnoren");
                Thread.Sleep(retriesInterval);
            }
        }

        public static void KillAllProcessesStartingWith(string processName, int retries = 1, int retriesInterval = 0, int timeout = ProcessExitTimeout)
        {
            for (int attempt = 0; attempt < retries; attempt++)
            {
                // The trailing * turns the name into a taskkill wildcard that matches every image
                // name starting with it.
                var process = RunProcess("taskkill.exe", "/fi \"pid gt 0\" /f /t /im \"" + processName.Replace("\"", string.Empty) + "*\"", 0, "Kill all processes starting with name: " + processName);
                if (!process.WaitForExit(timeout))
                {
                    Tracer.Write(Tracer.TraceLevel.Error, $"Processes starting with {processName} were not existed within {timeout}", "Ralnoren");
                }
                process.Dispose();

                var processes = Process.GetProcesses();
                // The check uses Contains, so any process whose name has the text anywhere counts
                // as a survivor. Reading ProcessName can throw for a process that has exited in
                // the meantime, so such a process is counted as gone.
                if (!processes.Any(p =>
                {
                    try { return p.ProcessName.Contains(processName); }
                    catch { return false; }
                }))
                {
                    Tracer.Write(Tracer.TraceLevel.Info, $"All processes starts with {processName} were successfully killed.", "Ralnoren");
                    return;
                }

                Tracer.Write(attempt == retries - 1 ? Tracer.TraceLevel.Error : Tracer.TraceLevel.Warning, $"Kill all processes starts with {processName} was failed (attempt #{attempt + 1}).", "Ralnoren");
                Thread.Sleep(retriesInterval);
            }
        }

        /// <summary>
        /// With a positive timeout, the process must exit with code 0 within that time, or it is
        /// stopped and an exception is thrown. With a timeout of 0 or less, the still-running
        /// process is returned right after it starts, and the caller then owns it.
        /// </summary>
        public static Process RunProcess(string command, string args, int timeout, string processName = "Unknown Process")
        {
            Tracer.Write(Tracer.TraceLevel.Info, "Running \"" + processName + "\". Command line is: " + command + " " + args, "Ralnoren");

            var process = new Process();
            process.StartInfo.FileName = command;
            process.StartInfo.Arguments = args;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.Start();
            // Read the redirected output, so that a process that writes much doesn't block on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            if (timeout > 0)
            {
                // Check that the app has successfully finished.
                if (!process.WaitForExit(timeout) || process.ExitCode != 0)
                {
                    // Stop the app if process is still running.
                    int? exitCode = null;
                    // ExitCode throws while the process is still running. In that case exitCode
                    // stays null and is reported as "Unknown".
                    try { exitCode = process.ExitCode; }
                    catch { }

                    // StopProcess closes and disposes the process, which is why this path throws
                    // instead of returning it.
                    StopProcess(process);

                    throw new Exception($"Running \"{processName}\" failed or timedout in {timeout}ms. Exist code: {(!exitCode.HasValue ? "Unknown" : exitCode.ToString())}");
                }
            }

            Tracer.Write(Tracer.TraceLevel.Info, "\"" + processName + "\" has successfully finished.", "Ralnoren");
            return process;
        }

        /// <summary>
        /// The default timeout of 0 makes WaitForExit only poll, so a process still shutting down
        /// right after Kill sends control to the taskkill fallback. A kill that fails is only
        /// traced. The process object is closed and disposed at the end, so the caller must not use
        /// it afterwards.
        /// </summary>
        public static void StopProcess(Process process, int timeout = 0)
        {
            var processName = "Unknown";
            // ProcessName can throw once the process has exited, so it is read under a guard and
            // defaults to "Unknown".
            try { processName = process.ProcessName; }
            catch { }

            Tracer.Write(Tracer.TraceLevel.Verbose, "Stopping process named \"" + processName + "\"", "Ralnoren");

            // Check if already exited.
            if (!process.HasExited)
            {
                try
                {
                    Tracer.Write(Tracer.TraceLevel.Info, "Killing process forcely...", "Ralnoren");
                    process.Kill();
                    process.WaitForExit(timeout);

                    if (!process.HasExited)
                    {
                        // This throw is caught just below, so a kill that does not finish in time
                        // also reaches the fallback.
                        throw new Exception("Process didn't forcely exit after " + timeout + "ms.");
                    }
                }
                catch (Exception e)
                {
                    // As a fallback use command line to KILL the process directly.
                    Tracer.Write(Tracer.TraceLevel.Error, "Kill process has not succeeded. Will try another method...", e, "Ralnoren");
                    // Kills by PID together with the child tree. The timeout of 0 means RunProcess
                    // does not wait, so the exit is checked on the next lines.
                    RunProcess("cmd.exe", @"/C taskkill /fi ""pid gt 0"" /f /t /pid " + process.Id, 0, "Kill process: " + processName);
                    process.WaitForExit(timeout);
                    if (!process.HasExited)
                    {
                        // If couldn't success with all the effort, continue (disable exception).
                        Tracer.Write(Tracer.TraceLevel.Error, "Kill process has not succeeded in the other method too.", "Ralnoren");
                    }
                }
            }

            var status = "Unknown";
            // HasExited is guarded here so that logging the final status cannot stop the close and
            // dispose below.
            try { status = process.HasExited ? "Exited" : "Open"; }
            catch { }

            Tracer.Write(Tracer.TraceLevel.Info, "Process named \"" + processName + "\" status is " + status, "Ralnoren");

            process.Close();
            process.Dispose();
        }

        /// <summary>
        /// Example: uniqueProcessName "win1" becomes "Chromium_win1". The copy is "&lt;exe
        /// folder&gt;\Chromium_win1.exe" and the user data is "&lt;working
        /// dir&gt;\ChromiumLogs\Chromium_win1". RunProcess gets timeout 0, so this returns once
        /// Chromium has started.
        /// </summary>
        public static void OpenChromiumPortable(string chromiumPortablePath, string uniqueProcessName, string arguments)
        {
            uniqueProcessName = ChromiumProcessNamePrefix + uniqueProcessName;
            // GetFullPath keeps the trailing backslash of "ChromiumLogs\", so plain concatenation
            // yields the per-instance folder path.
            var chromiumPortableTempFolder  = Path.GetFullPath(ChromiumPortableTempFolder) + uniqueProcessName;
            if (!File.Exists(chromiumPortablePath))
            {
                throw new Exception($"Couldn't find chromium portable exe file on: {chromiumPortablePath}");
            }

            chromiumPortablePath = Path.GetFullPath(chromiumPortablePath);

            // Create elements that will be inserted in the command line.
            var parameters = new StringBuilder(arguments + " ");
            parameters.Append("--enable-logging ");
            parameters.Append("--v=1 ");
            // CloseChromiumPortable later looks for chrome_debug.log inside this user-data folder.
            parameters.Append("--user-data-dir=\"").Append(chromiumPortableTempFolder).Append("\" ");

            // Copy chromi portable file as temporary process exe.
            var tempChromiumPortableExeName = new FileInfo(chromiumPortablePath).Directory.FullName + @"\" + uniqueProcessName + ".exe";
            try
            {
                File.Copy(chromiumPortablePath, tempChromiumPortableExeName, true);
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Critical, "Could not create file to run the process", ex, "Ralnoren");
                throw;
            }

            RunProcess(tempChromiumPortableExeName, parameters.ToString(), 0, "Create Chromium Window (" + uniqueProcessName + ")");
        }

        /// <summary>
        /// The kill makes 5 attempts 2 seconds apart and runs before the existence check, so the
        /// processes are already killed even when this method then throws.
        /// </summary>
        public static void CloseChromiumPortable(string chromiumPortablePath, string uniqueProcessName)
        {
            uniqueProcessName = ChromiumProcessNamePrefix + uniqueProcessName;
            KillAllProcesses(uniqueProcessName + ".exe", 5, 2000, ProcessExitTimeout);

            if (!File.Exists(chromiumPortablePath))
            {
                throw new Exception($"Couldn't find chromium portable exe file on: {chromiumPortablePath}");
            }

            var tempChromiumPortableExeName = new FileInfo(chromiumPortablePath).Directory.FullName + @"\" + uniqueProcessName + ".exe";
            var chromiumPortableTempFolder = Path.GetFullPath(ChromiumPortableTempFolder) + uniqueProcessName;

            // Try to delete (sometimes process is still handled even after it was killed, so it continusouly tried again).
            for (var attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    File.Delete(tempChromiumPortableExeName);
                    Tracer.Write(Tracer.TraceLevel.Info, "Chromium temp exe file has been deleted successfully.", "Ralnoren");
                }
                catch (Exception ex)
                {
                    Tracer.Write(attempt == 2 ? Tracer.TraceLevel.Error : Tracer.TraceLevel.Warning, $"Remove chromium temp exe file has failed (attempt #{attempt + 1}).", ex, "Ralnoren");
                }       

                if (!File.Exists(tempChromiumPortableExeName))
                {
                    break;
                }

                if (attempt != 2) Thread.Sleep(3000);
            }

            // Remove old log files and keep only the last 20 of them.
            if (Directory.Exists(chromiumPortableTempFolder))
            {
                // The parent of the instance folder is ChromiumLogs itself. GetFiles lists only
                // its top-level files, which are the saved logs of every instance. The newest 20
                // by write time are kept.
                var logFolder = new DirectoryInfo(chromiumPortableTempFolder + @"\..");

                var logFiles = logFolder.GetFiles().OrderByDescending(f => f.LastWriteTime).Skip(20);
                foreach (var logFile in logFiles)
                {
                    try
                    {
                        logFile.Delete();
                    }
                    catch { }
                }
            }

            // Move log file in previous location before deleting userdata folder.
            if (File.Exists($"{chromiumPortableTempFolder}\\chrome_debug.log"))
            {
                try
                {
                    // The log is copied beside the folder as "<folder>_<timestamp>.log". Pruning
                    // ran first, so up to 21 files can remain after this call.
                    File.Copy($"{chromiumPortableTempFolder}\\chrome_debug.log", $"{chromiumPortableTempFolder}_{DateTime.Now.ToString("dd-MM-yyyy-hh-mm-ss")}.log", true);
                }
                catch (Exception ex)
                {
                    Tracer.Write(Tracer.TraceLevel.Error, "Move chromium log from userdata folder has failed.", ex, "Ralnoren");
                }
            }

            // Try to delete (sometimes process is still handled even after it was killed, so it continusouly tried again).
            if (Directory.Exists(chromiumPortableTempFolder))
            {
                for (var attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        // Recursive delete removes the whole user-data folder, including the
                        // chrome_debug.log already copied out.
                        Directory.Delete(chromiumPortableTempFolder, true);
                        Tracer.Write(Tracer.TraceLevel.Info, "Chromium userdata folder has been deleted successfully.", "Ralnoren");
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(attempt == 2 ? Tracer.TraceLevel.Error : Tracer.TraceLevel.Warning, $"Remove userdata folder has failed (attempt #{attempt + 1}).", ex, "Ralnoren");
                    }

                    if (!Directory.Exists(chromiumPortableTempFolder))
                    {
                        break;
                    }

                    if (attempt != 2) Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Kills every process whose name starts with the prefix. It then deletes every prefixed
        /// .exe in the Chromium folder and every subfolder of ChromiumLogs. Saved log files
        /// directly in ChromiumLogs are kept, and deletion failures are ignored.
        /// </summary>
        public static void CloseAllChromiumProcessesAndRemoveTempFiles(string chromiumPortablePath)
        {
            KillAllProcessesStartingWith(ChromiumProcessNamePrefix, 5, 2000, ProcessExitTimeout);

            if (!File.Exists(chromiumPortablePath))
            {
                throw new Exception($"Couldn't find chromium portable exe file on: {chromiumPortablePath}");
            }

            var chromiumPortableFolder = new FileInfo(chromiumPortablePath).Directory.FullName;
            var chromiumPortableTempFilesPattern = ChromiumProcessNamePrefix + "*.exe";

            // Check for temporary exe files.
            var tempChromiumFiles = Directory.GetFiles(chromiumPortableFolder, chromiumPortableTempFilesPattern);
            foreach (var tempFile in tempChromiumFiles)
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch { }
            }

            // Check for temporary user data folders.
            if (Directory.Exists(Path.GetFullPath(ChromiumPortableTempFolder)))
            {
                var logFolder = Path.GetFullPath(ChromiumPortableTempFolder);
                var tempFolders = Directory.GetDirectories(logFolder);
                foreach (var tempFolder in tempFolders)
                {
                    try
                    {
                        // DeleteDirectory can still throw after its single retry, so the guard
                        // here keeps one locked folder from stopping the sweep.
                        DeleteDirectory(tempFolder);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Subfolders are deleted first, deepest first. On an IOException or
        /// UnauthorizedAccessException the delete is retried once at once, and a second failure
        /// propagates to the caller.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            foreach (string directory in Directory.GetDirectories(path))
            {
                DeleteDirectory(directory);
            }

            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }
    }
}
