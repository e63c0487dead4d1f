// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel), which needs Excel itself and is
// not served here. It holds only the members that MainWindow calls. Cells live in memory, so Find and Cells
// agree; it opens no template and saves no workbook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlOpenXMLWorkbook }

    public enum XlSaveAsAccessMode { xlNoChange }

    public enum XlFindLookIn { xlFormulas }

    public enum XlLookAt { xlPart }

    public enum XlSearchOrder { xlByRows }

    public enum XlSearchDirection { xlNext }

    public class Application
    {
        public bool DisplayAlerts { get; set; }
        public bool Interactive { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        public Workbook Open(string Filename)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        public object ActiveSheet { get; } = new Worksheet();

        public void SaveAs(object Filename, XlFileFormat FileFormat, object Password, object WriteResPassword,
                           bool ReadOnlyRecommended, bool CreateBackup, XlSaveAsAccessMode AccessMode,
                           object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout,
                           object Local)
        {
            // The stand-in writes no file.
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class Worksheet
    {
        public Range Cells { get; } = new Range(new List<Range>(), 1, 1);

        public Range UsedRange
        {
            get { return Cells; }
        }
    }

    public class Range
    {
        // Every cell of the sheet that has been reached, shared by all its ranges.
        private readonly List<Range> sheetCells;

        public Range(List<Range> sheetCells, int row, int column)
        {
            this.sheetCells = sheetCells;
            Row = row;
            Column = column;
        }

        public int Row { get; }
        public int Column { get; }
        public object value { get; set; }
        public object NumberFormat { get; set; }

        public Range this[int row, int column]
        {
            get
            {
                Range cell = sheetCells.Find(c => c.Row == row && c.Column == column);
                if (cell == null)
                {
                    cell = new Range(sheetCells, row, column);
                    sheetCells.Add(cell);
                }
                return cell;
            }
        }

        /// <summary>
        /// The first cell, by rows, whose text holds What; null when there is none.
        /// </summary>
        public Range Find(object What, object After, XlFindLookIn LookIn, XlLookAt LookAt, XlSearchOrder SearchOrder,
                          XlSearchDirection SearchDirection, bool MatchCase, bool MatchByte, bool SearchFormat)
        {
            StringComparison comparison = MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return sheetCells.Where(c => Convert.ToString(c.value, CultureInfo.InvariantCulture).IndexOf((string)What, comparison) >= 0)
                             .OrderBy(c => c.Row).ThenBy(c => c.Column).FirstOrDefault();
        }
    }
}

namespace System.Runtime.InteropServices
{
    /// <summary>
    /// Stand-in for the COM release that MainWindow applies to Excel's objects: those of the stand-in above are
    /// plain .NET objects, which the real Marshal.ReleaseComObject refuses, and hold nothing to release.
    /// </summary>
    internal static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            return 0;
        }
    }
}
