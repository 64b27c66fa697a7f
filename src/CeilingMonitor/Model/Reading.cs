using System;
using System.Collections.Generic;
using System.ComponentModel;
using IxnoLio;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// One patient reading with its own background measurement. Each setter raises PropertyChanged
    /// only when the value really changes, so bindings are not refreshed for equal assignments.
    /// </summary>
    public class Reading : INotifyPropertyChanged
    {
        #region Fields

        public Reading()
        {
        }

        DateTime readingDate;
        public DateTime ReadingDate
        {
            get { return readingDate; }
            set
            {
                if (value != readingDate)
                {
                    readingDate = value;
                    OnPropertyChanged("ReadingDate");
                }
            }
        }

        bool readingIsSupine;
        public bool ReadingIsSupine
        {
            get { return readingIsSupine; }
            set
            {
                if (value != readingIsSupine)
                {
                    readingIsSupine = value;
                    OnPropertyChanged("ReadingIsSupine");
                }
            }
        }

        int backgroundDuration;
        public int BackgroundDuration
        {
            get { return backgroundDuration; }
            set
            {
                if (value != backgroundDuration)
                {
                    backgroundDuration = value;
                    OnPropertyChanged("BackgroundDuration");
                }
            }
        }

        int backgroundCounts;
        public int BackgroundCounts
        {
            get { return backgroundCounts; }
            set
            {
                if (value != backgroundCounts)
                {
                    backgroundCounts = value;
                    OnPropertyChanged("BackgroundCounts");
                }
            }
        }

        int readingDuration;
        public int ReadingDuration
        {
            get { return readingDuration; }
            set
            {
                if (value != readingDuration)
                {
                    readingDuration = value;
                    OnPropertyChanged("ReadingDuration");
                }
            }
        }

        int readingCounts;
        public int ReadingCounts
        {
            get { return readingCounts; }
            set
            {
                if (value != readingCounts)
                {
                    readingCounts = value;
                    OnPropertyChanged("ReadingCounts");
                }
            }
        }

        /// <summary>
        /// Pairs the reading time with the background rate, not the patient rate, for plotting.
        /// </summary>
        public KeyValuePair<DateTime, double> ReadingPair
        {
            get
            {
                return new KeyValuePair<DateTime, double>(ReadingDate, BG_CPS);
            }
        }

        string readingNotes = String.Empty;       
        // for when a user wants to add somehting to the reason this reading has been taken
        public string ReadingNotes
        {
            get { return readingNotes; }
            set
            {
                if (value != readingNotes)
                {
                    readingNotes = value;
                    OnPropertyChanged("ReadingNotes");
                }
            }
        }
      
        #endregion

        #region Properties

        // this method is used to interpret the Background reading in Counts Per Second, as apposed to the BackgroundCounts value, which is 
        // the integer number of counts so far measured in the backgroudn reading
        public double BG_CPS
        {
            get
            {
                // A zero duration returns 0 instead of dividing. With the double cast, 0 counts /
                // 0 would give NaN and nonzero counts / 0 would give infinity, and either would
                // reach the graph. Example: 120 counts over 60 gives 2.0.
                if (this.BackgroundDuration != 0)
                {
                    return (double)this.BackgroundCounts / this.BackgroundDuration;
                    // remember numric conversions from one type to another are calculated on the basis of the left hand side of the evaludation, so theis
                    // expression sshould evaluate to a double because the LHS is of double type. backgroundCounts is an int, so therefore gets converted on the fly to double so that it can be divided
                    // by the dround precision of duration, and therefore the expression in this if statement should evaluate to a double.
                }
                else
                {
                    return 0;
                }
                // Method returns Background readings Counts Per Second, used to display a graph of this value.
            }
        }

        // this method is used to interpret the GM Tube reading in Counts Per Second, as apposed to the RawCounts value, which is 
        // the integer number of counts so far measured by the Ratemeter on board GM Tube.
        public double GM_CPS
        {
            get
            {
                // Same zero-duration rule as BG_CPS. Example: 45 counts over 30 gives 1.5; a
                // negative duration is not rejected.
                if (this.ReadingDuration != 0)
                {
                    return (double)this.ReadingCounts / this.ReadingDuration;
                    // remember numric conversions from one type to another are calculated on the basis of the left hand side of the evaludation, so theis
                    // expression should evaluate to a double because the LHS is of double type. rawReadingCounts is an int, so therefore gets converted on the fly to double so that it can be divided
                    // by the density of dDuration, and therefore the expression in this if statement should evaluate to a double.
                }
                else
                {
                    return 0;
                }
            }

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Goes through the property setters, so PropertyChanged is raised for each value that
        /// differs from its default.
        /// </summary>
        public Reading(DateTime _readingDate, bool _readingIsSupine, int _backgroundDuration, int _backgroundCounts, int _readingDuration, int _readingCounts, string _readingNotes)
        {
            this.ReadingDate = _readingDate;
            this.ReadingIsSupine = _readingIsSupine;
            this.BackgroundDuration = _backgroundDuration;
            this.BackgroundCounts = _backgroundCounts;
            this.ReadingDuration = _readingDuration;
            this.ReadingCounts = _readingCounts;
            this.ReadingNotes = _readingNotes;
        }

        #endregion 

        /// <summary>
        /// Copies every field, including the PropertyChanged delegate, so the copy starts with the
        /// same subscribers as the original. ReadingNotes is shared as the same string reference,
        /// which is harmless because strings are immutable.
        /// </summary>
        public Reading ShallowCopy()
        {
            return (Reading)this.MemberwiseClone();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local first, so a handler removed on another thread between the
        /// null test and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler PC = PropertyChanged;
            if (PC != null)
            {
                PC(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

    }
}
