using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using CeilingMonitor.Model;

namespace CeilingMonitor.ViewModel
{
    // the name of this class is extremely poor and does not really fully describe the actual usage of this class at all. The Naming is a startover
    // left over from a version of the code that was never fully abandoned. This class is a ViewModel class for the Editor Dialog box.
    class PatientDetailsEditorViewModel : DialogViewModelBase
    {
        CeilingMonitor.Model.Patient currentPatient;  // the patient which this dialog is either dealing woith for editing or makign new
        public CeilingMonitor.Model.Patient CurrentPatient  // get and set from this dialogs dataContext when required
        {
            get
            {
                return currentPatient;
            }
            set
            {
                currentPatient = value;
            }
        }

        // Picks up the CMSettings setting for a list of chemical form types - this is used in the editor to display this list in the drop box in the Chemical Form Combo Box       
        public List<string> ChemicalForm
        {
            get
            {
                // Returns the settings list itself, not a copy, so a change made through this list
                // changes the application settings.
                return ((App)App.Current).CMSettings.ChemicalForms;
            }
        }

        // Picks up the CMSettings setting for a list of radiopharmaceutical types - this is used in the editor to display this list in the drop box in the radiopharmaceutical Combo Box
        public List<string> Radiopharmaceutical
        {
            get
            {
                return ((App)App.Current).CMSettings.Radiopharmaceuticals;
            }
        }

        // Picks up the CMSettings setting for a list of ward names types - this is used in the editor to display this list in the drop box in the ward Combo Box
        public List<string> WardName
        {
            get
            {
                return ((App)App.Current).CMSettings.WardNames;
            }
        }

        public bool IsEditMode { get; protected set; } // set by the ctor depending on need - used to set heading text in the editor dialog

        #region Commands

        ICommand insertDatetimeIntoAdminNotesCommand;
        public ICommand InsertDatetimeIntoAdminNotesCommand
        {
            get
            {
                if (insertDatetimeIntoAdminNotesCommand == null)
                {
                    insertDatetimeIntoAdminNotesCommand = new RelayCommand(param => this.InsertDatetimeIntoAdministrationNotes_Executed(param));
                }
                return insertDatetimeIntoAdminNotesCommand;
            }

            set { insertDatetimeIntoAdminNotesCommand = value; }
        }

        #endregion

        #region Constructors

        public PatientDetailsEditorViewModel()
        {
        }

        /// <summary>
        /// The patient passed in is edited in place; no copy is made here.
        /// </summary>
        public PatientDetailsEditorViewModel(Patient newPatient, bool SetEditMode)
        {
            IsEditMode = SetEditMode;
            currentPatient = newPatient;
               
            // Only a new patient takes the deadtime flag from the current settings. An edited
            // patient keeps the flag it was saved with, so a later options change does not alter
            // existing records.
            if (!IsEditMode)
            {
                currentPatient.IsDeadtimeCorrected = ((App)App.Current).CMSettings.ExpectReceivedReadingsToBeDeadtimeCorrected;
            }
        }
        #endregion

        private void InsertDatetimeIntoAdministrationNotes_Executed(Object param)  // the parameter will be teh Textbox where this object has been invoked
        {
            // Does nothing unless the command parameter is a TextBox.
            TextBox textBox = param as TextBox;
            if (textBox != null)
            {
                // "g" is the short date and time pattern of the current culture. The trailing
                // space separates the stamp from the text typed after it.
                string insertText = (DateTime.Now.ToString("g")) + " ";
                // The new caret position is worked out before Text is replaced, because replacing
                // Text moves the caret. It places the caret just after the inserted stamp.
                int cursorPos = textBox.CaretIndex + insertText.Length;

                textBox.Text = textBox.Text.Insert(textBox.CaretIndex, insertText);
                textBox.CaretIndex = cursorPos;
            }
        }

        public override bool DialogCanClose(object obj)
        {
            // The dialog can only close while the patient passes its own validation, so required
            // fields must be filled first.
            return this.currentPatient.IsValid;  // this will ensure that self validation ensures all required fields are entered.

        }
 
    }
    
}
