using System;
using System.Xml.Serialization;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// One measurement room with its ratemeter. Only the name, ratemeter ID, last patient file
    /// path and accepted background are saved in the settings; everything else is run-time state.
    /// </summary>
    public class Room : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Length of a patient reading in seconds.
        /// </summary>
        public const int ReadingPeriodSeconds = 60;

        /// <summary>
        /// Length of a background count in seconds.
        /// </summary>
        public const int BackgroundPeriodSeconds = 300;

        /// <summary>
        /// Seconds without a valid reply before a communications failure is shown.
        /// </summary>
        public const int CommunicationsTimeoutSeconds = 5;

        string roomName;
        int ratemeterIdNumber;
        string lastPatientFilePath;
        BackgroundDetails currentBackgroundDetails;
        Patient currentPatient;
        bool isCountAccumulationEnabled;
        int readingCounts;
        int readingDuration;
        bool isBackgroundCountAccumulationEnabled;
        int backgroundReadingCounts;
        int backgroundReadingDuration;
        DateTime backgroundReadingTime;
        int lastRatemeterCount;
        string commsSource;
        bool nvrFail;
        bool hvFail;
        bool lowBattery;
        bool deadtimeSettingMismatch;
        bool overrange;
        bool communicationsFailure = true;
        int secondsWithoutReply;

        public Room()
        {
        }

        public Room(string roomName, int ratemeterId)
        {
            this.roomName = roomName;
            this.ratemeterIdNumber = ratemeterId;
        }

        #region Saved in the settings

        public string RoomName
        {
            get { return roomName; }
            set { SetValue(ref roomName, value, "RoomName"); }
        }

        public int RatemeterIdNumber
        {
            get { return ratemeterIdNumber; }
            set { SetValue(ref ratemeterIdNumber, value, "RatemeterIdNumber"); }
        }

        public string LastPatientFilePath
        {
            get { return lastPatientFilePath; }
            set { SetValue(ref lastPatientFilePath, value, "LastPatientFilePath"); }
        }

        public BackgroundDetails CurrentBackgroundDetails
        {
            get { return currentBackgroundDetails; }
            set { SetValue(ref currentBackgroundDetails, value, "CurrentBackgroundDetails"); }
        }

        #endregion

        #region Run-time state

        [XmlIgnore]
        public Patient CurrentPatient
        {
            get { return currentPatient; }
            set
            {
                if (SetValue(ref currentPatient, value, "CurrentPatient"))
                    OnPropertyChanged("NoPatientDetails");
            }
        }

        [XmlIgnore]
        public bool NoPatientDetails
        {
            get { return currentPatient == null; }
        }

        [XmlIgnore]
        public bool IsCountAccumulationEnabled
        {
            get { return isCountAccumulationEnabled; }
            set { SetValue(ref isCountAccumulationEnabled, value, "IsCountAccumulationEnabled"); }
        }

        [XmlIgnore]
        public int ReadingCounts
        {
            get { return readingCounts; }
            set { SetValue(ref readingCounts, value, "ReadingCounts"); }
        }

        [XmlIgnore]
        public int ReadingDuration
        {
            get { return readingDuration; }
            set { SetValue(ref readingDuration, value, "ReadingDuration"); }
        }

        [XmlIgnore]
        public bool IsBackgroundCountAccumulationEnabled
        {
            get { return isBackgroundCountAccumulationEnabled; }
            set { SetValue(ref isBackgroundCountAccumulationEnabled, value, "IsBackgroundCountAccumulationEnabled"); }
        }

        [XmlIgnore]
        public int BackgroundReadingCounts
        {
            get { return backgroundReadingCounts; }
            set { SetValue(ref backgroundReadingCounts, value, "BackgroundReadingCounts"); }
        }

        [XmlIgnore]
        public int BackgroundReadingDuration
        {
            get { return backgroundReadingDuration; }
            set { SetValue(ref backgroundReadingDuration, value, "BackgroundReadingDuration"); }
        }

        [XmlIgnore]
        public DateTime BackgroundReadingTime
        {
            get { return backgroundReadingTime; }
            set { SetValue(ref backgroundReadingTime, value, "BackgroundReadingTime"); }
        }

        /// <summary>
        /// The counts of the background being counted, for acceptance.
        /// </summary>
        [XmlIgnore]
        public BackgroundDetails NewBackgroundDetails
        {
            get
            {
                return new BackgroundDetails { counts = backgroundReadingCounts, duration = backgroundReadingDuration, time = backgroundReadingTime };
            }
        }

        /// <summary>
        /// The ratemeter's last count per second.
        /// </summary>
        [XmlIgnore]
        public int LastRatemeterCount
        {
            get { return lastRatemeterCount; }
            set { SetValue(ref lastRatemeterCount, value, "LastRatemeterCount"); }
        }

        [XmlIgnore]
        public string CommsSource
        {
            get { return commsSource; }
            set { SetValue(ref commsSource, value, "CommsSource"); }
        }

        [XmlIgnore]
        public bool NVRFail
        {
            get { return nvrFail; }
            set { SetFault(ref nvrFail, value, "NVRFail"); }
        }

        [XmlIgnore]
        public bool HVFail
        {
            get { return hvFail; }
            set { SetFault(ref hvFail, value, "HVFail"); }
        }

        [XmlIgnore]
        public bool LowBattery
        {
            get { return lowBattery; }
            set { SetFault(ref lowBattery, value, "LowBattery"); }
        }

        [XmlIgnore]
        public bool DeadtimeSettingMismatch
        {
            get { return deadtimeSettingMismatch; }
            set { SetFault(ref deadtimeSettingMismatch, value, "DeadtimeSettingMismatch"); }
        }

        [XmlIgnore]
        public bool Overrange
        {
            get { return overrange; }
            set { SetFault(ref overrange, value, "Overrange"); }
        }

        /// <summary>
        /// True until the first valid reply. Setting it to false starts the wait for the next
        /// reply again.
        /// </summary>
        [XmlIgnore]
        public bool CommunicationsFailure
        {
            get { return communicationsFailure; }
            set
            {
                if (!value)
                    secondsWithoutReply = 0;
                SetFault(ref communicationsFailure, value, "CommunicationsFailure");
            }
        }

        /// <summary>
        /// True while any fault flag is set.
        /// </summary>
        [XmlIgnore]
        public bool RatemeterError
        {
            get { return nvrFail || hvFail || lowBattery || deadtimeSettingMismatch || overrange || communicationsFailure; }
        }

        #endregion

        /// <summary>
        /// Copies the counted background into the accepted one.
        /// </summary>
        public void UpdateCurrentBackgroundDetails()
        {
            CurrentBackgroundDetails = NewBackgroundDetails;
        }

        /// <summary>
        /// Called once a second: adds the last count to a running reading or background, raises
        /// CountingCompleted or BackgroundCountingCompleted when its period is reached, and flags a
        /// communications failure when no reply has come for the timeout.
        /// </summary>
        public void OneSecondElapsed()
        {
            if (IsCountAccumulationEnabled)
            {
                ReadingCounts += LastRatemeterCount;
                ReadingDuration++;
                if (ReadingDuration >= ReadingPeriodSeconds)
                    OnPropertyChanged("CountingCompleted");
            }

            if (IsBackgroundCountAccumulationEnabled)
            {
                BackgroundReadingCounts += LastRatemeterCount;
                BackgroundReadingDuration++;
                BackgroundReadingTime = DateTime.Now;
                if (BackgroundReadingDuration >= BackgroundPeriodSeconds)
                    OnPropertyChanged("BackgroundCountingCompleted");
            }

            secondsWithoutReply++;
            if (secondsWithoutReply >= CommunicationsTimeoutSeconds)
                CommunicationsFailure = true;
        }

        /// <summary>
        /// Sets a fault flag, and raises RatemeterError when that changes it.
        /// </summary>
        private void SetFault(ref bool field, bool value, string propertyName)
        {
            bool wasError = RatemeterError;
            if (SetValue(ref field, value, propertyName) && RatemeterError != wasError)
                OnPropertyChanged("RatemeterError");
        }
    }
}
