/*
 * Resizes each GridView column of a ListView to fit its content when bound data transfers, by
 * setting the column widths back to NaN (auto) each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CeilingMonitor.Helpers
{
    public partial class ListviewHelp : ResourceDictionary
    {
        private void ListviewResizeColumns(object sender, DataTransferEventArgs args)
        {
            GridView view = (sender as ListView).View as GridView;
            if (view != null)
            {
                foreach (GridViewColumn c in view.Columns)
                {
                    if (double.IsNaN(c.Width))
                    {
                        // A column already at NaN would not change when NaN is set again, so it
                        // gets a real width first.
                        c.Width = 1;
                    }
                    c.Width = double.NaN;
                }
            }
        }
    }
}
