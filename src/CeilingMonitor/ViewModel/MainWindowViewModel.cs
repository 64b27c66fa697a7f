/*
 * Drives the main window: it builds one RoomViewModel per room in the application settings, tracks
 * the selected room, and exposes lazily created RelayCommands for patient files, options, help,
 * background checks and closing. Patient commands first save the selected room's unsaved patient,
 * then swap patients through modal dialogs from the dialog service. The parameterless constructor
 * creates a PelnerenSerialCommsHandler with UpdateRoom as its callback and gives it the ratemeter
 * IDs of the same rooms. UpdateRoom parses each packet and writes faults and counts into the Room
 * with the matching ratemeter ID. When the options editor changes the room list, the rooms
 * collection, the selection and the handler's ID list are rebuilt together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;


using MVVM_Dialogs.Service;
using MVVM_Dialogs.Service.FrameworkDialogs.OpenFile;


using CeilingMonitor.Model;
using System.IO;
using System.IO.Ports;

using MVVM_Dialogs;
using System.CodeDom.Compiler;
using System.Windows.Threading;
using IxnoLio;




namespace CeilingMonitor.ViewModel
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {

        #region Private Member Variables


        private const string ImagesPath = "pack://application:,,,/Images/";

        /// <summary>
        /// Shows every modal editor and warning here except the close confirmation in
        /// SaveAllPatientFilesBeforeClosing, which calls MessageBox.Show directly.
        /// </summary>
        private readonly IDialogService dialogService;
        /// <summary>
        /// Called once per open-file action. The parameterless constructor's factory resolves
        /// IOpenFileDialog from the ServiceLocator on each call.
        /// </summary>
        private readonly Func<IOpenFileDialog> openFileDialogFactory;

        /// <summary>
        /// Created only in the parameterless constructor. Its RequiredIDList must be reset whenever
        /// the rooms collection is rebuilt, so that it matches the new rooms.
        /// </summary>
        PelnerenSerialCommsHandler serialCommsHandler;


        /// <summary>
        /// One instance serves every packet: UpdateRoom assigns ReceivedString and then reads the
        /// parsed fields, which describe the string assigned last.
        /// </summary>
        PelnerenEnhancedProtocolParser parser = new PelnerenEnhancedProtocolParser();

        /// <summary>
        /// Bound to the view. CreateRoomViewModelCollection clears and refills this same instance
        /// instead of replacing it, so bindings to Rooms stay attached.
        /// </summary>
        ObservableCollection<RoomViewModel> rooms = new ObservableCollection<RoomViewModel>();

        /// <summary>
        /// Null when no room is configured. The execute and CanExecute methods that use it check
        /// for null first.
        /// </summary>
        RoomViewModel currentRoomViewModel;

        /// <summary>
        /// Backing fields for the command properties below. Each is filled on the property's first
        /// get and then reused.
        /// </summary>
        ICommand createPatientDetailsCommand;
        ICommand patientMenuItemCommand;
        ICommand editPatientDetailsCommand;
        ICommand openPatientDetailsCommand;
        ICommand closePatientDetailsCommand;
        ICommand resumePatientDetailsCommand;
        ICommand setupMenuItemCommand;
        ICommand lockOptionsCommand;
        ICommand optionsEdit;
        ICommand helpCommand;
        ICommand _closeCommand;
        ICommand _checkBackgrounds;



        #endregion


        /// <summary>
        /// The chained constructor stores the dialog services first. The body then builds the
        /// rooms, selects the first one and creates the serial handler. The rooms are built before
        /// the handler, so UpdateRoom has rooms to search as soon as the handler exists.
        /// </summary>
        public MainWindowViewModel()
            : this(ServiceLocator.Resolve<IDialogService>(),
                new Func<IOpenFileDialog>(() => ServiceLocator.Resolve<IOpenFileDialog>()))
        {
               CreateRoomViewModelCollection();

            SelectFirstRoomInCollection();


            serialCommsHandler = new PelnerenSerialCommsHandler(UpdateRoom);

            // The list is built from the same settings RoomsList as the rooms, in the same order.
            // Each configured ratemeter ID therefore has a room that can receive its readings.
            serialCommsHandler.RequiredIDList = CreateIDList();

            // Automatically lock the option settings after the application is opened so that the user password needs to be entered
            OptionSettingsLocked = ((App)(App.Current)).CMSettings.RequirePassword;

            // Check if any rooms have valid settings for a background file
            UpdateRoomBackgroundStatus();


            
           
        }


        /// <summary>
        /// Only stores the injected services. It builds no rooms, selects nothing and creates no
        /// serial handler; the parameterless constructor does those after chaining here.
        /// </summary>
        public MainWindowViewModel(IDialogService dialogService,
                               Func<IOpenFileDialog> openFileDialogFactory)
        {
            this.dialogService = dialogService;
            this.openFileDialogFactory = openFileDialogFactory;           
        }

        #region Public Properties


        public ObservableCollection<RoomViewModel> Rooms
        {
            get
            {
                return rooms;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, including one that leaves the
        /// value unchanged.
        /// </summary>
        public RoomViewModel CurrentRoomViewModel
        {
            get
            {
                return currentRoomViewModel;
            }

            set
            {
                currentRoomViewModel = value;
                OnPropertyChanged("CurrentRoomViewModel");
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged. The constructor sets it from RequirePassword,
        /// LockOptionsCommand sets it to true, and only a password dialog returning true in
        /// OptionsEdit_Executed clears it.
        /// </summary>
        public bool OptionSettingsLocked { get; private set; }

        #endregion

        #region Images


        public string TrefoilSource
        {
            get
            {
                return ImagesPath + "icon_trefoil.bmp";
            }
        }


        public string PatientSource
        {
            get
            {
                return ImagesPath + "icon_patient.bmp";
            }
        }

        public string RecordSource
        {
            get
            {
                return ImagesPath + "icon_ledgreen.bmp";
            }
        }


        public string StopSource
        {
            get
            {
                return ImagesPath + "icon_stop2.bmp";
            }
        }

        public string OptionsSource
        {
            get
            {
                return ImagesPath + "icon_options.bmp";
            }
        }

        public string LoadSource
        {
            get
            {
                return ImagesPath + "icon_load.bmp";
            }
        }

        public string DeleteSource
        {
            get
            {
                return ImagesPath + "icon_cross.bmp";
            }
        }

        public string CloseSource
        {
            get
            {
                return ImagesPath + "icon_close.bmp";
            }
        }

        public string LockSource
        {
            get
            {
                return ImagesPath + "icon_lock.bmp";
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command property returns one cached RelayCommand, built on first access from an
        /// execute lambda and a CanExecute lambda. The setter replaces the cached command outright.
        /// </summary>
        public ICommand CreatePatientDetailsCommand
        {
            get
            {
                if (createPatientDetailsCommand == null)
                {
                    createPatientDetailsCommand = new RelayCommand(
                        param => this.CreatePatientDetails_Executed(),
                        param => this.CreatePatientDetails_CanExecute()
                        );
                }
                return createPatientDetailsCommand;
            }
            set
            {
                createPatientDetailsCommand = value;
            }
        }

        #region PatientMenuItemCommand

        /// <summary>
        /// PatientMenuItemCommand_Execute does nothing, so this command's whole effect comes from
        /// its CanExecute rule.
        /// </summary>
        public ICommand PatientMenuItemCommand
        {
            get
            {
                if (patientMenuItemCommand == null)
                {
                    patientMenuItemCommand = new RelayCommand(
                        param => this.PatientMenuItemCommand_Execute(),
                        param => this.PatientMenuItemCommand_CanExecute()
                        );
                }
                return patientMenuItemCommand;
            }
            set
            {
                patientMenuItemCommand = value;
            }
        }

        #endregion

        public ICommand EditPatientDetailsCommand
        {
            get
            {
                if (editPatientDetailsCommand == null)
                {
                    editPatientDetailsCommand = new RelayCommand(
                        param => this.EditPatientDetails_Executed(),
                        param => this.EditPatientDetails_CanExecute()
                        );
                }
                return editPatientDetailsCommand;
            }
            set
            {
                editPatientDetailsCommand = value;
            }
        }


        public ICommand OpenPatientDetailsCommand
        {
            get
            {
                if (openPatientDetailsCommand == null)
                {
                    openPatientDetailsCommand = new RelayCommand(
                        param => this.OpenPatientDetails_Executed(),
                        param => this.OpenPatientDetails_CanExecute()
                        );
                }
                return openPatientDetailsCommand;
            }
            set
            {
                openPatientDetailsCommand = value;
            }
        }


        public ICommand ClosePatientDetailsCommand
        {
            get
            {
                if (closePatientDetailsCommand == null)
                {
                    closePatientDetailsCommand = new RelayCommand(
                        param => this.ClosePatientDetails_Executed(),
                        param => this.ClosePatientDetails_CanExecute()
                        );
                }
                return closePatientDetailsCommand;
            }
            set
            {
                closePatientDetailsCommand = value;
            }
        }

        public ICommand ResumePatientDetailsCommand
        {
            get
            {
                if (resumePatientDetailsCommand == null)
                {
                    resumePatientDetailsCommand = new RelayCommand(
                        param => this.ResumePatientDetails_Executed(),
                        param => this.ResumePatientDetails_CanExecute()
                        );
                }
                return resumePatientDetailsCommand;
            }
            set
            {
                resumePatientDetailsCommand = value;
            }
        }

        #region SetupMenuItemCommand

        public ICommand SetupMenuItemCommand
        {
            get
            {
                if (setupMenuItemCommand == null)
                {
                    setupMenuItemCommand = new RelayCommand(
                        param => this.SetupMenuItemCommand_Execute(),
                        param => this.SetupMenuItemCommand_CanExecute()
                        );
                }
                return setupMenuItemCommand;
            }
            set
            {
                setupMenuItemCommand = value;
            }
        }

        #endregion

        public ICommand LockOptionsCommand
        {
            get
            {
                if (lockOptionsCommand == null)
                {
                    lockOptionsCommand = new RelayCommand(
                        param => this.LockOptionsCommand_Execute(),
                        param => this.LockOptionsCommand_CanExecute()
                        );
                }
                return lockOptionsCommand;
            }
            set
            {
                lockOptionsCommand = value;
            }
        }

        public ICommand OptionsEdit
        {
            get
            {
                if (optionsEdit == null)
                {
                    optionsEdit = new RelayCommand(
                        param => this.OptionsEdit_Executed(),
                        param => this.OptionsEdit_CanExecute()
                        );
                }
                return optionsEdit;
            }
            set
            {
                optionsEdit = value;
            }
        }


        /// <summary>
        /// Built with an execute delegate only, as are CloseCommand and CheckBackgrounds below.
        /// Unlike the patient commands, those two have no setter.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    helpCommand = new RelayCommand(
                        param => this.Help_Execute()
                        );
                }
                return helpCommand;
            }
            set
            {
                helpCommand = value;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    // Raises RequestClose for whatever the view has subscribed to it.
                    _closeCommand = new RelayCommand(
                        param => this.OnRequestClose()
                        );
                }
                return _closeCommand;
            }
        }

        public ICommand CheckBackgrounds
        {
            get
            {
                if (_checkBackgrounds == null)
                {
                    _checkBackgrounds = new RelayCommand(
                        param => this.CheckBackgrounds_Execute()
                        );
                }
                return _checkBackgrounds;
            }
        }



        #endregion

        #region Command Methods


        /// <summary>
        /// Creates a blank Patient and edits it in a modal dialog. Only a true result makes it the
        /// room's current patient and writes it with SavePatientFile. Saving the dirty patient
        /// first keeps the previous patient's edits from being lost when CurrentPatient is
        /// replaced. On cancel the old patient stays.
        /// </summary>
        private void CreatePatientDetails_Executed()
        {
            if (CurrentRoomViewModel == null)
                return;

            // Before creating a new patient we want to make sure the current patient details are saved.
            currentRoomViewModel.SaveDirtyPatientFile();
            
            Patient patient = new Patient();

            // Pass false as we want to create a new patient
            PatientDetailsEditorViewModel patientDetailsEditorView = new PatientDetailsEditorViewModel(patient, false);

            bool? saveResult = dialogService.ShowDialog<View.PatientDetailsEditor>(this, patientDetailsEditorView);

            // ShowDialog returns null, false or true. Only true counts as OK; null and false both
            // leave the room unchanged.
            if (saveResult.HasValue  &&  saveResult == true)
            {
                CurrentRoomViewModel.PatientRoom.CurrentPatient = patient;
                CurrentRoomViewModel.SavePatientFile();
            }
            
        }

        private bool CreatePatientDetails_CanExecute()
        {
            return CurrentRoomViewModel != null;
        }

        

        /// <summary>
        /// Edits the object returned by ShallowCopy, not the room's current patient. The room's
        /// patient is replaced by that object only when the dialog returns true, so cancelling
        /// leaves the current patient as it was.
        /// </summary>
        private void EditPatientDetails_Executed()
        {
           

            
            if (CurrentRoomViewModel == null)
                return;

            // Before editing a patient we want to make sure the current patient details are saved.
            currentRoomViewModel.SaveDirtyPatientFile();


            
            // Requires CurrentPatient to be non-null, which EditPatientDetails_CanExecute checks
            // before the command is enabled.
            Patient patient = CurrentRoomViewModel.PatientRoom.CurrentPatient.ShallowCopy();


            // Pass true as we want to edit existing patient
            PatientDetailsEditorViewModel patientDetailsEditorView = new PatientDetailsEditorViewModel(patient, true);

            bool? saveResult = dialogService.ShowDialog<View.PatientDetailsEditor>(this, patientDetailsEditorView);

            if (saveResult.HasValue && saveResult == true)
            {
                // Flags the edited patient as dirty before the SaveDirtyPatientFile call below
                // writes it.
                patient.IsNotesDirty = true;

                CurrentRoomViewModel.PatientRoom.CurrentPatient = patient;
                CurrentRoomViewModel.SaveDirtyPatientFile();
            }


        }

        private bool EditPatientDetails_CanExecute()
        {
            return CurrentRoomViewModel != null && CurrentRoomViewModel.PatientRoom.CurrentPatient != null;
        }

        /// <summary>
        /// Lets the user pick a CSV file, starting in the configured patient folder. On OK the
        /// room's patient is cleared before the duplicate check. Clearing also stops the room from
        /// matching its own LastPatientFilePath, so reopening the file this room just had is
        /// allowed. If the file is refused because another room holds it, this room is left with no
        /// patient.
        /// </summary>
        private void OpenPatientDetails_Executed()
        {
            if (CurrentRoomViewModel == null)
                return;

            // Before opening a new patient we want to make sure the current patient details are saved.
            currentRoomViewModel.SaveDirtyPatientFile();

            var dlg = openFileDialogFactory();
            dlg.DefaultExt = ".csv";
            dlg.Filter = "Patient Files (.csv)|*.csv";
            dlg.InitialDirectory = ((App)(App.Current)).CMSettings.PatientFileFolderPath;
            dlg.Title = "Open a Patient File";

            // Any result other than OK, such as cancelling, does nothing further, and the patient
            // loaded before stays in place.
            var result = dialogService.ShowOpenFileDialog(this, dlg);

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Clear the current patient otheriwse the patient is automatically saved back to original location as
                // ShouldBeDisplayingPatientView is true (unless the it is not possible to save the patient file or if
                // another room already has a patient file open)
                CurrentRoomViewModel.PatientRoom.CurrentPatient = null;

                // Prevent the user opening the same file twice
                bool isPatientFileAlreadyOpen = IsPatientFileAlreadyOpenInAnotherRoom(dlg.FileName);

                if (!isPatientFileAlreadyOpen)
                {
                    CurrentRoomViewModel.LoadPatientCsvFile(dlg.FileName);
                }
                else
                {
                    dialogService.ShowMessageBox(this, String.Format("The patient file: '{0}' is already open in another room !", dlg.FileName), "Patient file already open", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                
            }
        }


        /// <summary>
        /// Scans every room, including the selected one. A room counts only if its
        /// LastPatientFilePath equals filename exactly and it still has a patient loaded. The ==
        /// test is ordinal and case-sensitive, so "C:\p\a.csv" and "c:\p\a.csv" count as different
        /// files.
        /// </summary>
        private bool IsPatientFileAlreadyOpenInAnotherRoom(string filename)
        {
            // Check if the specified patient file is already open in a different room
            foreach (RoomViewModel room in this.rooms)
            {
                // Rooms whose PatientRoom is null are skipped.
                if (room.PatientRoom != null)
                {
                    if (room.PatientRoom.LastPatientFilePath == filename && room.PatientRoom.CurrentPatient != null)
                    {
                        return true;
                    }
                }
            }

            return false;

        }


        private bool OpenPatientDetails_CanExecute()
        {
            return CurrentRoomViewModel != null;
        }



        /// <summary>
        /// Saves unsaved changes, then unloads the patient. This method does not itself clear
        /// LastPatientFilePath, which ResumePatientDetails reads to reload the file.
        /// </summary>
        private void ClosePatientDetails_Executed()
        {
            if (CurrentRoomViewModel == null)
                return;

            {
                // Make sure the current patient is saved
                currentRoomViewModel.SaveDirtyPatientFile();

                CurrentRoomViewModel.PatientRoom.CurrentPatient = null;
            }
        }

        private bool ClosePatientDetails_CanExecute()
        {
            return CurrentRoomViewModel != null && CurrentRoomViewModel.PatientRoom.CurrentPatient != null;
        }


        /// <summary>
        /// Reloads the room's last patient file from disk with a new PatientCSVFileHandler, unless
        /// another room has that path open. Unlike the open command, it does not save the dirty
        /// patient first or clear the current patient before the duplicate check.
        /// </summary>
        private void ResumePatientDetails_Executed()
        {
            if (CurrentRoomViewModel == null)
                return;

            if (!String.IsNullOrEmpty(CurrentRoomViewModel.PatientRoom.LastPatientFilePath))
            {
                bool isPatientFileAlreadyOpen = IsPatientFileAlreadyOpenInAnotherRoom(CurrentRoomViewModel.PatientRoom.LastPatientFilePath);

                if (!isPatientFileAlreadyOpen)
                {

                    PatientCSVFileHandler patientCSVFileHandler = new PatientCSVFileHandler();

                    Patient patient = patientCSVFileHandler.LoadPatientCsvFile(CurrentRoomViewModel.PatientRoom.LastPatientFilePath);

                    // A null result from the loader leaves the room's current patient unchanged.
                    if (patient != null)
                    {
                        CurrentRoomViewModel.PatientRoom.CurrentPatient = patient;
                    }
                }
                else
                {
                    dialogService.ShowMessageBox(this, String.Format("The patient file: '{0}' is already open in another room !", CurrentRoomViewModel.PatientRoom.LastPatientFilePath), "Patient file already open", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private bool ResumePatientDetails_CanExecute()
        {
            return CurrentRoomViewModel != null && !String.IsNullOrEmpty(CurrentRoomViewModel.PatientRoom.LastPatientFilePath);
        }



        private void PatientMenuItemCommand_Execute()
        {
        }

        /// <summary>
        /// Enabled when no room is selected, or when the selected room is not accumulating counts.
        /// While counts accumulate, the patient menu is disabled.
        /// </summary>
        private bool PatientMenuItemCommand_CanExecute()
        {
            return currentRoomViewModel == null || !currentRoomViewModel.PatientRoom.IsCountAccumulationEnabled;
        }


        private void SetupMenuItemCommand_Execute()
        {
        }

        private bool SetupMenuItemCommand_CanExecute()
        {
            // && binds tighter than ||, so this reads: no room, or (not accumulating and
            // background panel hidden). A selected room that is accumulating gives false. An idle
            // room with its background panel shown also gives false.
            return currentRoomViewModel == null || 
                !currentRoomViewModel.PatientRoom.IsCountAccumulationEnabled &&
                !currentRoomViewModel.ShowBackgroundPanel
                ;
        }

        private void LockOptionsCommand_Execute()
        {
            // Locking goes one way here. Unlocking happens only in OptionsEdit_Executed, after the
            // password dialog returns true.
            OptionSettingsLocked = true;
        }

        private bool LockOptionsCommand_CanExecute()
        {
            // Disabled while already locked.
            return OptionSettingsLocked == false;
        }

        //
        // Options menu has been selected by user
        //

        private void OptionsEdit_Executed()
        {
            // The flow is: a password dialog if locked, then the options editor, then save or
            // reload. This variable holds the password dialog's result first and is then
            // overwritten with the editor's.
            bool? saveResult;

            // Check if the option settings are locked - if so need to configure this as a password group and ask for
            // password before opening option dialog
            if (OptionSettingsLocked)
            {
                // A new password view model is made on each attempt. A true result unlocks the
                // options until LockOptionsCommand runs again.
                OptionsPasswordViewModel optionsPasswordViewModel = new OptionsPasswordViewModel();

                saveResult = dialogService.ShowDialog<View.OptionsPasswordView>(this, optionsPasswordViewModel);

                if (saveResult.HasValue && saveResult == true)
                {
                    OptionSettingsLocked = false;
                }
            }

            // If option settings still locked after password validation exit
            if (OptionSettingsLocked)
                return;

            // Create an options editor view model that has a none-shallow copy of the current option settings
            OptionsEditorViewModel optionsEditorViewModel = new OptionsEditorViewModel();

            // Pop up a window so the user can edit the options
            saveResult = dialogService.ShowDialog<View.OptionsEditorView>(this, optionsEditorViewModel);


            // On OK the settings are saved and the rooms are rebuilt only when the room list is
            // dirty. Background status is refreshed on every OK, whether or not the room list
            // changed.
            if (saveResult.HasValue && saveResult == true)
            {
                // The user has pressed OK so save the option settings

                ((App)(App.Current)).CMSettings.Save();

                // The user may have changed the mapping between the rooms and the Ratemeters or changed the number of rooms. In this case we need to
                // recreate the rooms collection so the display reflects the correct mapping as stored in: ((App)(App.Current)).CMSettings._roomsList
                // Rooms are rebuilt only when the room list changed, because rebuilding resets the
                // selection to the first room and replaces every room view model.
                if (optionsEditorViewModel.IsDirtyRoomsList)
                {
                    // The selection must follow the rebuild. Clearing the collection does not
                    // touch currentRoomViewModel, so it would still point at a room view model
                    // that is no longer in Rooms.
                    CreateRoomViewModelCollection();
                    SelectFirstRoomInCollection();

                    // Gives the handler the IDs of the newly saved room list, in the same order as
                    // the rebuilt rooms.
                    serialCommsHandler.RequiredIDList = CreateIDList();
                }
                UpdateRoomBackgroundStatus();
            }
            else
            {
                // This will get the last saved settings from storage - in case the user changed settings in the modal dialog and has 
                // pressed cancel

                ((App)(App.Current)).CMSettings.Reload();
            }

        }


        private bool OptionsEdit_CanExecute()
        {
            // Same rule as SetupMenuItemCommand_CanExecute: no room is selected, or the selected
            // room is neither accumulating counts nor showing its background panel.
            return currentRoomViewModel == null || 
                !currentRoomViewModel.PatientRoom.IsCountAccumulationEnabled && 
                !CurrentRoomViewModel.ShowBackgroundPanel
                ;

        }

        private void Help_Execute()
        {

            HelpViewModel helpViewModel = new HelpViewModel();

            // The dialog result is ignored, since help changes nothing.
            dialogService.ShowDialog<View.HelpView>(this, helpViewModel);


        }

        private void CheckBackgrounds_Execute()
        {
            // Refresh the background status of every room before showing the checker
            UpdateRoomBackgroundStatus();

            // Receives the live Rooms collection itself, after every room's background status has
            // been refreshed.
            BackgroundCheckerViewModel backgroundCheckerViewModel = new BackgroundCheckerViewModel(Rooms);

            dialogService.ShowDialog<View.BackgroundCheckerView>(this, backgroundCheckerViewModel);
        }

        #endregion

        #region Window Requests To Close

        public event EventHandler RequestClose;

        private void OnRequestClose()
        {
            // Copying the delegate to a local before the null test means a handler removed between
            // the test and the call cannot cause a NullReferenceException. OnPropertyChanged below
            // uses the same pattern.
            var handler = RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Property Changed Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler temp = this.PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Serial Port Communication Methods


          
        /// <summary>
        /// Pushes each room's PatientRoom.CurrentBackgroundDetails into its CurrentBGStatus. It
        /// runs at startup, after OK in the options editor, and before the background checker
        /// opens.
        /// </summary>
        private void UpdateRoomBackgroundStatus()
        {
            foreach (RoomViewModel r in this.Rooms)
            {
                r.CurrentBGStatus.UpdateStatus(r.PatientRoom.CurrentBackgroundDetails);
            }
        }


        /// <summary>
        /// Leaves CurrentRoomViewModel unchanged when the collection is empty.
        /// </summary>
        private void SelectFirstRoomInCollection()
        {
            if (rooms.Count > 0)
            {
                CurrentRoomViewModel = rooms[0];

            }
        }

        /// <summary>
        /// Refills the bound collection with one RoomViewModel per settings Room, in settings
        /// order, each constructed with this view model and its Room. It changes neither the
        /// selection nor the serial ID list; callers update both.
        /// </summary>
        public void CreateRoomViewModelCollection()
        {

            rooms.Clear();

            foreach (Room r in ((App)(App.Current)).CMSettings.RoomsList)
            {

                rooms.Add(new RoomViewModel(this, r));

            }





        }

        /// <summary>
        /// Casts each RatemeterIdNumber to uint, so rooms with IDs 12 and 7 give [12, 7]. A
        /// duplicate ID appears twice. Under the default unchecked context, -1 would become
        /// 4294967295.
        /// </summary>
        private List<uint> CreateIDList()
        {
            List<uint> idList = new List<uint>();

            foreach (Room r in ((App)(App.Current)).CMSettings.RoomsList)
            {
                idList.Add((uint)r.RatemeterIdNumber);
            }

            return idList;

        }

        /// <summary>
        /// Returns the Room of the first room view model whose RatemeterIdNumber equals the ID, or
        /// null if none does. If two rooms share an ID, only the first receives readings.
        /// </summary>
        public Room GetRoomFromRatemeterID(uint ratemeterID)
        {
            RoomViewModel room = Rooms.FirstOrDefault(rvm => rvm.PatientRoom.RatemeterIdNumber == ratemeterID);

            if (room != null)
                return room.PatientRoom;
            else
                return null;  // this should never happen

        }

        //
        // Saves any unsaved patient files to disk
        // Returns: false if no errors occur, or if a save fails and the user confirms closing anyway
        //          true if a save fails and the user chooses not to close the application
        //
        public bool SaveAllPatientFilesBeforeClosing()
        {

            // The text is only built on the error path below.
            StringBuilder sb = new StringBuilder();

            bool saveError = false;

            // Save any patient files associated with each room - overides default lock out behaviour
            foreach (RoomViewModel room in rooms)
            {
                // A save is attempted for every room, even after an earlier failure, so one
                // unwritable file does not stop the others from being written.
                if (room.SavePatientFile() == false)
                {
                    saveError = true;
                }

            }

            // False means the close may go ahead. It is returned at once when all saves succeeded.
            if (saveError == false)
                return false;
            else
            {

                sb.AppendLine("There was a problem saving the patient file(s)\n");
                sb.AppendLine("This may be because a patient file is already open in another application or that the patient files folder does not have write permission.\n");
                sb.AppendLine("Click Yes to PROCEED with closing the application");

                // Pop up message to user asking them to confirm
                MessageBoxResult result = MessageBox.Show(sb.ToString(),
                      "Are you sure you wish to close the application ?",
                      MessageBoxButton.YesNo,
                      MessageBoxImage.Question);


                // Only an explicit No keeps the application open; Yes returns false and lets it
                // close.
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Serial handler callback. Null packets and packets flagged ConsecutiveNoReplyAlarm are
        /// ignored, and strings the parser marks invalid are dropped without any change. This
        /// method sets CommunicationsFailure only to false, and only on a valid packet.
        /// </summary>
        public void UpdateRoom(CommPacket commPacket)
        {
            if (commPacket == null)
                return;
            
            if (commPacket.ConsecutiveNoReplyAlarm == false)
            {

                // Assigned before IsValid and the fields below are read, because those describe
                // the string assigned last.
                parser.ReceivedString = commPacket.ReceivedString;

                if (parser.IsValid)
                {
                    // IDs are compared after conversion to long. A negative RatemeterIdNumber
                    // therefore never matches the unsigned serial number.
                    Room r = GetRoomFromRatemeterID(parser.UnitSerialNumber);

                    if (r == null)
                        return; // We have no room for this ID - this should never happen

                    r.NVRFail = parser.NVRFault;
                    r.HVFail = parser.HighVoltageFault;
                    r.LowBattery = parser.BatteryFault;

                    // Flags a mismatch whenever the packet's deadtime-corrected state differs from
                    // the expected setting. For example, expected true and received false gives a
                    // mismatch; the next packet that agrees clears it.
                    if (parser.IsDeadtimeCorrected != ((App)(App.Current)).CMSettings.ExpectReceivedReadingsToBeDeadtimeCorrected)
                    {
                        r.DeadtimeSettingMismatch = true;
                    }
                    else
                    {
                        r.DeadtimeSettingMismatch = false;
                    }

                    r.Overrange = parser.Overrange_Gross;
                    r.CommunicationsFailure = false;

                    r.CommsSource = commPacket.Source;
                    
                    // RatemeterError is read after this packet's fault and overrange flags have
                    // been assigned. When it is true, the previous LastRatemeterCount is kept.
                    if (r.RatemeterError == false)
                    {
                        r.LastRatemeterCount = (int)parser.TrueGrossCount;
                    }

            
                }
            }
                
        }

        #endregion

        
    }
}
