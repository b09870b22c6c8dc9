using System;
using System.Diagnostics;

namespace ZENTEFEN.UI.Tools
{
    /// <summary>
    /// The native starter shows the splash screen and starts the program with the argument
    /// -splash:&lt;pid&gt;:&lt;delayMs&gt; (process id of the splash screen, time the splash screen stays up).
    /// </summary>
    public class KillStartProcess
    {
        public const string SplashArgument = "-splash:";
        /// <summary>
        /// -1 means no splash process is known.
        /// </summary>
        private int splashProcessId = -1;

        /// <summary>
        /// removes the starter's argument from args and gives the splash delay;
        /// false if the program was started directly (no starter argument)
        /// </summary>
        public bool GetDelay(ref string[] args, out TimeSpan startDelay)
        {
            startDelay = TimeSpan.Zero;

            // Only the first argument that starts with the prefix, ignoring case, is considered.
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith(SplashArgument, StringComparison.OrdinalIgnoreCase))
                    continue;

                string[] parts = args[i].Substring(SplashArgument.Length).Split(':');
                int pid, delayMs;
                // A malformed argument returns false, stays in args and leaves the delay at zero.
                if (parts.Length != 2 || !int.TryParse(parts[0], out pid) || !int.TryParse(parts[1], out delayMs))
                    return false;

                splashProcessId = pid;
                startDelay = TimeSpan.FromMilliseconds(delayMs);

                // The copy keeps every other argument in its order.
                string[] rest = new string[args.Length - 1];
                Array.Copy(args, 0, rest, 0, i);
                Array.Copy(args, i + 1, rest, i, args.Length - i - 1);
                args = rest;
                return true;
            }

            return false;
        }

        /// <summary>
        /// ends the splash screen process
        /// </summary>
        public void KillProcess()
        {
            if (splashProcessId < 0)
                return;

            // GetProcessById throws if the process is gone, and Kill can fail if it exits in
            // between; both cases are ignored.
            try
            {
                Process p = Process.GetProcessById(splashProcessId);
                if (!p.HasExited)
                    p.Kill();
            }
            catch (Exception)
            {
                // splash screen has already gone
            }
            // Cleared so a second call does nothing.
            splashProcessId = -1;
        }
    }
}
