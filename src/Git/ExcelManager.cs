/*
 * Reads every worksheet of one workbook with Aspose.Cells into Sheet objects. In each sheet, row 0
 * holds column names, row 2 each column's target in lower case, row 3 its type in lower case, and
 * data starts at row 4. Each data row becomes a name-to-value dictionary. It is keyed by the index
 * column when the first column is called "index", otherwise by position.
 */
using Aspose.Cells;
using NLog;

namespace Server.Git;

public class Sheet
{
    private string _name;
    private List<string> _variable;
    private List<string> _dataEnum;
    private List<string> _type;
    private Dictionary<long, Dictionary<string, object>> _dicViewer;
    
    public string name => _name;
    public List<string> variable => _variable;
    public List<string> dataEnum => _dataEnum;
    public List<string> type => _type;
    public Dictionary<long, Dictionary<string, object>> dicViewer => _dicViewer;
    
    public Sheet(string name, List<string> variable, List<string> dataEnum, List<string> type, Dictionary<long, Dictionary<string, object>> dicViewer)
    {
        _name = name;
        _variable = variable;
        _dataEnum = dataEnum;
        _type = type;
        _dicViewer = dicViewer;
    }

    public Sheet(Sheet sheet)
    {
        _name = new string(sheet.name);
        _variable = new List<string>(sheet.variable);
        _dataEnum = new List<string>(sheet.dataEnum);
        _type = new List<string>(sheet.type);
        // The outer row dictionary is copied, but the inner row dictionaries are still shared with
        // the source sheet.
        _dicViewer = new Dictionary<long, Dictionary<string, object>>(sheet.dicViewer);
    }
}
class ExcelManager
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private List<Sheet> _sheets;
    private string _pathFile;

    public List<Sheet> sheets => _sheets;

    /// <summary>
    /// An empty file means path is the workbook itself; otherwise the file name is joined on with a
    /// backslash.
    /// </summary>
    public ExcelManager(string path, string file = "")
    {
        if (file == "")
            _pathFile = path;
        else
            _pathFile = path + $"\\{file}";
    }

    public bool Play()
    {
        return ExcelLoad(_pathFile);
    }
    
    /// <summary>
    /// Opens the workbook at _pathFile. Any exception is logged and returns false, and _sheets may
    /// then hold the sheets read before the failure.
    /// </summary>
    public bool ExcelLoad(string path)
    {
        try
        {
            Workbook workbook = new Workbook(_pathFile);
            WorksheetCollection worksheets = workbook.Worksheets;
            _sheets = new List<Sheet>();
            for (int i = 0; i < worksheets.Count; i++)
            {
                List<string> variable = new List<string>();
                List<string> dataEnum = new List<string>();
                List<string> valueType = new List<string>();
                Dictionary<long, Dictionary<string, object>> values = new Dictionary<long, Dictionary<string, object>>();
                Worksheet worksheet = worksheets[i];

                // Both values are zero-based last indices, which is why the loops use <=; a sheet
                // with columns A to C gives 2.
                int row = worksheet.Cells.MaxDataRow;
                int column = worksheet.Cells.MaxDataColumn;
                
                for (int j = 0; j <= column; j++)
                {
                    variable.Add((string)worksheet.Cells[0, j].Value);
                    // An empty type or target cell makes ToLower throw, which fails the whole
                    // workbook.
                    valueType.Add(((string)worksheet.Cells[3, j].Value).ToLower());
                    dataEnum.Add(((string)worksheet.Cells[2, j].Value).ToLower());
                }
                
                // With an index column, a row's key is its index cell; without one, row 4 gets key
                // 0, row 7 gets key 3. A repeated key or column name makes Add throw.
                bool hasIndex = variable[0] == "index";
                for (int j = 4; j <= row; j++)
                {
                    Dictionary<string, object> rowValues = new Dictionary<string, object>();
                    for (int k = 0; k <= column; k++)
                    {
                        rowValues.Add(variable[k], worksheet.Cells[j, k].Value);
                    }
                    // The index cell must hold a boxed int for this cast to succeed.
                    values.Add(hasIndex ? (int)worksheet.Cells[j, 0].Value : j-4, rowValues);
                }
                
                Sheet sheet = new Sheet(worksheet.Name, variable, dataEnum, valueType, values);
                _sheets.Add(sheet);
                
 
            }
        }
        catch (Exception e)
        {
            logger.Error(e);
            return false;
        }
        

        return true;
    }

    
    
}
