/*
 * Turns a Patient into CSV text and parses that text back. Saving builds the whole text in a
 * StringBuilder through AppendRow and QuoteField, then writes it with a single call. Loading reads
 * the detail rows in the order of DetailLabels, checks the readings header, and then builds one
 * Reading from each remaining row. Any mismatch or parse error makes it return null instead of a
 * partly built patient. Both directions depend on the two label arrays, so changing either one
 * changes the file layout.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace CeilingMonitor.Model
{
    /// <summary>
    /// Writes and reads a patient file: one "label,value" row per patient detail, a blank row, a
    /// header row, then one row per reading. Fields are quoted by the CSV rules, and dates are
    /// written in the invariant culture.
    /// </summary>
    public class PatientCSVFileHandler
    {
        /// <summary>
        /// A fixed pattern in the invariant culture lets dates round-trip whatever the machine's
        /// regional settings; anything finer than a second is dropped.
        /// </summary>
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The order must match the details array in SavePatientCsvFile and the detail indexes used
        /// by the loader, which compares each label exactly.
        /// </summary>
        static readonly string[] DetailLabels =
        {
            "Patient Name", "Hospital ID", "Date Of Birth", "Administration Date", "Administration Time",
            "Activity (MBq)", "Radiopharmaceutical", "Chemical Form", "Ward", "Deadtime Corrected", "Administration Notes"
        };

        /// <summary>
        /// The loader compares the header field by field and requires each reading row to have
        /// exactly this many fields.
        /// </summary>
        static readonly string[] ReadingsHeader =
        {
            "Reading Date", "Supine", "Background Duration", "Background Counts", "BG_CPS",
            "Reading Duration", "Reading Counts", "GM_CPS", "Notes"
        };

        /// <summary>
        /// Returns false when the file cannot be written.
        /// </summary>
        public bool SavePatientCsvFile(string path, Patient patient)
        {
            // The "R" format makes the activity parse back to the same double. bool.ToString gives
            // "True" or "False", which bool.Parse accepts on load.
            string[] details =
            {
                patient.PatientName, patient.HospitalID, FormatDate(patient.DateOfBirth), FormatDate(patient.AdministrationDate),
                patient.AdministrationTime, patient.Activity.ToString("R", CultureInfo.InvariantCulture), patient.Radiopharmaceutical,
                patient.ChemicalForm, patient.Ward, patient.IsDeadtimeCorrected.ToString(), patient.AdministrationNotes
            };

            StringBuilder sb = new StringBuilder();
            for (int n = 0; n < DetailLabels.Length; n++)
            {
                AppendRow(sb, DetailLabels[n], details[n]);
            }
            // Blank row that separates the detail rows from the readings table.
            sb.Append("\r\n");
            AppendRow(sb, ReadingsHeader);
            foreach (Reading reading in patient.Readings)
            {
                AppendRow(sb,
                    FormatDate(reading.ReadingDate),
                    reading.ReadingIsSupine.ToString(),
                    reading.BackgroundDuration.ToString(CultureInfo.InvariantCulture),
                    reading.BackgroundCounts.ToString(CultureInfo.InvariantCulture),
                    reading.BG_CPS.ToString(CultureInfo.InvariantCulture),
                    reading.ReadingDuration.ToString(CultureInfo.InvariantCulture),
                    reading.ReadingCounts.ToString(CultureInfo.InvariantCulture),
                    reading.GM_CPS.ToString(CultureInfo.InvariantCulture),
                    reading.ReadingNotes);
            }

            // Only the four listed exception types become false; any other exception propagates to
            // the caller.
            try
            {
                File.WriteAllText(path, sb.ToString());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for a missing or unreadable file, or for a file that is not a patient file.
        /// </summary>
        public Patient LoadPatientCsvFile(string path)
        {
            try
            {
                using (TextFieldParser parser = new TextFieldParser(path))
                {
                    parser.SetDelimiters(",");
                    parser.HasFieldsEnclosedInQuotes = true;
                    parser.TrimWhiteSpace = false;

                    string[] details = new string[DetailLabels.Length];
                    for (int n = 0; n < DetailLabels.Length; n++)
                    {
                        string[] row = parser.ReadFields();
                        // Each row must be exactly a label and a value, with the expected label.
                        // Notes that contain commas or line breaks still arrive as one field
                        // because QuoteField quoted them.
                        if (row == null || row.Length != 2 || row[0] != DetailLabels[n])
                            return null;
                        details[n] = row[1];
                    }

                    // The parser passes over the blank row.
                    string[] header = parser.ReadFields();
                    // SequenceEqual needs the same count and the same text in the same order.
                    if (header == null || !header.SequenceEqual(ReadingsHeader))
                        return null;

                    // Object initializers assign in the written order. IsNotesDirty = false must
                    // come after AdministrationNotes, whose setter marks the notes dirty;
                    // reordering these would leave a freshly loaded patient dirty.
                    Patient patient = new Patient
                    {
                        PatientName = details[0],
                        HospitalID = details[1],
                        DateOfBirth = ParseDate(details[2]),
                        AdministrationDate = ParseDate(details[3]),
                        AdministrationTime = details[4],
                        Activity = double.Parse(details[5], CultureInfo.InvariantCulture),
                        Radiopharmaceutical = details[6],
                        ChemicalForm = details[7],
                        Ward = details[8],
                        IsDeadtimeCorrected = bool.Parse(details[9]),
                        AdministrationNotes = details[10],
                        IsNotesDirty = false
                    };

                    while (!parser.EndOfData)
                    {
                        string[] row = parser.ReadFields();
                        // Only columns 0 to 3, 5, 6 and 8 are passed to the Reading. The BG_CPS
                        // and GM_CPS values (columns 4 and 7) are written but not read back.
                        if (row.Length != ReadingsHeader.Length)
                            return null;

                        patient.AddReading(new Reading(
                            ParseDate(row[0]),
                            bool.Parse(row[1]),
                            int.Parse(row[2], CultureInfo.InvariantCulture),
                            int.Parse(row[3], CultureInfo.InvariantCulture),
                            int.Parse(row[5], CultureInfo.InvariantCulture),
                            int.Parse(row[6], CultureInfo.InvariantCulture),
                            row[8]));
                    }
                    return patient;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException ||
                                      e is FormatException || e is OverflowException || e is MalformedLineException)
            {
                // FormatException and OverflowException from the number, bool and date parsing,
                // and MalformedLineException from bad quoting, all give null.
                return null;
            }
        }

        static string FormatDate(DateTime date)
        {
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
        }

        static void AppendRow(StringBuilder sb, params string[] fields)
        {
            // For example, the fields "a,b", x"y and null become "a,b" in quotes, x""y in quotes,
            // and an empty field, all joined by commas and ended with CRLF.
            sb.Append(string.Join(",", fields.Select(QuoteField)));
            sb.Append("\r\n");
        }

        static string QuoteField(string field)
        {
            // A null value is written as an empty field, so a null detail loads back as an empty
            // string.
            if (field == null)
                return string.Empty;

            // Quotes are added only when a field holds a comma, a quote or a line break; any other
            // text is written unchanged.
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return field;

            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
