// Stands in for SpreadsheetLight: the SLDocument members ImportHelper calls, reading and writing .xlsx through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
  /// <summary>
  /// Keeps each sheet only as cell text keyed by row and column, plus column widths. Unlike
  /// SpreadsheetLight, it holds no styles, number types or formulas. A loaded cell keeps just its
  /// stored value text, and SaveAs writes every cell as an inline string with no styles part.
  /// </summary>
  public class SLDocument : IDisposable
  {
    private class SLSheet
    {
      public string Name;
      public SortedDictionary<(int Row, int Column), string> Cells = new SortedDictionary<(int, int), string>();
      public SortedDictionary<int, double> Widths = new SortedDictionary<int, double>();
    }

    private readonly List<SLSheet> sheets = new List<SLSheet>();
    private SLSheet current;

    public SLDocument()
    {
      AddWorksheet("Sheet1");
    }

    public SLDocument(Stream stream)
    {
      using (var doc = SpreadsheetDocument.Open(stream, false))
      {
        var book = doc.WorkbookPart;
        var shared = book.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(x => x.InnerText).ToList();
        foreach (var sheet in book.Workbook.Sheets.Elements<Sheet>())
        {
          AddWorksheet(sheet.Name);
          var r = 0;
          foreach (var row in ((WorksheetPart)book.GetPartById(sheet.Id)).Worksheet.Descendants<Row>())
          {
            r = (int?)row.RowIndex?.Value ?? r + 1;
            var c = 0;
            foreach (var cell in row.Elements<Cell>())
            {
              c = cell.CellReference == null ? c + 1 : SLConvert.ToRowColumn(cell.CellReference).Column;
              var value = cell.CellValue?.Text ?? "";
              current.Cells[(r, c)] = cell.DataType?.Value == CellValues.SharedString ? shared[int.Parse(value)]
                : cell.DataType?.Value == CellValues.InlineString ? cell.InlineString.InnerText : value;
            }
          }
        }
      }
      current = sheets[0];
    }

    public List<string> GetSheetNames() => sheets.Select(x => x.Name).ToList();

    private SLSheet Find(string name) => sheets.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Adds the sheet and selects it.</summary>
    public bool AddWorksheet(string worksheetName)
    {
      if (Find(worksheetName) != null) return false;
      sheets.Add(current = new SLSheet { Name = worksheetName });
      return true;
    }

    /// <summary>The selected sheet can't be deleted.</summary>
    public bool DeleteWorksheet(string worksheetName)
    {
      var sheet = Find(worksheetName);
      return sheet != null && sheet != current && sheets.Remove(sheet);
    }

    public bool SelectWorksheet(string worksheetName)
    {
      var sheet = Find(worksheetName);
      if (sheet != null) current = sheet;
      return sheet != null;
    }

    public bool SetCellValue(string cellReference, string data)
    {
      current.Cells[SLConvert.ToRowColumn(cellReference)] = data;
      return true;
    }

    public string GetCellValueAsString(string cellReference) =>
      current.Cells.TryGetValue(SLConvert.ToRowColumn(cellReference), out var value) ? value : "";

    public bool SetColumnWidth(int columnIndex, double columnWidth)
    {
      current.Widths[columnIndex] = columnWidth;
      return true;
    }

    public SLWorksheetStatistics GetWorksheetStatistics()
    {
      var keys = current.Cells.Keys;
      return keys.Count == 0 ? new SLWorksheetStatistics()
        : new SLWorksheetStatistics { StartRowIndex = keys.Min(x => x.Row), EndRowIndex = keys.Max(x => x.Row), StartColumnIndex = keys.Min(x => x.Column), EndColumnIndex = keys.Max(x => x.Column) };
    }

    public void SaveAs(string fileName)
    {
      using (var doc = SpreadsheetDocument.Create(fileName, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
      {
        var book = doc.AddWorkbookPart();
        var list = new Sheets();
        book.Workbook = new Workbook(new BookViews(new WorkbookView { ActiveTab = (uint)sheets.IndexOf(current) }), list);
        uint id = 1;
        foreach (var sheet in sheets)
        {
          var part = book.AddNewPart<WorksheetPart>();
          var data = new SheetData(sheet.Cells.GroupBy(x => x.Key.Row).Select(r => new Row(r.Select(c => new Cell
          {
            CellReference = SLConvert.ToCellReference(r.Key, c.Key.Column),
            DataType = CellValues.InlineString,
            InlineString = new InlineString(new Text(c.Value))
          })) { RowIndex = (uint)r.Key }));
          part.Worksheet = sheet.Widths.Count == 0 ? new Worksheet(data) : new Worksheet(new Columns(sheet.Widths.Select(w =>
            new Column { Min = (uint)w.Key, Max = (uint)w.Key, Width = w.Value, CustomWidth = true })), data);
          list.Append(new Sheet { Name = sheet.Name, SheetId = id++, Id = book.GetIdOfPart(part) });
        }
      }
    }

    public void Dispose()
    {
    }
  }

  /// <summary>Used range of a sheet, 1-based; -1 and no rows when the sheet is empty.</summary>
  public class SLWorksheetStatistics
  {
    public int StartRowIndex { get; internal set; } = -1;
    public int EndRowIndex { get; internal set; } = -1;
    public int StartColumnIndex { get; internal set; } = -1;
    public int EndColumnIndex { get; internal set; } = -1;
    public int NumberOfRows => StartRowIndex < 1 ? 0 : EndRowIndex - StartRowIndex + 1;
    public int NumberOfColumns => StartColumnIndex < 1 ? 0 : EndColumnIndex - StartColumnIndex + 1;
  }

  public static class SLConvert
  {
    public static string ToCellReference(int rowIndex, int columnIndex)
    {
      var name = "";
      for (; columnIndex > 0; columnIndex = (columnIndex - 1) / 26) name = (char)('A' + (columnIndex - 1) % 26) + name;
      return name + rowIndex;
    }

    internal static (int Row, int Column) ToRowColumn(string cellReference)
    {
      int column = 0, i = 0;
      for (; i < cellReference.Length && char.IsLetter(cellReference[i]); i++) column = column * 26 + char.ToUpperInvariant(cellReference[i]) - 'A' + 1;
      return (int.Parse(cellReference.Substring(i)), column);
    }
  }
}
