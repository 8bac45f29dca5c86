/*
 * Starts an external process and collects its output into a RunCommandResult. Without a window,
 * stdout and stderr are redirected only when the call waits. In that case both streams are read
 * fully before WaitForExit, and then the exit code is stored. With a window, the shell starts the
 * process and no output is captured. When the call does not wait, the live Process is handed back
 * in the result. RunCommandAsync runs the same path on a thread-pool thread.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class RunShellCmd {
        /// <summary>
        /// output and errorOutput start empty rather than null, so HasError and LogOutput work even
        /// when nothing was captured. process is set only when the caller did not wait.
        /// </summary>
        public class RunCommandResult {
            public string output = string.Empty;
            public string errorOutput = string.Empty;
            public Process process;
            public int exitCode;

            /// <summary>
            /// Any stderr text counts as an error, whatever the exit code.
            /// </summary>
            public bool HasError() {
                return !string.IsNullOrEmpty(errorOutput);
            }

            /// <summary>
            /// When separateLines is false, the whole text is logged as one entry. In both modes
            /// only the first line carries the prefix.
            /// </summary>
            public void LogOutput(string prefix = "", bool separateLines = false) {
                var lines = separateLines ? output.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) : new[] { output };
                Log.Info(LogGroups.Tools, prefix + lines[0]);
                for (int a = 1; a < lines.Length; ++a) {
                    Log.Info(LogGroups.Tools, lines[a]);
                }

                if (HasError()) {
                    lines = separateLines ? errorOutput.Split(new string[] {Environment.NewLine}, StringSplitOptions.None) : new[] {errorOutput};
                    // The first error line goes to the Engine log group, and the remaining lines
                    // go to Tools.
                    Log.Error(LogGroups.Engine, prefix + lines[0]);
                    for (int a = 1; a < lines.Length; ++a) {
                        Log.Error(LogGroups.Tools, lines[a]);
                    }
                }
            }
        }

        /// <summary>
        /// Calls RunCommand with logError = false and a minimized window, so stderr is not logged
        /// automatically here.
        /// </summary>
        public static async Task<RunCommandResult> RunCommandAsync(string exeFile, string args, string workingDir = "", bool createWindow = false, bool waitToFinish = true, bool throwExceptions = true) {
            // Need Task.Run because RunShellCmd() (createWindow==true)
            // seems to lock up main (unity) thread for ~1 second else
            return await Task.Run(() => RunCommand(exeFile, args, workingDir, createWindow, waitToFinish, throwExceptions, false, true));
        }

        public static RunCommandResult RunCommand(string exeFile, string args, string workingDir = "", bool createWindow = false, bool waitToFinish = true, bool throwExceptions = true, bool logError = true, bool windowMinimized = true) {
            var result = new RunCommandResult();
            ProcessStartInfo startInfo;
            // RedirectStandardOutput and RedirectStandardError require UseShellExecute = false,
            // and they are enabled only when the streams will actually be read below.
            if (!createWindow) {
                startInfo = new ProcessStartInfo(exeFile, args) {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = waitToFinish,
                    RedirectStandardError = waitToFinish,
                    WorkingDirectory = workingDir,
                };
            } else {
                // Shell execution cannot redirect streams, so output and errorOutput stay empty on
                // this path.
                startInfo = new ProcessStartInfo(exeFile, args) {
                    CreateNoWindow = false,
                    UseShellExecute = true,
                    WorkingDirectory = workingDir,
                    WindowStyle = windowMinimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal,
                };
            }

            Process process = null;
            // If the start throws, or returns null, the message goes into errorOutput and is
            // logged. The exception is then rethrown, or the result is returned with exitCode 0.
            try {
                process = Process.Start(startInfo);
                if (process == null) {
                    throw new Exception("Failed to start process");
                }
            } catch (Exception exception) {
                result.errorOutput = $"Exception: {exception}";
                Log.Error(LogGroups.Tools, result.errorOutput);
                if (throwExceptions) {
                    throw;
                }

                return result;
            }

            if (waitToFinish) {
                if (!createWindow) {
                    // Read output before waiting for exit (https://msdn.microsoft.com/en-us/library/system.diagnostics.processstartinfo.redirectstandardoutput(v=vs.110).aspx)
                    Task<string> errorTask = process.StandardError.ReadToEndAsync();
                    result.output = process.StandardOutput.ReadToEnd();
                    result.errorOutput = errorTask.Result;
                }

                process.WaitForExit();

                result.exitCode = process.ExitCode;
                process.Close();

                if (logError && result.HasError()) {
                    Log.Error(LogGroups.Tools, result.errorOutput);
                }
            } else {
                // exitCode stays 0 here; the caller owns the process and must read its exit code
                // or close it.
                result.process = process;
            }

            return result;
        }
    }
}
