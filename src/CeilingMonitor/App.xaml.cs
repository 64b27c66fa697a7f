/*
 * Starts the program: registers the dialog services with the service locator, builds the main
 * window and its view model, and starts a one-second dispatcher timer that advances every room's
 * counting. A close request from the view model closes the window. The window stays open when the
 * view model's save check returns true.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CeilingMonitor.ViewModel;
using MVVM_Dialogs.Service;
using MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse;
using MVVM_Dialogs.Service.FrameworkDialogs.OpenFile;
using MVVM_Dialogs.WindowViewModelMapping;

namespace CeilingMonitor
{
    /// <summary>
    /// Registers the dialog services, joins the main window to its view model and drives every
    /// room's one-second count.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created once per application; other classes reach it through App.Current.
        /// </summary>
        readonly CeilingMonitorSettings cmSettings = new CeilingMonitorSettings();
        DispatcherTimer secondTimer;

        public CeilingMonitorSettings CMSettings
        {
            get { return cmSettings; }
        }

        /// <summary>
        /// The most rooms the options editor lets the user add.
        /// </summary>
        public int MaxRooms
        {
            get { return 8; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The locator hands out this single DialogService on every request, while the file and
            // folder dialogs get a new view model each time.
            DialogService dialogService = new DialogService(new WindowViewModelMappings());
            ServiceLocator.Register<IDialogService>(() => dialogService);
            ServiceLocator.Register<IOpenFileDialog>(() => new OpenFileDialogViewModel());
            ServiceLocator.Register<IFolderBrowserDialog>(() => new FolderBrowserDialogViewModel());

            MainWindowViewModel viewModel = new MainWindowViewModel();
            MainWindow window = new MainWindow();
            window.DataContext = viewModel;
            dialogService.Register(window);

            viewModel.RequestClose += delegate { window.Close(); };
            // Cancel takes the returned value directly, so SaveAllPatientFilesBeforeClosing
            // returning true keeps the window open.
            window.Closing += (sender, args) => args.Cancel = viewModel.SaveAllPatientFilesBeforeClosing();

            // A DispatcherTimer ticks on the UI thread, so OneSecondElapsed and the property
            // changes it raises reach the bindings without marshalling.
            secondTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            secondTimer.Tick += delegate
            {
                foreach (RoomViewModel room in viewModel.Rooms)
                {
                    room.PatientRoom.OneSecondElapsed();
                }
            };
            secondTimer.Start();

            window.Show();

            // Runs only after the window is shown, and only when the settings ask for the check at
            // startup.
            if (CMSettings.ShowConfigChecker)
                viewModel.CheckBackgrounds.Execute(null);
        }
    }
}
