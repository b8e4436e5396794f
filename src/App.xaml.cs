/*
 * Sets up process-wide logging of unhandled exceptions at startup. A Serilog logger, configured
 * from app settings, is shared by three handlers: one for the AppDomain, one for the WPF
 * dispatcher and one for unobserved tasks. Each handler routes its exception to one logging
 * method, which tags the entry with the assembly name and version.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Reflection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace VallaLia;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private static readonly Logger _log = new LoggerConfiguration()
        .ReadFrom.AppSettings()
        .CreateLogger();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SetupExceptionHandling();
    }

    private void SetupExceptionHandling()
    {
        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

        DispatcherUnhandledException += (s, e) =>
        {
            LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of letting it terminate.
            e.Handled = true;
        };

        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
            // SetObserved stops the unobserved task exception from escalating any further.
            e.SetObserved();
        };
    }

    private void LogUnhandledException(Exception exception, string source)
    {
        // The source-tagged message is used only if reading the assembly name throws; on success
        // the message names the assembly and version but not the source.
        string message = $"Unhandled exception ({source})";
        try
        {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            message = string.Format("Unhandled exception in {0} v{1}", assemblyName.Name, assemblyName.Version);
        }
        catch (Exception ex)
        {
            _log.Error(ex, "Exception in LogUnhandledException");
        }
        finally
        {
            // The finally block logs the original exception whether or not building the message
            // failed.
            _log.Error(exception, message);
        }
    }
}
