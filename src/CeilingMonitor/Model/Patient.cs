/*
 * Holds one patient's details and readings. Each property raises change notification through
 * SetValue, and missing required details are reported through IDataErrorInfo. IsValid runs the
 * indexer over the four validated names, so a patient is valid only when none of them returns a
 * message. Editing the administration notes sets IsNotesDirty, and the CSV loader clears that flag
 * after building a patient. The readings sit in an observable collection that the index-based
 * helpers change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CeilingMonitor.Properties;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// A patient's details and readings. The name, hospital ID, date of birth and administration
    /// date are required; a date of DateTime.MinValue means it has not been entered.
    /// </summary>
    public class Patient : NotifyPropertyChangedBase, IDataErrorInfo
    {
        /// <summary>
        /// These names must match the indexer's case labels; a name with no matching case always
        /// returns null and so never blocks IsValid.
        /// </summary>
        static readonly string[] ValidatedProperties = { "PatientName", "HospitalID", "DateOfBirth", "AdministrationDate" };

        string patientName;
        string hospitalID;
        /// <summary>
        /// A DateTime field starts at DateTime.MinValue, so a new patient starts with both dates
        /// counted as not entered and therefore invalid.
        /// </summary>
        DateTime dateOfBirth;
        DateTime administrationDate;
        string administrationTime;
        double activity;
        string radiopharmaceutical;
        string chemicalForm;
        string ward;
        string administrationNotes;
        bool isNotesDirty;
        bool isDeadtimeCorrected;
        /// <summary>
        /// Created with the object and never replaced, so every caller of Readings and every
        /// binding works on this one instance.
        /// </summary>
        ObservableCollection<Reading> readings = new ObservableCollection<Reading>();

        #region Properties

        public string PatientName
        {
            get { return patientName; }
            set { SetValue(ref patientName, value, "PatientName"); }
        }

        public string HospitalID
        {
            get { return hospitalID; }
            set { SetValue(ref hospitalID, value, "HospitalID"); }
        }

        public DateTime DateOfBirth
        {
            get { return dateOfBirth; }
            set { SetValue(ref dateOfBirth, value, "DateOfBirth"); }
        }

        public DateTime AdministrationDate
        {
            get { return administrationDate; }
            set { SetValue(ref administrationDate, value, "AdministrationDate"); }
        }

        public string AdministrationTime
        {
            get { return administrationTime; }
            set { SetValue(ref administrationTime, value, "AdministrationTime"); }
        }

        /// <summary>
        /// Administered activity in MBq.
        /// </summary>
        public double Activity
        {
            get { return activity; }
            set { SetValue(ref activity, value, "Activity"); }
        }

        public string Radiopharmaceutical
        {
            get { return radiopharmaceutical; }
            set { SetValue(ref radiopharmaceutical, value, "Radiopharmaceutical"); }
        }

        public string ChemicalForm
        {
            get { return chemicalForm; }
            set { SetValue(ref chemicalForm, value, "ChemicalForm"); }
        }

        public string Ward
        {
            get { return ward; }
            set { SetValue(ref ward, value, "Ward"); }
        }

        /// <summary>
        /// A change marks the notes dirty, so they are saved when the notes box loses focus.
        /// </summary>
        public string AdministrationNotes
        {
            get { return administrationNotes; }
            set
            {
                // Only a real change sets the flag. Assigning the same text again leaves
                // IsNotesDirty as it was.
                if (SetValue(ref administrationNotes, value, "AdministrationNotes"))
                    IsNotesDirty = true;
            }
        }

        public bool IsNotesDirty
        {
            get { return isNotesDirty; }
            set { SetValue(ref isNotesDirty, value, "IsNotesDirty"); }
        }

        public bool IsDeadtimeCorrected
        {
            get { return isDeadtimeCorrected; }
            set { SetValue(ref isDeadtimeCorrected, value, "IsDeadtimeCorrected"); }
        }

        public ObservableCollection<Reading> Readings
        {
            get { return readings; }
        }

        public bool IsValid
        {
            // For example, with a name, an ID and a date of birth set but AdministrationDate still
            // MinValue, the indexer returns the missing-administration-date message for that one
            // name, so IsValid is false.
            get { return ValidatedProperties.All(property => this[property] == null); }
        }

        #endregion

        #region Readings

        public void AddReading(Reading reading)
        {
            readings.Add(reading);
        }

        /// <summary>
        /// Returns null for an index outside the readings.
        /// </summary>
        public Reading GetReadingFromIndex(int index)
        {
            // Only this method checks the bounds. For example, with 3 readings, index 3 or -1
            // gives null.
            if (index < 0 || index >= readings.Count)
                return null;

            return readings[index];
        }

        public void SetReadingAtIndex(int index, Reading reading)
        {
            // The index goes straight to the collection, so an index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException here and in DeleteReadingAtIndex.
            readings[index] = reading;
        }

        public void DeleteReadingAtIndex(int index)
        {
            readings.RemoveAt(index);
        }

        #endregion

        /// <summary>
        /// Copies every field; the copy shares the readings collection with the original.
        /// </summary>
        public Patient ShallowCopy()
        {
            // MemberwiseClone also copies the PropertyChanged delegate held in the base class, so
            // handlers attached to the original also receive the copy's change notifications.
            return (Patient)this.MemberwiseClone();
        }

        #region IDataErrorInfo Members

        public string Error
        {
            // Null means no object-level error; all validation is done per property in the
            // indexer.
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                // Any name other than the four required details returns null, so only those four
                // can show an error.
                switch (propertyName)
                {
                    case "PatientName":
                        // IsNullOrWhiteSpace treats a name made only of spaces as missing, just
                        // like null or empty.
                        return String.IsNullOrWhiteSpace(PatientName) ? Strings.Patient_Error_MissingPatientName : null;
                    case "HospitalID":
                        return String.IsNullOrWhiteSpace(HospitalID) ? Strings.Patient_Error_MissingHospitalID : null;
                    case "DateOfBirth":
                        return DateOfBirth == DateTime.MinValue ? Strings.Patient_Error_MissingDateOfBirth : null;
                    case "AdministrationDate":
                        return AdministrationDate == DateTime.MinValue ? Strings.Patient_Error_MissingAdministrationDate : null;
                    default:
                        return null;
                }
            }
        }

        #endregion
    }
}
