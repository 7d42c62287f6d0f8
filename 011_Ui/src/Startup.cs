/*
 * Shows a ProgressWindow on its own STA thread before the main WPF application is built. Main
 * waits on startedSignal, so the window is visible before application initialization starts.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Ui;

public sealed class Startup
{
    public static ManualResetEvent startedSignal;
    public static Thread uiThread;
    public static ProgressWindow mainWindow;

    public Startup()
    {
    }

    [STAThread]
    public static void Main()
    {
        startedSignal = new ManualResetEvent(false);
        uiThread = new Thread(new ThreadStart(RunProgressWindow));
        uiThread.SetApartmentState(ApartmentState.STA);
        // A background thread does not keep the process alive once the main application exits.
        uiThread.IsBackground = true;
        uiThread.Name = StringDecoder.Resolve(-973173030);
        uiThread.Start();
        startedSignal.WaitOne();

        ZallavoApplication application = new ZallavoApplication();
        application.InitializeComponent();
        application.Run();
    }

    private static void RunProgressWindow()
    {
        mainWindow = new ProgressWindow();
        mainWindow.Show();
        startedSignal.Set();
        // Pumps this thread's messages so the progress window stays responsive.
        Dispatcher.Run();
    }
}
