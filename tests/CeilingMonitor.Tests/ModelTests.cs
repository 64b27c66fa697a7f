/*
 * Tests for the model. Room's per-second timing of reading and background counts, its fault flags,
 * its communications timeout and which settings survive XML serialization are covered. So are
 * Patient validation, the notes dirty flag and indexed readings, Reading rates, and the CSV
 * patient file round trip. Property-change names are recorded through Listen. Several tests
 * compare properties by reflection, so one list of names drives the checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using CeilingMonitor.Model;
using CeilingMonitor.Properties;
using Xunit;

namespace CeilingMonitor.Tests
{
    public class RoomTests
    {
        /// <summary>
        /// Subscribe before the action under test; the live list then holds every name raised
        /// afterwards, duplicates included.
        /// </summary>
        static List<string> Listen(Room room)
        {
            List<string> raised = new List<string>();
            room.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            return raised;
        }

        [Fact]
        public void ReadingCountsForSixtySeconds()
        {
            // With LastRatemeterCount 7, the asserts expect 60 × 7 = 420 counts after sixty ticks,
            // the last count added once per tick.
            Room room = new Room("Room 1", 5) { LastRatemeterCount = 7, IsCountAccumulationEnabled = true };
            List<string> raised = Listen(room);

            // ReadingPeriodSeconds - 1 ticks must not complete the reading; the next tick does,
            // and the period is checked to be 60.
            for (int n = 0; n < Room.ReadingPeriodSeconds - 1; n++)
                room.OneSecondElapsed();
            Assert.DoesNotContain("CountingCompleted", raised);

            room.OneSecondElapsed();
            Assert.Contains("CountingCompleted", raised);
            Assert.Equal(60, room.ReadingDuration);
            Assert.Equal(60 * 7, room.ReadingCounts);
            // Only reading accumulation was enabled, so the background duration stays 0.
            Assert.Equal(0, room.BackgroundReadingDuration);
        }

        [Fact]
        public void BackgroundCountsForFiveMinutesAndIsAccepted()
        {
            // At count 3, the 300 background ticks give 900 counts and a 300 s duration, copied
            // into CurrentBackgroundDetails by UpdateCurrentBackgroundDetails; ReadingCounts stays
            // 0.
            Room room = new Room("Room 1", 5) { LastRatemeterCount = 3, IsBackgroundCountAccumulationEnabled = true };
            List<string> raised = Listen(room);

            for (int n = 0; n < Room.BackgroundPeriodSeconds - 1; n++)
                room.OneSecondElapsed();
            Assert.DoesNotContain("BackgroundCountingCompleted", raised);
            room.OneSecondElapsed();
            Assert.Contains("BackgroundCountingCompleted", raised);
            Assert.Equal(0, room.ReadingCounts);

            room.UpdateCurrentBackgroundDetails();
            Assert.Equal(300 * 3, room.CurrentBackgroundDetails.counts);
            Assert.Equal(300, room.CurrentBackgroundDetails.duration);
            Assert.Equal(room.BackgroundReadingTime, room.CurrentBackgroundDetails.time);
            Assert.True(DateTime.Now - room.CurrentBackgroundDetails.time < TimeSpan.FromMinutes(1));
        }

        [Theory]
        [InlineData("NVRFail")]
        [InlineData("HVFail")]
        [InlineData("LowBattery")]
        [InlineData("DeadtimeSettingMismatch")]
        [InlineData("Overrange")]
        public void AnyFaultIsARatemeterError(string flag)
        {
            // A new room starts with CommunicationsFailure set, which alone makes RatemeterError
            // true, so it is cleared before each fault flag is tried.
            Room room = new Room("Room 1", 5);
            Assert.True(room.RatemeterError);
            room.CommunicationsFailure = false;
            Assert.False(room.RatemeterError);
            List<string> raised = Listen(room);

            // The flag is set by name through reflection, so one test covers all five; both
            // setting and clearing must raise RatemeterError.
            typeof(Room).GetProperty(flag).SetValue(room, true);
            Assert.True(room.RatemeterError);
            Assert.Contains("RatemeterError", raised);

            raised.Clear();
            typeof(Room).GetProperty(flag).SetValue(room, false);
            Assert.False(room.RatemeterError);
            Assert.Contains("RatemeterError", raised);
        }

        [Fact]
        public void FiveSecondsWithoutAReplyIsACommunicationsFailure()
        {
            Room room = new Room("Room 1", 5);
            // Clearing the failure again, as a reply would, restarts the timeout, so the two
            // earlier ticks do not count towards it.
            room.CommunicationsFailure = false;
            room.OneSecondElapsed();
            room.OneSecondElapsed();
            room.CommunicationsFailure = false;

            // With the five-second timeout, four ticks keep communications good and the fifth
            // marks a failure, which also sets RatemeterError.
            for (int n = 0; n < Room.CommunicationsTimeoutSeconds - 1; n++)
                room.OneSecondElapsed();
            Assert.False(room.CommunicationsFailure);
            room.OneSecondElapsed();
            Assert.True(room.CommunicationsFailure);
            Assert.True(room.RatemeterError);
        }

        [Fact]
        public void SettingsKeepOnlyTheSavedValues()
        {
            Room room = new Room("Room 1", 5)
            {
                LastPatientFilePath = "patients/123 20260101.csv",
                CurrentBackgroundDetails = new BackgroundDetails { counts = 900, duration = 300, time = new DateTime(2026, 1, 2, 3, 4, 5) },
                CurrentPatient = new Patient { PatientName = "A" },
                IsCountAccumulationEnabled = true,
                IsBackgroundCountAccumulationEnabled = true,
                ReadingCounts = 10
            };
            // Rooms are saved as an ObservableCollection<Room> through XmlSerializer; the round
            // trip shows which properties persist.
            XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Room>));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new ObservableCollection<Room> { room });

            Room loaded = ((ObservableCollection<Room>)serializer.Deserialize(new StringReader(writer.ToString())))[0];

            Assert.Equal("Room 1", loaded.RoomName);
            Assert.Equal(5, loaded.RatemeterIdNumber);
            Assert.Equal("patients/123 20260101.csv", loaded.LastPatientFilePath);
            Assert.Equal(room.CurrentBackgroundDetails, loaded.CurrentBackgroundDetails);
            // The patient, both accumulation switches and ReadingCounts come back at their
            // defaults, and CommunicationsFailure comes back set, as for a new room.
            Assert.Null(loaded.CurrentPatient);
            Assert.False(loaded.IsCountAccumulationEnabled);
            Assert.False(loaded.IsBackgroundCountAccumulationEnabled);
            Assert.Equal(0, loaded.ReadingCounts);
            Assert.True(loaded.CommunicationsFailure);
        }
    }

    public class PatientTests
    {
        [Fact]
        public void RequiredDetailsGiveTheirErrors()
        {
            Patient patient = new Patient();

            // Each required property's indexer gives its resource message; the last assert also
            // pins the text of one message.
            Assert.False(patient.IsValid);
            Assert.Equal(Strings.Patient_Error_MissingPatientName, patient["PatientName"]);
            Assert.Equal(Strings.Patient_Error_MissingHospitalID, patient["HospitalID"]);
            Assert.Equal(Strings.Patient_Error_MissingDateOfBirth, patient["DateOfBirth"]);
            Assert.Equal(Strings.Patient_Error_MissingAdministrationDate, patient["AdministrationDate"]);
            Assert.Equal("A patient name is required !", patient["PatientName"]);

            patient.PatientName = "A Patient";
            patient.HospitalID = "123";
            patient.DateOfBirth = new DateTime(1950, 1, 1);
            // All four required fields are needed: with the administration date still missing the
            // patient stays invalid, and a field without error gives null.
            Assert.False(patient.IsValid);
            patient.AdministrationDate = new DateTime(2026, 1, 1);
            Assert.True(patient.IsValid);
            Assert.Null(patient["PatientName"]);
        }

        [Fact]
        public void NotesChangeMarksThemDirty()
        {
            Patient patient = new Patient();
            Assert.False(patient.IsNotesDirty);
            patient.AdministrationNotes = "given at 10:00";
            Assert.True(patient.IsNotesDirty);
        }

        [Fact]
        public void ReadingsAreReachedByIndex()
        {
            Patient patient = new Patient();
            Reading first = new Reading { ReadingCounts = 1 };
            Reading second = new Reading { ReadingCounts = 2 };
            Reading replacement = new Reading { ReadingCounts = 3 };
            patient.AddReading(first);
            patient.AddReading(second);

            // Indexes are zero-based; 2, the count, and -1 give null instead of throwing.
            Assert.Same(second, patient.GetReadingFromIndex(1));
            Assert.Null(patient.GetReadingFromIndex(2));
            Assert.Null(patient.GetReadingFromIndex(-1));

            patient.SetReadingAtIndex(0, replacement);
            Assert.Same(replacement, patient.GetReadingFromIndex(0));
            // Deleting index 0 shifts the rest down, leaving only the second reading.
            patient.DeleteReadingAtIndex(0);
            Assert.Equal(new[] { second }, patient.Readings);
        }
    }

    public class ReadingTests
    {
        [Fact]
        public void RatesAreCountsPerSecond()
        {
            Reading reading = new Reading(DateTime.Now, false, 60, 120, 30, 45, "");
            // The values fit counts over duration: 120 / 60 = 2 for BG_CPS and 45 / 30 = 1.5 for
            // GM_CPS.
            Assert.Equal(2.0, reading.BG_CPS);
            Assert.Equal(1.5, reading.GM_CPS);
        }

        [Fact]
        public void ZeroDurationGivesZeroRate()
        {
            // A zero duration must give a rate of 0, not the infinity or NaN a plain division
            // would.
            Reading reading = new Reading(DateTime.Now, false, 0, 120, 0, 45, "");
            Assert.Equal(0, reading.BG_CPS);
            Assert.Equal(0, reading.GM_CPS);
        }
    }

    public class PatientCSVFileHandlerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own temporary folder,
        /// deleted recursively in Dispose.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("patients").FullName;

        [Fact]
        public void PatientFileIsReadBackWhole()
        {
            // Quotes, commas and line breaks in the text fields check that CSV delimiters inside
            // values survive the round trip.
            Patient patient = new Patient
            {
                PatientName = "Smith, \"Jo\"",
                HospitalID = "H123",
                DateOfBirth = new DateTime(1950, 2, 3),
                AdministrationDate = new DateTime(2026, 12, 1),
                AdministrationTime = "10:15",
                Activity = 5550.5,
                Radiopharmaceutical = "I-131",
                ChemicalForm = "NaI",
                Ward = "Ward 7",
                AdministrationNotes = "line one\nline, two",
                IsDeadtimeCorrected = true
            };
            patient.AddReading(new Reading(new DateTime(2026, 12, 1, 11, 0, 5), true, 300, 900, 60, 4200, "first, \"quoted\"\r\nsecond line"));
            // Zero counts and durations and empty notes must round-trip too.
            patient.AddReading(new Reading(new DateTime(2026, 12, 2, 9, 30, 0), false, 0, 0, 20, 100, ""));
            string path = Path.Combine(folder, "H123 20261201.csv");

            Assert.True(new PatientCSVFileHandler().SavePatientCsvFile(path, patient));
            Patient loaded = new PatientCSVFileHandler().LoadPatientCsvFile(path);

            Assert.NotNull(loaded);
            foreach (string property in new[] { "PatientName", "HospitalID", "DateOfBirth", "AdministrationDate", "AdministrationTime",
                                                "Activity", "Radiopharmaceutical", "ChemicalForm", "Ward", "AdministrationNotes", "IsDeadtimeCorrected" })
            {
                Assert.Equal(typeof(Patient).GetProperty(property).GetValue(patient), typeof(Patient).GetProperty(property).GetValue(loaded));
            }
            // A freshly loaded patient counts as unchanged.
            Assert.False(loaded.IsNotesDirty);
            Assert.Equal(2, loaded.Readings.Count);
            for (int n = 0; n < 2; n++)
            {
                foreach (string property in new[] { "ReadingDate", "ReadingIsSupine", "BackgroundDuration", "BackgroundCounts",
                                                    "ReadingDuration", "ReadingCounts", "ReadingNotes" })
                {
                    // The first reading's date has seconds, so the file must keep times to the
                    // second for this to match.
                    Assert.Equal(typeof(Reading).GetProperty(property).GetValue(patient.Readings[n]), typeof(Reading).GetProperty(property).GetValue(loaded.Readings[n]));
                }
            }
        }

        [Fact]
        public void MissingOrForeignFileLoadsAsNull()
        {
            string foreign = Path.Combine(folder, "other.csv");
            // A CSV of another layout, like a missing file, must load as null rather than as an
            // empty patient.
            File.WriteAllText(foreign, "Name,Value\r\nx,1\r\n");

            Assert.Null(new PatientCSVFileHandler().LoadPatientCsvFile(Path.Combine(folder, "missing.csv")));
            Assert.Null(new PatientCSVFileHandler().LoadPatientCsvFile(foreign));
        }

        [Fact]
        public void SaveIntoAMissingFolderFails()
        {
            Patient patient = new Patient { PatientName = "A", HospitalID = "1" };
            // A save into a folder that does not exist is reported by returning false rather than
            // by throwing.
            Assert.False(new PatientCSVFileHandler().SavePatientCsvFile(Path.Combine(folder, "missing", "1.csv"), patient));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
