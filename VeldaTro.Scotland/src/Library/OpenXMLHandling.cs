using System;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using VeldaTro.Scotland.Portable.Library;

namespace VeldaTro.Scotland.Library
{
    static public class OpenXMLHandling
    {
        // one sheet a table, named after it, with a header row of the column
        // names. Every cell is written as text, as the reports hold text.
        static public void CreateExcelDocument(DataSet ds, string strPath)
        {
            using SpreadsheetDocument sd = SpreadsheetDocument.Create(strPath, SpreadsheetDocumentType.Workbook);
            WorkbookPart wbp = sd.AddWorkbookPart();
            wbp.Workbook = new Workbook();
            Sheets sheets = wbp.Workbook.AppendChild(new Sheets());
            uint nSheet = 1;
            foreach (DataTable dt in ds.Tables)
            {
                WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                wsp.Worksheet = new Worksheet(sheetData);
                sheets.Append(new Sheet() { Id = wbp.GetIdOfPart(wsp), SheetId = nSheet++, Name = dt.TableName });

                sheetData.Append(MakeRow(dt.Columns.Cast<DataColumn>().Select(dc => dc.ColumnName)));
                foreach (DataRow dr in dt.Rows)
                    sheetData.Append(MakeRow(dr.ItemArray.Select(o => o == DBNull.Value ? "" : o.ToString())));
            }
        }

        static Row MakeRow(System.Collections.Generic.IEnumerable<string> astrValues)
        {
            // Inline strings need no shared string table, so each cell stands on its own.
            return new Row(astrValues.Select(strValue => new Cell()
            {
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(strValue))
            }));
        }

        // the settings' spreadsheet program is started on the file; with none set,
        // the system opens it with whatever it uses for .xlsx files.
        static public void ViewFileInExcel(ProjectSettings ps, string strPath)
        {
            string strFull = System.IO.Path.GetFullPath(strPath);
            System.Diagnostics.ProcessStartInfo psi;
            if (string.IsNullOrWhiteSpace(ps.StrSpreadsheetProgram))
                psi = new System.Diagnostics.ProcessStartInfo(strFull) { UseShellExecute = true };
            else
            {
                psi = new System.Diagnostics.ProcessStartInfo(ps.StrSpreadsheetProgram);
                psi.ArgumentList.Add(strFull);
            }
            System.Diagnostics.Process.Start(psi);
        }
    }
}
