/*
 * Enforces a single running instance per session and starts the app controller in that instance. A
 * named mutex tells whether this process is first. A later process only signals a shared
 * auto-reset event and shuts down. The first process starts the controller and then waits on that
 * event on the thread pool, opening the dashboard each time the event is signalled. Exception
 * hooks log failures from the dispatcher, the AppDomain and unobserved tasks. OnExit stops the
 * wait before disposing the controller and the handles.
 */
using System.Threading;
using System.Windows;
using NetSpeedMonitor.App.Services;
using NetSpeedMonitor.Core.Diagnostics;

namespace NetSpeedMonitor.App;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// The Local\ prefix scopes both kernel object names to the current logon session, so only
    /// instances in that session see each other.
    /// </summary>
    private const string MutexName = @"Local\NetSpeedMonitor.SingleInstance";
    private const string ShowEventName = @"Local\NetSpeedMonitor.ShowDashboard";

    private Mutex? _mutex;
    private EventWaitHandle? _showEvent;
    private RegisteredWaitHandle? _registered;
    private AppController? _controller;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Pin the UI language to English so dates and numbers are formatted the same way regardless of
        // the Windows locale.
        FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage("en-US")));

        DispatcherUnhandledException += (_, args) =>
        {
            Logger.Error("Unhandled UI exception", args.Exception);
            // Marking the exception handled keeps the dispatcher running, so a UI error is logged
            // instead of closing the app.
            args.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            Logger.Error("Unhandled exception", args.ExceptionObject as Exception);
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Logger.Error("Unobserved task exception", args.Exception);
            // SetObserved stops the unobserved task exception from being escalated any further.
            args.SetObserved();
        };

        // The mutex is requested as initially owned; firstInstance is true only when this call
        // created it, and only then does this thread own it.
        _mutex = new Mutex(true, MutexName, out bool firstInstance);
        // This opens the event if the first instance already created it, so both processes share
        // one handle; auto-reset means each Set wakes the wait once.
        _showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, ShowEventName);

        if (!firstInstance)
        {
            try
            {
                // This permits any process to take the foreground, so the running instance can
                // bring its dashboard to the front when signalled.
                Native.AllowSetForegroundWindow(Native.ASFW_ANY);
                _showEvent.Set();
            }
            catch
            {
                // best effort
            }
            // OnExit still runs for this process, and its ReleaseMutex throws because this thread
            // does not own the mutex; the empty catch there absorbs that.
            Shutdown();
            return;
        }

        try
        {
            _controller = new AppController();
            // The controller is started before the wait is registered, so a show request never
            // arrives before there is a controller to handle it.
            _controller.Start();

            // The first instance waits for a "show dashboard" request raised by later instances.
            _registered = ThreadPool.RegisterWaitForSingleObject(
                _showEvent,
                (_, _) => _controller?.ShowDashboard(),
                null,
                -1,
                false);
        }
        catch (Exception ex)
        {
            Logger.Error("Startup failed", ex);
            MessageBox.Show(ex.Message, "NetSpeed Monitor", MessageBoxButton.OK, MessageBoxImage.Error);
            // Exit code 1 marks a failed start; OnExit still disposes whatever was created.
            Shutdown(1);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Unregistering first stops the thread-pool callback before the controller and the event
        // it waits on are disposed.
        _registered?.Unregister(null);
        _controller?.Dispose();
        try { _mutex?.ReleaseMutex(); } catch { }
        _mutex?.Dispose();
        _showEvent?.Dispose();
        base.OnExit(e);
    }
}
