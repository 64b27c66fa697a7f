using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CeilingMonitor.Model;
using CeilingMonitor.View;
using MVVM_Dialogs.Service;

namespace CeilingMonitor.ViewModel
{
    /// <summary>
    /// View Model to manage displaying and modifying details for one room (measurement location) 
    /// 
    /// Note that each of the display panels (data entry panel, readings panel and chart panel) has its own 
    /// ViewModel class which derives from DialogViewModelBase. These panels pop out over the main window using
    /// the MVVM_Dialogs open source code. The RoomViewModel is the owner for all of these dialogs.
    /// </summary>
    public class RoomViewModel :  DialogViewModelBase, INotifyPropertyChanged
    {
        #region Private attributes

        /// <summary>
        /// Pack URI base for the application's image resources; each icon property below appends a
        /// file name to it.
        /// </summary>
        private const string ImagesPath          = "pack://application:,,,/Images/";
        private readonly IDialogService dialogService;
        private Room room;
        /// <summary>
        /// Created when a reading starts and filled in and stored by CountingCompleted; a cancelled
        /// reading is never stored.
        /// </summary>
        private Reading currentReading;
        /// <summary>
        /// Passed to the dialog service as the owner of every dialog and message box this view
        /// model shows.
        /// </summary>
        private object ownerViewModel;

        private bool showBackgroundPanel;

        /// <summary>
        /// -1 means no reading is selected, which disables the edit and delete commands.
        /// </summary>
        private int  selectedReadingIndex        = -1;
        #endregion

        /// <summary>
        /// ViewModel constructor 
        /// </summary>
        /// <param name="ovm">Owner ViewModel for our dialogs</param>
        /// <param name="aRoom">Room which is managed by this ViewModel</param>
        public RoomViewModel( object ovm, Room aRoom) : this(ServiceLocator.Resolve<IDialogService>())
        {
            // The room must be set before the handler is attached, because
            // AddPatientRoomPropertyHandler subscribes through PatientRoom.
            this.room = aRoom;   
            AddPatientRoomPropertyHandler();
            ownerViewModel = ovm;
        }

        /// <summary>
        /// ViewModel constructor 
        /// </summary>
        /// <param name="ovm">Owner ViewModel for our dialogs</param>
        /// <param name="roomName">Room which is managed by this ViewModel</param>
        public RoomViewModel(object ovm, string roomName, int ratemeterID) : this( ServiceLocator.Resolve<IDialogService>())
        {
            // As above, the room must exist before AddPatientRoomPropertyHandler reads
            // PatientRoom.
            this.room = new Room(roomName,ratemeterID);
            AddPatientRoomPropertyHandler();
            ownerViewModel = ovm;
        }

        /// <summary>
        /// currentBGStatus shows the accepted background; newBGStatus shows the result of the
        /// latest background count until it is accepted.
        /// </summary>
        BackgroundStatusViewModel currentBGStatus = new BackgroundStatusViewModel();
        BackgroundStatusViewModel newBGStatus     = new BackgroundStatusViewModel();

        List<KeyValuePair<DateTime,Double>> chartCounts = new List<KeyValuePair<DateTime,Double>>();

        #region Constructor

        /// <summary>
        /// Constructor to enable it to get an instance of the MVVM_Dialogs DialogService
        /// </summary>
        /// <param name="dialogService">Dialog service object provided by MVVM_Dialogs</param>
        public RoomViewModel(IDialogService dialogService)
        {
            // The other constructors chain to this one, so it runs before the room and owner are
            // set.
            this.dialogService = dialogService;            
        }
        #endregion

        #region Methods to save the patient details out to a file

        /// <summary>
        /// If the patient details have been modified (eg Administrative notes changed), but are not yet 
        /// saved to a file, then the latest details will be saved in a timely fashion.
        /// </summary>
        public void SaveDirtyPatientFile()
        {
            // The dirty flag is cleared only after a successful save, so a failed save is tried
            // again on the next lost focus.
            if (PatientRoom.CurrentPatient != null && PatientRoom.CurrentPatient.IsNotesDirty)
            {
                if (SavePatientFile())
                {
                    PatientRoom.CurrentPatient.IsNotesDirty = false;
                }                
            }
        }


        /// <summary>
        /// Save the current patient details to a file
        /// </summary>
        /// <returns>true if all ok, false if output file could not be created/opened</returns>
        public bool SavePatientFile()
        {
            // With no patient there is nothing to save, and this counts as success so that no
            // error is shown.
            if (PatientRoom.CurrentPatient == null)
            {
                return true;
            }

            PatientCSVFileHandler fileHandler = new PatientCSVFileHandler();
            // The path is rebuilt from the current settings folder on every save, and
            // LastPatientFilePath is updated even if the write then fails.
            PatientRoom.LastPatientFilePath = AssembleSaveCSVFilePath(((App)Application.Current).CMSettings.PatientFileFolderPath, PatientRoom.CurrentPatient);

            // Save CSV format as standard
            bool outputFileCreated = fileHandler.SavePatientCsvFile(PatientRoom.LastPatientFilePath, PatientRoom.CurrentPatient);
            
            if (outputFileCreated == false)
            {
                // Cannot write to the output file - file may be open in another program (eg MS Excel). 
                string errorMessage = String.Format("Cannot save the output file {0} ({1}).\n\nCheck that the output file is not already open in another application and that the patient files folder set in the System Options has write permission.", PatientRoom.LastPatientFilePath, room.RoomName);
                // The error is reported here, so callers only need the return value.
                dialogService.ShowMessageBox(ownerViewModel, errorMessage, "Cannot save output file", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return outputFileCreated;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Show the BG count panel?
        /// </summary>
        public bool ShowBackgroundPanel
        {
            get
            {
                return showBackgroundPanel;
            }
            // The setter is private and raises a change notification; the panel's visibility and
            // several CanExecute checks depend on this flag.
            private set
            {
                showBackgroundPanel = value;
                OnPropertyChanged("ShowBackgroundPanel");
            }             
        }

        /// <summary>
        /// Utility method to assemble the CSV file path used to save the patient details
        /// </summary>
        /// <param name="folderToSaveIn"></param>
        /// <param name="patientDetailsToSave"></param>
        /// <returns></returns>
        public string AssembleSaveCSVFilePath(string folderToSaveIn, Patient patientDetailsToSave)
        {
            // A null patient gives an empty path rather than an exception.
            if (patientDetailsToSave == null)
            {
                return string.Empty;
            }
            // For example, folder "D:\Data" and HospitalID "123" give "D:\Data\123 " followed by
            // the eight-digit administration date and ".csv". The same patient and date always map
            // to one file, so each save overwrites it.
            return String.Format("{0}\\{1} {2}.csv", folderToSaveIn, patientDetailsToSave.HospitalID, patientDetailsToSave.AdministrationDate.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Return the current counting Room
        /// </summary>
        public Room PatientRoom
        {
            get { return room; }
        }

        /// <summary>
        /// The setter raises no change notification; the commands read it only when their
        /// CanExecute is queried.
        /// </summary>
        public int SelectedReadingIndex
        {
            get { return selectedReadingIndex; }
            set { selectedReadingIndex = value; }
        }

        public BackgroundStatusViewModel CurrentBGStatus
        {
            get { return currentBGStatus; }
        }
        
        public BackgroundStatusViewModel NewBGStatus
        {
            get { return this.newBGStatus; }
        }

        public List<KeyValuePair<DateTime, Double>> ChartCounts
        {
            get
            {
                // The getter rebuilds the same list instance on every read, so any reference taken
                // earlier sees the new contents.
                chartCounts.Clear();

                DateTime end = new DateTime(2013, 9, 20, 10, 8, 0);
                chartCounts.Add(new KeyValuePair<DateTime, Double>(end.AddSeconds(-4), 250));
                chartCounts.Add(new KeyValuePair<DateTime, Double>(end.AddSeconds(-3), 210));
                chartCounts.Add(new KeyValuePair<DateTime, Double>(end.AddSeconds(-2), 160));
                chartCounts.Add(new KeyValuePair<DateTime, Double>(end.AddSeconds(-1), 140));
                chartCounts.Add(new KeyValuePair<DateTime, Double>(end.AddSeconds(0), 130));

                return chartCounts;
            }
        }

        /// <summary>
        /// Path to the Excel icon used to export patient details
        /// </summary>
        public string ExcelSource
        { get { return ImagesPath + "icon_excel.bmp"; } }

        /// <summary>
        /// Path to the graph icon
        /// </summary>
        public string GraphSource
        { get { return ImagesPath + "icon_graph.bmp"; } }

        /// <summary>
        /// path to the lamp icon
        /// </summary>
        public string LampSource
        { get { return ImagesPath + "icon_lamp.bmp"; } }
        
        /// <summary>
        /// Path to the optiosn icion
        /// </summary>
        public string OptionsSource
        { get { return ImagesPath + "icon_options.bmp"; } }

        /// <summary>
        /// Path to the delete icon
        /// </summary>
        public string DeleteSource
        { get { return ImagesPath + "icon_delete.bmp"; } }

        #endregion

        #region Commands

        ICommand adminTextboxLostFocusCommand;

        /// <summary>
        /// Return a reference to the AdminTextboxLostFocusCommand_Executed routine to handle events
        /// on the Administration notes textwbox losing focus
        /// </summary>
        public ICommand AdminTextboxLostFocusCommand
        {
            get
            {
                if (this.adminTextboxLostFocusCommand == null)
                {
                    // Commands are created on first read and cached; the setter replaces the
                    // cached instance.
                    this.adminTextboxLostFocusCommand = new RelayCommand(
                        (param) => this.AdminTextboxLostFocusCommand_Executed()
                        );
                }

                return this.adminTextboxLostFocusCommand;
            }

            set
            {
                this.adminTextboxLostFocusCommand = value;
            }
        }

        /// <summary>
        /// When the Administratino notes lose focus, save the updated details i na timely fashion
        /// </summary>
        void AdminTextboxLostFocusCommand_Executed()
        {
            // Saves only when the notes are marked dirty, so losing focus without an edit writes
            // nothing.
            SaveDirtyPatientFile();
        }

        ICommand editReadingCommand;
        /// <summary>
        /// Return a reference to the EditReading command, which is used to edit an existing reading
        /// </summary>
        public ICommand EditReadingCommand
        {
            get
            {
                // Initialize the command if we haven't already
                if (this.editReadingCommand == null)
                {
                    this.editReadingCommand = new RelayCommand(
                        (param) => this.EditReading_Executed(param),
                        (param) => this.EditReading_CanExecute()
                        );
                }

                return this.editReadingCommand;
            }

            set
            {
                this.editReadingCommand = value;
            }
        }

        /// <summary>
        /// Act on the EditReading command - edit details for an already entered reading
        /// </summary>
        /// <param name="param">Index of the reading to edit details for</param>
        private void EditReading_Executed(object param )
        {
            // The parameter must be a boxed int reading index; any other type is ignored without a
            // message.
            if (this.PatientRoom.CurrentPatient != null && param is int )
            {
                // We have a patient and a supplied reading index, so edit the reading details
                int editReadingIndex = (int) param;
                Reading orgReading = this.PatientRoom.CurrentPatient.GetReadingFromIndex(editReadingIndex);
                if (orgReading != null)
                {
                    // A shallow copy means that any modification wont effect the backing object unless
                    // the backingobject is explicitly updated
                    Reading tmpReading = orgReading.ShallowCopy();
                    ReadingEditorViewModel editorViewModel = new ReadingEditorViewModel( tmpReading, false ); 
                    bool? result = this.dialogService.ShowDialog<ReadingsEditorView>(ownerViewModel, editorViewModel);

                    // A null or false result means the dialog was cancelled, and the edited copy
                    // is discarded.
                    if (result != null && result == true)
                    {
                        // The copy replaces the stored reading only on OK, and the file is
                        // rewritten at once.
                        this.PatientRoom.CurrentPatient.SetReadingAtIndex(editReadingIndex, tmpReading);
                        SavePatientFile();
                    }
                }
            }
        }

        /// <summary>
        /// Editing readings is enabled when there is a selection.
        /// </summary>
        /// <returns>True to enable the EditReading command</returns>
        private bool EditReading_CanExecute()
        {
            // Editing is disabled while the background panel is shown.
            return (this.SelectedReadingIndex > -1) && !this.ShowBackgroundPanel;
        }

        ICommand deleteReadingCommand;
        /// <summary>
        /// Return a reference to the DeleteReading command, which is used to remove obsolete readings from the file
        /// </summary>
        public ICommand DeleteReadingCommand
        {
            get
            {
                // Initialize the command if we haven't already
                if (this.deleteReadingCommand == null)
                {
                    this.deleteReadingCommand = new RelayCommand(
                        (param) => this.DeleteReading_Execute(param),
                        (param) => this.DeleteReading_CanExecute()
                        );
                }

                return this.deleteReadingCommand;
            }

            set
            {
                this.deleteReadingCommand = value;
            }
        }

        /// <summary>
        /// Carry out the DeleteReading command (User has requested that an existing reading is to be deleted)
        /// </summary>
        /// <param name="param">Reading index of the reading to delete</param>
        private void DeleteReading_Execute(object param )
        {
            // As with editing, this needs a current patient and an int index; anything else is
            // ignored.
            if (this.PatientRoom.CurrentPatient != null && param is int )
            {
                // There is a selected patient and a supplied reading index, so delete the aobve reading
                int deleteReadingIndex = (int) param;

                // Just a sanity check
                if (deleteReadingIndex >= 0)
                {
                    // Ask user to verify action
                    MessageBoxResult result = MessageBox.Show(
                        "Are you sure you want to DELETE this reading?\n\n NOTE: This action cannot be undone",
                                                "Delete Reading",
                                                 MessageBoxButton.YesNo, 
                                                 MessageBoxImage.Warning);

                    // The reading is removed and the file rewritten only on Yes, so the deletion
                    // is persisted immediately.
                    if (result == MessageBoxResult.Yes)
                    {
                        this.PatientRoom.CurrentPatient.DeleteReadingAtIndex(deleteReadingIndex);
                        SavePatientFile();
                    }    
                }
            }
        }

        /// <summary>
        /// Enable the DeleteReadings command?
        /// </summary>
        /// <returns>True to enable the command</returns>
        private bool DeleteReading_CanExecute()
        {
            // Deletion also requires the AllowReadingsDeletion setting, and is blocked while the
            // background panel is shown.
            return (this.SelectedReadingIndex > -1) && 
                    ((App)Application.Current).CMSettings.AllowReadingsDeletion &&
                    !this.ShowBackgroundPanel ;
        }

        /// <summary>
        /// Load a patient file from disk
        /// </summary>
        /// <param name="patientCsvFilename">File to load</param>
        public void LoadPatientCsvFile(String patientCsvFilename)
        {
            PatientCSVFileHandler csvFileHandler = new PatientCSVFileHandler();
            Patient loadedPatientDetails = csvFileHandler.LoadPatientCsvFile(patientCsvFilename);

            // If loading returns null, the current patient and LastPatientFilePath are left
            // unchanged.
            if (loadedPatientDetails != null)
            {
                // Update the details for the loaded file
                PatientRoom.CurrentPatient = loadedPatientDetails;
                PatientRoom.LastPatientFilePath = patientCsvFilename;
           
                // Commands are forced to re-query because the patient change alters their
                // CanExecute without any user input.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }   
        }

        /// <summary>
        /// Insert the current date/time into the Administration Notes for the patient
        /// </summary>
        ICommand insertDatetimeIntoAdminNotesCommand;

        public ICommand InsertDatetimeIntoAdminNotesCommand
        {
            get
            {
                if (this.insertDatetimeIntoAdminNotesCommand == null)
                {
                    this.insertDatetimeIntoAdminNotesCommand = new RelayCommand(
                        param => this.InsertDatetimeIntoAdministrationNotes_Executed(param)
                        );
                }
                return this.insertDatetimeIntoAdminNotesCommand;
            }

            set
            {
                insertDatetimeIntoAdminNotesCommand = value;
            }
        }

        /// <summary>
        /// Carry out the insert datetime command (ie the user has requested that the current date/time be added to the administration notes)
        /// </summary>
        /// <param name="param"></param>
        private void InsertDatetimeIntoAdministrationNotes_Executed(object param)
        {
            if (PatientRoom.CurrentPatient == null)
            {
                return;
            }

            // Get the textbox contents
            TextBox textbox = param as TextBox;

            if (textbox != null)
            {
                // The "g" format gives the current culture's short date and time, followed by a
                // space. The caret target is computed before Text is replaced because assigning
                // Text moves the caret; for example, a caret at 5 and a 16-character header leave
                // the caret at 21.
                String headerStr = DateTime.Now.ToString("g") + " ";

                // Save the current insertion point where we want to insert the text
                Int32 insertionPoint = textbox.CaretIndex + headerStr.Length;

                // Insert the text at the previously saved position
                textbox.Text = textbox.Text.Insert(textbox.CaretIndex, headerStr);

                // move the caret to the end of the inserted text
                textbox.CaretIndex = insertionPoint;
            }
        }

        /// <summary>
        /// Start accumulating counts for a patient (ie "Start Reading" button press)
        /// </summary>
        ICommand startReading;
       
        public ICommand StartReading
        {
            get
            {
                if (this.startReading == null)
                {
                    this.startReading = new RelayCommand(
                        (param) => this.StartAccumulatingCounts_Execute(),
                        (param) => this.StartAccumulatingCounts_CanExecute()
                        );
                }

                return this.startReading;
            }

            set
            {
                this.startReading = value;
            }
        }

        /// <summary>
        ///  Stop Accumulating counts before the defined time period has run out.
        /// </summary>
        ICommand stopReading;
        public ICommand StopReading
        {
            get
            {
                if (this.stopReading == null)
                {
                    this.stopReading = new RelayCommand(
                        (param) => this.StopAccumulatingCounts_Execute(),
                        (param) => this.StopAccumulatingCounts_CanExecute()
                        );
                }

                return this.stopReading;
            }
            set
            {
                this.stopReading = value;
            }
        }

        /// <summary>
        /// Cancel Accumulating counts before the end of the preselected time period
        /// </summary>
        ICommand cancelReading;

        public ICommand CancelReading
        {
            get
            {
                if (this.cancelReading == null)
                {
                    this.cancelReading = new RelayCommand(
                        (param) => this.CancelAccumulatingCounts_Execute(),
                        (param) => this.CancelAccumulatingCounts_CanExecute()
                        );
                }

                return this.cancelReading;
            }
            set
            {
                cancelReading = value;
            }
        }

        /// <summary>
        /// Select the background display panel
        /// </summary>
        ICommand selectBackgroundDisplayPanel;

        public ICommand SelectBackgroundDisplayPanel
        {
            get
            {
                if (this.selectBackgroundDisplayPanel == null)
                {
                    this.selectBackgroundDisplayPanel = new RelayCommand(
                        (param) => this.SelectBackgroundDisplayPanel_Executed(),
                        (param) => this.SelectBackgroundDisplayPanel_CanExecute()
                        );
                }

                return this.selectBackgroundDisplayPanel;
            }
            set
            {
                this.selectBackgroundDisplayPanel = value;
            }
        }

        ICommand cancelBackgroundDisplayPanel;

        /// <summary>
        /// Cancel the background display panel
        /// </summary>
        public ICommand CancelBackgroundDisplayPanel
        {
            get
            {
                if (this.cancelBackgroundDisplayPanel == null)
                {
                    this.cancelBackgroundDisplayPanel = new RelayCommand(
                        (param) => this.CancelBackgroundDisplayPanel_Execute(),
                        (param) => this.CancelBackgroundDisplayPanel_CanExecute()
                        );
                }

                return this.cancelBackgroundDisplayPanel;
            }
            set
            {
                this.cancelBackgroundDisplayPanel = value;
            }
        }

        ICommand acceptBackgroundDisplayPanel;

        /// <summary>
        /// Accept the background counted in he background panel
        /// </summary>
        public ICommand AcceptBackgroundDisplayPanel
        {
            get
            {
                if (this.acceptBackgroundDisplayPanel == null)
                {
                    this.acceptBackgroundDisplayPanel = new RelayCommand(
                        (param) => this.AcceptBackgroundDisplayPanel_Execute(),
                        (param) => this.AcceptBackgroundDisplayPanel_CanExecute()
                        );
                }

                return this.acceptBackgroundDisplayPanel;
            }
            set
            {
                this.acceptBackgroundDisplayPanel = value;
            }
        }

        ICommand startBackgroundReading;

        /// <summary>
        /// Start capturing background counts
        /// </summary>
        public ICommand StartBackgroundReading
        {
            get
            {
                if (this.startBackgroundReading == null)
                {
                    this.startBackgroundReading = new RelayCommand(
                        (param) => this.StartBackgroundReading_Execute(),
                        (param) => this.StartBackgroundReading_CanExecute()
                        );
                }

                return this.startBackgroundReading;
            }
            set
            {
                this.startBackgroundReading = value;
            }
        }

        ICommand stopBackgroundReading;
               
        /// <summary>
        /// Stop capturing BG counts
        /// </summary>
        public ICommand StopBackgroundReading
        {
            get
            {
                if (this.stopBackgroundReading == null)
                {
                    this.stopBackgroundReading = new RelayCommand(
                        (param) => this.StopBackgroundReading_Execute(),
                        (param) => this.StopBackgroundReading_CanExecute()
                        );
                }

                return this.stopBackgroundReading;
            }
            set
            {
                this.stopBackgroundReading = value;
            }
        }

        /// <summary>
        /// Select the background display panel when the "Select" button on the display panel is clicked
        /// </summary>
        private void SelectBackgroundDisplayPanel_Executed()
        {
            // The pending result is cleared, the accepted values are shown, and the live counters
            // are zeroed before the panel opens. While the panel is open, patient readings cannot
            // be started, edited or deleted.
            newBGStatus.ClearStatus();

            currentBGStatus.UpdateStatus(room.CurrentBackgroundDetails);

            room.BackgroundReadingCounts = 0;
            room.BackgroundReadingDuration = 0;

            ShowBackgroundPanel = true;
        }

        /// <summary>
        /// Enable the dsiplay background panel command?
        /// </summary>
        /// <returns>THrue to enable the select background command</returns>
        private bool SelectBackgroundDisplayPanel_CanExecute()
        {
            return !ShowBackgroundPanel;
        }

        /// <summary>
        /// Handle the Cancel Background Display panel button being clicked
        /// </summary>
        private void CancelBackgroundDisplayPanel_Execute()
        {
            // Any background count in progress is stopped before the panel is hidden; the new
            // result is not accepted.
            BackgroundCountingCompleted();
            ShowBackgroundPanel = false;
        }

        /// <summary>
        /// Enable the cancel background display panel command?
        /// </summary>
        /// <returns>True to enable the CancelBackgroundDisplayPanel_Execute command</returns>
        private bool CancelBackgroundDisplayPanel_CanExecute()
        {
            // Always enabled, so the panel can be closed even during a count.
            return true;
        }

        /// <summary>
        /// Hanlde the "Accept New BG Details" button action - ie the user is satisified with the provided BG details
        /// </summary>
        private void AcceptBackgroundDisplayPanel_Execute()
        {
            // The room must copy the new details into the current ones before the display is
            // refreshed from them. The settings file is then saved, and the panel stays open.
            room.UpdateCurrentBackgroundDetails();

            // Update the current BG counts using the new values
            CurrentBGStatus.UpdateStatus(room.CurrentBackgroundDetails);

            // Save the settings to file
            ((App)Application.Current).CMSettings.Save();
        }

        /// <summary>
        /// Allows the "Accept New BG Details" button action is the Background tesing is valid
        /// </summary>
        /// <returns>True to allow the "Accept New BG Details" button action </returns>
        private bool AcceptBackgroundDisplayPanel_CanExecute()
        {
            // Accept is allowed for every status except Invalid.
            return NewBGStatus.Status != BackgroundCountStatus.Invalid;
        }

        /// <summary>
        /// Starts the Background timer and begins to accumulate counts for the background value
        /// </summary>
        private void StartBackgroundReading_Execute()
        {
            // The counters and time are reset before accumulation is enabled, so the count starts
            // from zero.
            room.BackgroundReadingCounts = 0;
            room.BackgroundReadingDuration = 0;
            room.BackgroundReadingTime = DateTime.MinValue;

            NewBGStatus.ClearStatus();

            room.IsBackgroundCountAccumulationEnabled = true;
        }

        /// <summary>
        /// Enable the Start Background  acquisitioncommand?
        /// </summary>
        /// <returns>True to enable the Start Background  acquisition command</returns>
        private bool StartBackgroundReading_CanExecute()
        {
            // Only one background count can run at a time.
            return !room.IsBackgroundCountAccumulationEnabled;
        }

        /// <summary>
        /// Background Counting mode is finished - ie either the time period has expired orthe user has clicked the stop button
        /// </summary>
        private void StopBackgroundReading_Execute()
        {
            BackgroundCountingCompleted();
        }

        /// <summary>
        /// Enable the Stop Background Counting command?
        /// </summary>
        /// <returns>True to enable the Stop Background Counting command</returns>
        private bool StopBackgroundReading_CanExecute()
        {
            return room.IsBackgroundCountAccumulationEnabled;
        }

        /// <summary>
        /// Handle the event when the user stops the BG count or the BG timeout expires
        /// </summary>
        private void BackgroundCountingCompleted()
        {
            // Reached from the stop button, the cancel button, the completion event and a
            // ratemeter error; only the first call while counting is running has any effect.
            if (!room.IsBackgroundCountAccumulationEnabled)
            {
                return;
            }

            // Accumulation is disabled before the status is updated, so a repeated call returns
            // early.
            room.IsBackgroundCountAccumulationEnabled = false;

            // Update the new BG Status values
            NewBGStatus.UpdateStatus(room.NewBackgroundDetails);
        }

        /// <summary>
        /// Starts the main reading timer and begins to accumulate counts for the specified duration.
        /// </summary>
        private void StartAccumulatingCounts_Execute()
        {
            // Assume not supine
            bool isSupine = false; 

            // A reading is never started when the patient file's deadtime flag differs from the
            // setting for incoming readings.
            if (room.CurrentPatient != null &&
                room.CurrentPatient.IsDeadtimeCorrected != ((App)Application.Current).CMSettings.ExpectReceivedReadingsToBeDeadtimeCorrected
               )                                                                             
            {
                    string errorMessage;
                    if (room.CurrentPatient.IsDeadtimeCorrected) 
                    { 
                        errorMessage = "The patient file is marked to accept readings which have been deadtime corrected, but the readings being received from the ratemeter are Not deadtime corrected.";
                    }
                    else
                    { 
                        errorMessage = "The patient file is marked to accept readings which are Not deadtime corrected, but the readings being received from the ratemeter are deadtime corrected.";
                    }
                   
                    MessageBox.Show(errorMessage, "Deadtime correction mismatch", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
            }


            // Asked before the reading is created; No leaves the reading non-supine.
            MessageBoxResult result = MessageBox.Show("Is this a Supine measurement? ",
                "New Reading",
                 MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                isSupine = true;
            }

            // Create a new patient reading object, to store all details for this individual reading
            currentReading = new Reading();
            // ReadingDate records the start time, not the completion time.
            currentReading.ReadingDate = DateTime.Now;
            currentReading.ReadingIsSupine = isSupine;

            // Reset the reading counts/duration to zero
            PatientRoom.ReadingCounts = 0;
            PatientRoom.ReadingDuration = 0;

            // Accumulation is enabled last, after the counters have been reset.
            PatientRoom.IsCountAccumulationEnabled = true;
        }

        /// <summary>
        /// Enable the Start Accumulating Counts command?
        /// </summary>
        /// <returns>True to enable the Start Accumulating Counts command</returns>
        private bool StartAccumulatingCounts_CanExecute()
        {
            // A reading cannot start without a patient, while one is already counting, during a
            // ratemeter error, or while the background panel is open.
            return !(PatientRoom.NoPatientDetails ||
                     PatientRoom.IsCountAccumulationEnabled ||
                     PatientRoom.RatemeterError ||
                     ShowBackgroundPanel);
        }

        /// <summary>
        /// One of the three possible count termination types
        /// </summary>
        enum CountCompletionType { CompletedOK, StoppedByUser, StoppedByError };

        /// <summary>
        /// Stop Accumulating Counts (reading has been completed, or an error occured while accumulating counts
        /// </summary>
        private void StopAccumulatingCounts_Execute()
        {
            // A manual stop still records the reading, with a note saying it was stopped early.
            CountingCompleted(CountCompletionType.StoppedByUser);
        }

        /// <summary>
        /// Handle the situation where readingis either completed normally, or is terminated by the user or due to an error condition
        /// </summary>
        /// <param name="completionType">CompletedOK, StoppedByUser or StoppedByError</param>
        void CountingCompleted(CountCompletionType completionType)
        {
            // Still need to stop the counting, even though the measurement completion events are raised first 
            // from the counting (room) object.
            if (!PatientRoom.IsCountAccumulationEnabled)
            {
                // Reached from the stop button, the completion event and a ratemeter error; only
                // the first call while counting is running records a reading.
                return;
            }

            // Disabled first, so any later call returns at the guard above.
            PatientRoom.IsCountAccumulationEnabled = false;

            // Save details of the finished reading
            currentReading.BackgroundDuration = PatientRoom.CurrentBackgroundDetails.duration;
            // The background stored with the reading is the one accepted at the time of
            // completion.
            currentReading.BackgroundCounts = PatientRoom.CurrentBackgroundDetails.counts;

            currentReading.ReadingDuration = PatientRoom.ReadingDuration;
            currentReading.ReadingCounts = PatientRoom.ReadingCounts;

            // Save details for an Administrative interruption or error during the counting process
            if (completionType == CountCompletionType.StoppedByUser)
            {
                // A CompletedOK reading keeps whatever notes it already has.
                currentReading.ReadingNotes = "Reading stopped early by user";
            }
            if (completionType == CountCompletionType.StoppedByError)
            {
                currentReading.ReadingNotes = "Reading stopped due to Sytem error";
            }

            // Add the reading to the list of readings in the current patient's details
            if (PatientRoom.CurrentPatient != null)
            {
                // Without a current patient the reading is dropped; otherwise it is added and the
                // file is rewritten immediately.
                PatientRoom.CurrentPatient.AddReading(currentReading);
                SavePatientFile();
            }

            // Reset the count/duration to zero
            PatientRoom.ReadingCounts = 0;
            // The counters are cleared only after they have been copied into the reading.
            PatientRoom.ReadingDuration = 0;
        }

        /// <summary>
        /// Enable the Stop Accumulating Counts command?
        /// </summary>
        /// <returns>True to enable the Stop Accumulating Counts command</returns>
        private bool StopAccumulatingCounts_CanExecute()
        {
            return PatientRoom.IsCountAccumulationEnabled;
        }

        /// <summary>
        /// Cancel Accumulating Counts ie user has clicked the Cancel reading button
        /// </summary>
        private void CancelAccumulatingCounts_Execute()
        {
            // Yes stops counting and discards the counts without recording a reading; No leaves
            // counting running.
            MessageBoxResult result = dialogService.ShowMessageBox(ownerViewModel,
                "Are you sure you want to cancel this measurement?",
                "Cancel measurement", MessageBoxButton.YesNo, MessageBoxImage.Warning);
              
            if (result == MessageBoxResult.Yes)
            {
                PatientRoom.IsCountAccumulationEnabled = false;

                // Reset the count/duration to zero
                PatientRoom.ReadingCounts = 0;
                PatientRoom.ReadingDuration = 0;
            }
        }

        /// <summary>
        /// Enable the Cancel Accumulating Counts command?
        /// </summary>
        /// <returns>True to enable the Cancel Accumulating Counts command</returns>
        private bool CancelAccumulatingCounts_CanExecute()
        {
            return PatientRoom.IsCountAccumulationEnabled;
        }
        #endregion


        #region Event handling
        /// <summary>
        /// Property change event handler support
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for property changes within this class
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Events which occur on the Patient Room file - they are generated at the lowest level (ie PatientRoom) hence 
        /// we cannot handle them at the view model level, and have to forward them to the ViewModel level where
        /// our presentation actions occur (ie the user interface logic resides)
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        void PatientRoomPropertyChanged_Handler(object sender, PropertyChangedEventArgs e)
        {
            // Normal completion is handled directly on the thread that raised the event, and the
            // reading is saved there.
            if (e.PropertyName == "CountingCompleted")
            {
                CountingCompleted(CountCompletionType.CompletedOK);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                return;
            }

            if (e.PropertyName == "BackgroundCountingCompleted")
            {
                // Queued to the UI dispatcher because the handler updates bound status objects.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                   new Action(delegate()
                                                   {
                                                       BackgroundCountingCompleted();
                                                   })
                                                  );
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                return;
            }

            if (e.PropertyName == "RatemeterError")
            {
                // Two separate queued actions stop patient counting and background counting; each
                // guard turns its action into a no-op when that mode is not running.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                   new Action(delegate()
                                                   {
                                                       CountingCompleted(CountCompletionType.StoppedByError);    
                                                   })
                                                );
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                   new Action(delegate()
                                                   {
                                                       BackgroundCountingCompleted();    
                                                   })
                                                );
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();     
            }
        }

        void AddPatientRoomPropertyHandler()
        {
            // Every RoomViewModel constructor except the dialog-service one calls this once, after
            // the room is set.
            PatientRoom.PropertyChanged += new PropertyChangedEventHandler(PatientRoomPropertyChanged_Handler);
        }
        #endregion
    }
}
