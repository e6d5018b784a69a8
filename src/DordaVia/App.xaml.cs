/*
 * Sets up logging at WPF startup: OnStartup creates the log folder, appends an environment block
 * to startup.log, then routes three unhandled-exception sources to LogFatal. Both logging methods
 * share LogDir and swallow their own failures.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace DordaVia
{
    public partial class App : Application
    {
        /// <summary>
        /// A per-user path under local application data, computed once when the class is first
        /// used.
        /// </summary>
        private static readonly string LogDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DordaVia", "Logs");

        protected override void OnStartup(StartupEventArgs e)
        {
            // This must run before any logging, because neither logging method creates the folder;
            // it does nothing if the folder already exists.
            Directory.CreateDirectory(LogDir);
            LogStartupInfo();

            // ExceptionObject is typed as object, so a value that is not an Exception arrives as
            // null.
            AppDomain.CurrentDomain.UnhandledException += (s, ev) => LogFatal("AppDomain.UnhandledException", ev.ExceptionObject as Exception);
            DispatcherUnhandledException += (s, ev) => LogFatal("Application.DispatcherUnhandledException", ev.Exception);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ev) =>
            {
                LogFatal("TaskScheduler.UnobservedTaskException", ev.Exception);
                ev.SetObserved();
            };
            // The base call comes last, so the handlers are in place before StartupUri opens the
            // main window.
            base.OnStartup(e);
        }

        /// <summary>
        /// 앱 시작 시 환경 정보(버전, .NET/OS 아키텍처 등)를 로그에 기록합니다.
        /// </summary>
        private static void LogStartupInfo()
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                string appVer = asm.GetName().Version?.ToString() ?? "unknown";
                string infoVer = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "unknown";

                string file = Path.Combine(LogDir, "startup.log");
                string text =
                    $"==== Application Startup ====\r\n" +
                    $"Time: {DateTime.Now:O}\r\n" +
                    $"App Version: {appVer}\r\n" +
                    $"Informational Version: {infoVer}\r\n" +
                    $".NET: {RuntimeInformation.FrameworkDescription}\r\n" +
                    $"OS: {RuntimeInformation.OSDescription}\r\n" +
                    $"Process Architecture: {RuntimeInformation.ProcessArchitecture}\r\n" +
                    $"OS Architecture: {RuntimeInformation.OSArchitecture}\r\n" +
                    $"Base Directory: {AppContext.BaseDirectory}\r\n" +
                    $"Current Directory: {Environment.CurrentDirectory}\r\n" +
                    $"Machine: {Environment.MachineName}\r\n" +
                    $"User: {Environment.UserName}\r\n" +
                    $"================================\r\n\r\n";
                // Each launch appends one block, and the trailing blank line separates the blocks.
                File.AppendAllText(file, text);
            }
            catch
            {
                // 로그 기록 자체가 실패하면 조용히 넘어갑니다.
            }
        }

        private static void LogFatal(string tag, Exception? ex)
        {
            try
            {
                // The millisecond suffix gives each crash its own file, but two reports in the
                // same millisecond share a name and WriteAllText keeps only the last.
                string file = Path.Combine(LogDir, $"fatal_{DateTime.Now:yyyyMMdd_HHmmss_fff}.log");
                // A null ex interpolates as empty text, so only the tag line is written.
                string text = $"[{DateTime.Now:O}] {tag}{Environment.NewLine}{ex}{Environment.NewLine}";
                File.WriteAllText(file, text);
            }
            catch
            {
                // 로깅 실패는 조용히 넘어갑니다.
            }
        }
    }
}
