// Stand-in for Windows' taskkill.exe, for ProcessUtils on this machine: not the Windows tool.
// It takes "/im NAME" (a trailing * matches a prefix) or "/pid N", also after "/C taskkill" when run as cmd.exe,
// and ends the matching processes, nothing else.
// A process's name is the program file on its command line (under Mono, the managed program's), with "\" read as "/".
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TaskKill
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var name = Value(args, "/im");
            var pid = Value(args, "/pid");
            var killed = 0;
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int id;
                if (!int.TryParse(Path.GetFileName(dir), out id) || id == Process.GetCurrentProcess().Id)
                {
                    continue;
                }
                try
                {
                    if (pid != null ? pid == id.ToString() : name != null && Matches(ProgramName(dir), name))
                    {
                        Process.GetProcessById(id).Kill();
                        killed++;
                    }
                }
                catch (Exception)
                {
                    // The process has ended meanwhile, or can't be read.
                }
            }
            return killed > 0 ? 0 : 128;
        }

        private static string Value(string[] args, string option)
        {
            var i = Array.FindIndex(args, a => a.Equals(option, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        private static string ProgramName(string procDir)
        {
            var cmdline = File.ReadAllText(procDir + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            var program = cmdline.Skip(cmdline.Length > 0 && Path.GetFileName(cmdline[0]).StartsWith("mono") ? 1 : 0).FirstOrDefault(a => !a.StartsWith("-"));
            return program == null ? "" : Path.GetFileName(program.Replace('\\', '/'));
        }

        private static bool Matches(string program, string name)
        {
            return name.EndsWith("*")
                ? program.StartsWith(name.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)
                : program.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
