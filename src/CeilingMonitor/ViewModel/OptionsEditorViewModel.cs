using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using CeilingMonitor.Model;

using MVVM_Dialogs.Service.FrameworkDialogs.FolderBrowse;
using MVVM_Dialogs.Service;

using System.Windows.Forms;
using System.Windows;
using System.Linq;

namespace CeilingMonitor.ViewModel
{   // I use this class because you cannot bind the string itself, but you can bind an object CollectionViewSource.
    // I use CollectionViewSource in the Options Dialog window to provide a editible list of strings, where the strings are stored within
    // a list of these StringItem objects
    public class StringItem
    {
        /// <summary>
        /// Wraps one string so a grid row can bind to and edit it, and so rows can be added and
        /// removed as objects.
        /// </summary>
        public string ItemString { get; set; }
    }

    /// <summary>
    /// Most options write straight into the application settings as they are edited. Only the three
    /// string lists are held as copies and written back on OK.
    /// </summary>
    class OptionsEditorViewModel : DialogViewModelBase, INotifyPropertyChanged
    {
        private readonly Func<IFolderBrowserDialog> folderBrowserDialogFactory;  // a factory
        private readonly IDialogService dialogService;

        #region database Data bound to the UI of the Dialog window

        // configuration of the CM PC - stored in local settings file:
        //  1. Radiopharmaceutical
        //  2. Chemical Form
        //  3. Ward Name
        //  
        //  Batter location - combo box
        //  Stored in one List of string: in one Model. The item selectd is bound to another property in local settings called
        //    public int BatteryLocationComboBoxValueIndex
        //  
        //  The items are generated as CollectionViewSource objects
        //  with text (data bound) and 2 command buttons wach for inc and dec.


        public List<StringItem>  PharmaceuticalList { get; set; }

        public List<StringItem> ChemicalFormList { get; set; }

        public List<StringItem> WardNameList { get; set; }
       
        // The property used to control the tabbed dialog - depending on what the value is set to by the user viewing the dialog, the selectedindex value picks up
        // the user defined value. This value was found to be "cached" so the to and from view model requires an extra press of OK button. i changed back to viewModel. :wink:
        int selectedTabIndex;
        public int SelectedTabIndex     
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                // Raises the change every time, even for the same value, so the bound tab control
                // always follows the menu.
                this.selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// -1 means no room is selected. The setter raises no change notification, so only the view
        /// pushes this value in.
        /// </summary>
        private int roomConfigSelectedIndex = -1;
        public int RoomConfigSelectedIndex
        {
            get
            {
                return this.roomConfigSelectedIndex;
            }
            set
            {
                this.roomConfigSelectedIndex = value;
            }
        }

        
        // Property used to bind to front end text display, and allows the user to input a new path if required
        public string PatientFolderPath
        {
            get 
            { 
               // Reads and writes the live settings object, so a typed or browsed path takes
               // effect before OK is pressed.
               return ((App)App.Current).CMSettings.PatientFileFolderPath;
            }
            set 
            {
                ((App)App.Current).CMSettings.PatientFileFolderPath = value;
                OnPropertyChanged("PatientFolderPath");
            }
        }

        public bool WarnIfBackgroundLess
        {
            get
            {
                return ((App)App.Current).CMSettings.WarnIfBackgroundLess;
            }
            set
            {
                ((App)App.Current).CMSettings.WarnIfBackgroundLess = value;
            }
        }

        public bool WarnIfBackgroundGreater
        {
            get
            {
                return ((App)App.Current).CMSettings.WarnIfBackgroundGreater;
            }
            set
            {
                ((App)App.Current).CMSettings.WarnIfBackgroundGreater = value;
            }
        }

        public bool WarnIfBackgroundOlder
        {
            get
            {
                return ((App)App.Current).CMSettings.WarnIfBackgroundOlder;
            }
            set
            {
                ((App)App.Current).CMSettings.WarnIfBackgroundOlder = value;
            }
        }

        public bool ShowConfigChecker
        {
            get
            {
                return ((App)App.Current).CMSettings.ShowConfigChecker;
            }
            set
            {
                ((App)App.Current).CMSettings.ShowConfigChecker = value;
            }
        }

        public bool RequirePassword
        {
            get
            {
                return ((App)App.Current).CMSettings.RequirePassword;
            }
            set
            {
                ((App)App.Current).CMSettings.RequirePassword = value;
            }
        }

        public bool AllowReadingsEditing
        {
            get
            {
                return ((App)App.Current).CMSettings.AllowReadingsEditing;
            }
            set
            {
                ((App)App.Current).CMSettings.AllowReadingsEditing = value;
            }
        }

        public bool AllowReadingsDeletion
        {
            get
            {
                return ((App)App.Current).CMSettings.AllowReadingsDeletion;
            }
            set
            {
                ((App)App.Current).CMSettings.AllowReadingsDeletion = value;
            }
        }

        public int BackgroundLessThanValue
        {
            get
            {
                return ((App)App.Current).CMSettings.BackgroundLessThanValue;
            }
            set
            {
                ((App)App.Current).CMSettings.BackgroundLessThanValue = value;
            }
        }

        public int BackgroundGreaterThanValue
        {
            get
            {
                return ((App)App.Current).CMSettings.BackgroundGreaterThanValue;
            }
            set
            {
                ((App)App.Current).CMSettings.BackgroundGreaterThanValue = value;
            }
        }

        public int BackgroundOlderThanValue
        {
            get
            {
                return ((App)App.Current).CMSettings.BackgroundOlderThanValue;
            }
            set
            {
                ((App)App.Current).CMSettings.BackgroundOlderThanValue = value;
            }
        }

        public string UserText
        {
            get
            {
                return ((App)App.Current).CMSettings.UserText;
            }
            set
            {
                ((App)App.Current).CMSettings.UserText = value;
            }
        }

        // property used to bind user input and pass password related data to bject CMSettings (Cetings model)
        public string Password
        {
            get
            {
                return ((App)App.Current).CMSettings.Password;
            }
            set
            {
                ((App)App.Current).CMSettings.Password = value;
            }
        }


        // property to bind user input and pass deadtime related flag to the CMSettings (Cetings model) - only have this setting pickedup whern a new reading is
        // made within the main application window (then save it to the Patietn File)
        public bool ExpectDeadtimeReadings
        {
            get
            {
                return ((App)App.Current).CMSettings.ExpectReceivedReadingsToBeDeadtimeCorrected;
            }
            set
            {
                ((App)App.Current).CMSettings.ExpectReceivedReadingsToBeDeadtimeCorrected = value;
            }
        }

        /// <summary>
        /// Exposes the live rooms collection. Add and delete change the settings immediately, and
        /// cancelling the dialog does not undo them.
        /// </summary>
        public ObservableCollection<CeilingMonitor.Model.Room> RoomConfigList
        {
            get
            {
                return ((App)App.Current).CMSettings.RoomsList;
            }
            set
            {
                ((App)App.Current).CMSettings.RoomsList = value;
            }
        }

        /// <summary>
        /// Range and uniqueness are checked only when a room is added, in
        /// IsValidAndUniqueRatemeterID.
        /// </summary>
        int ratemeterID;
        public int RatemeterID
        {
            get
            {
                return this.ratemeterID;
            }
            set
            {
                this.ratemeterID = value;
            }
        }

        string newRoomName;
        public string NewRoomName
        {
            get
            {
                return this.newRoomName;
            }
            set
            {
                // Raises no notification. AddRoom_Execute raises it itself after clearing the
                // name.
                this.newRoomName = value;
            }
        }
        #endregion

        #region ICommands

        ICommand menuOptionSelected;
        public ICommand MenuOptionSelected  // bound to the ListBox "left hand side" of selected pane, is invoked when user clicks on a different item in the list
        {
            get
            {
                if (menuOptionSelected == null)
                {
                    menuOptionSelected = new RelayCommand(param => this.MenuSelection_Executed(param));
                }
                return menuOptionSelected;
            }

            set { menuOptionSelected = value; }
        }

        ICommand browseFolder;  // invoked when Edit Config Dialog, General Tab, Patient File Path Changed
        public ICommand BrowseFolder
        {
            get
            {
                if (browseFolder == null)
                {
                    browseFolder = new RelayCommand(param => this.BrowseFolder_Executed());
                }
                return browseFolder;
            }

            set { browseFolder = value; }
        }

        ICommand addRoom;
        public ICommand AddRoom   // invoked when Edit Config Dialog, Log In Tab, "Add Room"
        {
            get
            {
                if (addRoom == null)
                {
                    // Add is enabled only for a non-blank, unused room name and an unused meter id
                    // in 0 to 65535, while the room count is below MaxRooms.
                    addRoom = new RelayCommand(param => this.AddRoom_Execute(), param => AddRoom_CanExecute());
                }
                return addRoom;
            }

            set { addRoom = value; }
        }

        ICommand deleteRoom;  // invoked when Edit Config Dialog, Log In Tab, "Delete Room"
        public ICommand DeleteRoom
        {
            get
            {
                if (deleteRoom == null)
                {
                    deleteRoom = new RelayCommand(param => this.DeleteRoom_Execute());
                }
                return deleteRoom;
            }

            set { deleteRoom = value; }
        }

        ICommand closeEditorOK;  // invoked when user presses OK on dialog
        public ICommand CloseEditorOK
        {
            get
            {
                if (closeEditorOK == null)
                {
                    closeEditorOK = new RelayCommand(param => this.CloseEditorOK_Executed(), param => CloseEditorOK_CanExecute());
                }
                return closeEditorOK;
            }

            set { closeEditorOK = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The chained constructor runs first and supplies the services. Only this constructor
        /// builds the editable list copies, so an instance made with the other constructor has null
        /// lists and would fail on OK.
        /// </summary>
        public OptionsEditorViewModel()
            : this(ServiceLocator.Resolve<IDialogService>(), () => ServiceLocator.Resolve<IFolderBrowserDialog>())
        {
            this.PharmaceuticalList = this.GetStringItemList(((App)App.Current).CMSettings.Radiopharmaceuticals);
            this.ChemicalFormList = this.GetStringItemList(((App)App.Current).CMSettings.ChemicalForms);
            this.WardNameList = this.GetStringItemList(((App)App.Current).CMSettings.WardNames);
            // Starts clean, so callers can tell whether rooms were added or deleted during this
            // dialog.
            this.IsDirtyRoomsList = false;
        }

        public OptionsEditorViewModel(IDialogService dialogService, Func<IFolderBrowserDialog> folderBrowserDialogFactory)
        {
            this.dialogService = dialogService;
            this.folderBrowserDialogFactory = folderBrowserDialogFactory;
        }
        #endregion

        public bool IsDirtyRoomsList { get; private set; }

        #region ICommand Event Handlers

        private void MenuSelection_Executed(Object param)
        {
            // The menu sends the tab number as a string. Any other value, or a non-string
            // parameter, leaves the tab unchanged.
            switch (param as string)
            {
                case "0":
                    this.SelectedTabIndex = 0;
                    break;
                case "1":
                    this.SelectedTabIndex = 1;
                    break;
                case "2":
                    this.SelectedTabIndex = 2;
                    break;
                default:
                    break;
            }
        }

        private void BrowseFolder_Executed()
        {
            // A fresh dialog comes from the factory on each browse, so no earlier selection
            // carries over.
            IFolderBrowserDialog folderBrowserDialog = this.folderBrowserDialogFactory();
            folderBrowserDialog.Description = "Select (or make new folder) in which to save patient files";
            folderBrowserDialog.ShowNewFolderButton = true;

            DialogResult SelectedDir = dialogService.ShowFolderBrowserDialog(this, folderBrowserDialog);

            // Cancel or any other result keeps the current path.
            if (SelectedDir == DialogResult.OK)
            {
                this.PatientFolderPath = folderBrowserDialog.SelectedPath;
            }
        }

        private void AddRoom_Execute()
        {
            ((App)App.Current).CMSettings.RoomsList.Add(new Room(this.NewRoomName, this.RatemeterID));
            this.IsDirtyRoomsList = true;
            this.NewRoomName = String.Empty;
            // NewRoomName's setter raises no change, so the event is raised here to clear the
            // bound text box.
            OnPropertyChanged("NewRoomName");  // this make sure the name txt box is cleared
        }

        private bool AddRoom_CanExecute()
        {
            return (this.IsUniqueRoomName()
                &&
                this.IsValidAndUniqueRatemeterID()
                &&
                ((App)App.Current).CMSettings.RoomsList.Count < ((App)App.Current).MaxRooms
                );
        }

        private void DeleteRoom_Execute()
        {
            // The index is checked against the list bounds, so -1 (no selection) or an index made
            // out of date by an earlier removal deletes nothing.
            if (this.RoomConfigSelectedIndex >= 0 && this.RoomConfigSelectedIndex < ((App)App.Current).CMSettings.RoomsList.Count)
            {
                MessageBoxResult result = dialogService.ShowMessageBox(this,
                  String.Format("Are you sure you wish to delete the room named '{0}' ?", ((App)App.Current).CMSettings.RoomsList[this.roomConfigSelectedIndex].RoomName),
                  "Delete Room", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Yes)
                {
                    ((App)App.Current).CMSettings.RoomsList.RemoveAt(this.roomConfigSelectedIndex);
                    this.IsDirtyRoomsList = true;
                }
            }
        }


        /// <summary>
        /// Copies the edited string lists back into settings before the base OK handling runs, so
        /// they are in place when the dialog closes. Cancel never reaches this, so list edits are
        /// dropped.
        /// </summary>
        private void CloseEditorOK_Executed()
        {
            ((App)App.Current).CMSettings.Radiopharmaceuticals = this.GetStringList(this.PharmaceuticalList);
            ((App)App.Current).CMSettings.ChemicalForms = this.GetStringList(this.ChemicalFormList);
            ((App)App.Current).CMSettings.WardNames = this.GetStringList(this.WardNameList);

            base.DialogOkCommand.Execute(null);
        }

        private bool CloseEditorOK_CanExecute()
        {
            return true;  // this is the window that appears when they want to edit the options for the application
        }

        #endregion


        public override bool DialogCanClose(object obj)
        {
            return true;
        }

        #region INotifyPropertyChanged Members

        // holds code used to allow dynamic annotations of code as properties of settings class are updated, such that it is observable in the Dialog
        // for example ItemAppearanceColor = Green
        // Model - contains datapoints, rotuins and algorithms
        // ViewModel - updates Model, aware of mutable and immutable data, extracts code such that the Views only show code of value to the user
        // View - Captures user events and sends them over data model
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler PC = PropertyChanged;
            if (PC != null)
            {
                PC(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        /// <summary>
        /// Builds new wrapper objects, so edits in the dialog do not touch the settings list until
        /// GetStringList writes the values back. Order is kept.
        /// </summary>
        private List<StringItem> GetStringItemList (List<string> stringList)
        {
           List<StringItem> returnList = new List<StringItem>();
           foreach (string str in stringList)
           {
               returnList.Add(new StringItem() { ItemString = str });
           }
           return returnList;
        }

        private int EvaluateIdString(string idString)
        {
            int returnInt = 0;

            if (!int.TryParse(idString, out returnInt))
            {
                return -1;
            }
            return returnInt;
        }

        private bool IsValidAndUniqueRatemeterID()
        {
            // Meter ids must fit 16 bits, 0 to 65535.
            if (this.RatemeterID < 0 || this.RatemeterID > 65535)
            {
                return false;
            }
            if ( ((App)App.Current).CMSettings.RoomsList.Any (rm => rm.RatemeterIdNumber == this.RatemeterID))
            {
                return false;
            }
            return true;
        }

        private bool IsUniqueRoomName()
        {
            if (String.IsNullOrWhiteSpace(this.NewRoomName))
            {
                return false;
            }
            // Names are compared exactly: case and surrounding spaces count, so "Room 1" and "room
            // 1" are both accepted.
            if (((App)App.Current).CMSettings.RoomsList.Any(p => p.RoomName == this.NewRoomName))
            {
                return false;
            }
            return true;
        }

        // converts a list of string objects back to a list of strings, this is to allow the CollectionViewSouce to be able to Add remove straings from a single list, see detail as above
        List<string> GetStringList(List<StringItem> itemlist)
        {
            // Keeps item order. A row left blank becomes a null or empty string in settings.
            List<string> returnList = new List<string>();

            foreach (StringItem item in itemlist)
            {
                returnList.Add(item.ItemString);
            }
            return returnList;
        }
    }
}
