// Stand-in for Aspose.Cells, a paid product that no registry here serves. It holds only the
// members that src/Git/ExcelManager.cs calls and reads real .xlsx files through ClosedXML.
using ClosedXML.Excel;

namespace Aspose.Cells;

public class Workbook
{
    public WorksheetCollection Worksheets { get; }

    public Workbook(string path)
    {
        using var workbook = new XLWorkbook(path);
        Worksheets = new WorksheetCollection(workbook.Worksheets.Select(n => new Worksheet(n)).ToList());
    }
}

public class WorksheetCollection
{
    private readonly List<Worksheet> worksheets;

    internal WorksheetCollection(List<Worksheet> worksheets) => this.worksheets = worksheets;

    public int Count => worksheets.Count;

    public Worksheet this[int index] => worksheets[index];
}

public class Worksheet
{
    public string Name { get; }
    public Cells Cells { get; }

    internal Worksheet(IXLWorksheet sheet)
    {
        Name = sheet.Name;
        Cells = new Cells(sheet);
    }
}

/// <summary>
/// The values are read when the workbook is opened, so the file is closed afterwards. Indexes are
/// 0-based; MaxDataRow and MaxDataColumn are the last used ones, -1 on an empty sheet.
/// </summary>
public class Cells
{
    private readonly Dictionary<(int, int), Cell> cells = new();

    public int MaxDataRow { get; } = -1;
    public int MaxDataColumn { get; } = -1;

    internal Cells(IXLWorksheet sheet)
    {
        foreach (var cell in sheet.CellsUsed())
        {
            int row = cell.Address.RowNumber - 1, column = cell.Address.ColumnNumber - 1;
            cells[(row, column)] = new Cell(ToValue(cell.Value));
            MaxDataRow = Math.Max(MaxDataRow, row);
            MaxDataColumn = Math.Max(MaxDataColumn, column);
        }
    }

    public Cell this[int row, int column] => cells.TryGetValue((row, column), out var cell) ? cell : new Cell(null);

    private static object ToValue(XLCellValue value)
    {
        switch (value.Type)
        {
            case XLDataType.Blank: return null;
            case XLDataType.Boolean: return value.GetBoolean();
            case XLDataType.DateTime: return value.GetDateTime();
            case XLDataType.Text: return value.GetText();
            case XLDataType.Number:
                double number = value.GetNumber();
                if (number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue)
                    return (int)number;
                return number;
            default: return value.ToString();
        }
    }
}

public class Cell
{
    public object Value { get; }

    internal Cell(object value) => Value = value;
}
