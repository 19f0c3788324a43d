/*
 * Builds Excel import templates with SpreadsheetLight and reads the first worksheet of an uploaded
 * workbook back as a grid of strings. Each template is saved in an ImportTemplates folder under
 * the current directory, named by the UTC time to the millisecond, and the folder is trimmed
 * before each save. A template has a main sheet with one header row, plus one single-column sheet
 * for each info entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;

namespace Velvenor.NetCim6.Core
{
  class ImportHelper : IImportHelper
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public Stream CreateImportTemplate(ImportTemplateInfo templateInfo)
    {
      ReorganizeTemplateStore("ImportTemplates");
      // These timestamp names sort alphabetically in time order, which ReorganizeTemplateStore
      // relies on to find the oldest file.
      var fileName = Path.Combine("ImportTemplates", DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"));
      using (var doc = new SpreadsheetLight.SLDocument())
      {
        // A new document starts with default sheets; their names are captured before our sheets
        // are added so that only the generated sheets remain after the delete below.
        var generatedWorksheetNames = doc.GetSheetNames();

        WriteMainWorksheet(doc, templateInfo.MainWorksheetName, templateInfo.MainWorksheetHeaders);

        foreach (var pair in templateInfo.InfoWorksheets)
        {
          WriteInfoWorksheet(doc, pair.Key, pair.Value);
        }

        generatedWorksheetNames.ForEach(x => doc.DeleteWorksheet(x));
        // The main sheet was added first, so after the defaults are removed it is the first sheet
        // and the workbook opens on it.
        doc.SelectWorksheet(doc.GetSheetNames().First());

        doc.SaveAs(fileName);
      }

      // The caller owns the returned stream and must dispose it; the file stays on disk until
      // later calls prune it.
      return File.OpenRead(fileName);
    }

    public string[,] ReadFirstWorksheet(Stream stream)
    {
      string[,] values;
      using (var memoryStream = new MemoryStream())
      {
        // Buffering into a MemoryStream and rewinding it lets the document load from position 0,
        // whatever the state of the incoming stream.
        stream.CopyTo(memoryStream);
        memoryStream.Position = 0;

        using (var doc = new SpreadsheetLight.SLDocument(memoryStream))
        {
          doc.SelectWorksheet(doc.GetSheetNames().First());
          var stats = doc.GetWorksheetStatistics();
          // The array covers only the used range and is offset by its start, so a sheet whose data
          // begins at row 3, column 2 puts that cell at values[0,0].
          values = new string[stats.NumberOfRows, stats.NumberOfColumns];
          for (var i = stats.StartRowIndex; i <= stats.EndRowIndex; i++)
          {
            for (var j = stats.StartColumnIndex; j <= stats.EndColumnIndex; j++)
            {
              values[i - stats.StartRowIndex, j - stats.StartColumnIndex] = doc.GetCellValueAsString(SpreadsheetLight.SLConvert.ToCellReference(i, j));
            }
          }
        }
      }
      return values;
    }

    private static void ReorganizeTemplateStore(string path)
    {
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      var files = Directory.GetFiles(path);
      // At ten or more files, only the single oldest one is deleted per call, so once ten exist
      // the folder stays at ten after each save.
      if (files.Count() >= 10)
      {
        var orderedFiles = files.OrderBy(fileName => fileName);
        File.Delete(orderedFiles.First());
      }
    }

    /// <summary>
    /// Headers go across row 1 from column 1, each column 30 wide.
    /// </summary>
    private static void WriteMainWorksheet(SpreadsheetLight.SLDocument doc, string name, string[] headers)
    {
      doc.AddWorksheet(name);

      for (var i = 0; i < headers.Length; i++)
      {
        doc.SetCellValue(SpreadsheetLight.SLConvert.ToCellReference(1, i + 1), headers[i]);
        doc.SetColumnWidth(i + 1, 30);
      }
    }

    /// <summary>
    /// Values go down column 1 from row 1.
    /// </summary>
    private static void WriteInfoWorksheet(SpreadsheetLight.SLDocument doc, string title, string[] values)
    {
      doc.AddWorksheet(title);
      doc.SetColumnWidth(1, 30);

      for (var i = 0; i < values.Length; i++)
      {
        doc.SetCellValue(SpreadsheetLight.SLConvert.ToCellReference(i + 1, 1), values[i]);
      }
    }
  }

  /// <summary>
  /// Each InfoWorksheets key becomes a sheet title and its array fills that sheet's first column.
  /// </summary>
  internal struct ImportTemplateInfo
  {
    public string MainWorksheetName { get; set; }
    public string[] MainWorksheetHeaders { get; set; }
    public IDictionary<string, string[]> InfoWorksheets { get; set; }
  }
}
