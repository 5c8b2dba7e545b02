using System.Text;
using Newtonsoft.Json;
using Npgsql;
using NLog;
using Server.System;

namespace Server.Git;

public class ExcelSQL
{
    List<Sheet> sheets;
    
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    public ExcelSQL(List<Sheet> sheets)
    {
        this.sheets = sheets;
    }

    /// <summary>
    /// Rebuilds the excel schema from scratch and sends one batch of CREATE and INSERT statements
    /// per sheet. Returns false when the rebuild failed.
    /// </summary>
    public bool DataUpdate()
    {
        using (NpgsqlConnection connection = new NpgsqlConnection(Statics.EXCEL_SQL_URL))
        {
            try
            {
                // If this fails the catch logs it and returns false, so the caller does not push the JSON.
                connection.Open();
                
                var sql = "CREATE TABLE excel.";
                var insert = "INSERT INTO excel.";
                StringBuilder str = new StringBuilder();
                StringBuilder insertStr = new StringBuilder();
                
                // The schema is dropped first so renamed or removed columns never linger; CASCADE
                // also drops anything that depends on it. The first sync finds no schema to drop.
                ExecuteNonQuery(connection, "DROP SCHEMA IF EXISTS excel CASCADE;CREATE SCHEMA excel AUTHORIZATION manager;");
                for (int i = 0; i < sheets.Count; i++)
                {
                    // Client-only columns are skipped, so the first column written is the first
                    // server one and only the columns after it get a leading comma.
                    int first = sheets[i].dataEnum.FindIndex(n => n != "client");
                    insertStr = new StringBuilder();
                    insertStr.Append("(");
                    // 테이블 생성 관련 코드
                    str.Append(sql);
                    str.Append(sheets[i].name);
                    str.Append("(");
                    // 데이터 삽입 관련 코드

                    for (int j = 0; j < sheets[i].variable.Count; j++)
                    {
                        
                        // Client-only columns are left out of both the table and the insert.
                        if (sheets[i].dataEnum[j] == "client") continue;
                        // A long column named "index" becomes the serial key; it gets no leading
                        // comma, so it is expected to be the first server column.
                        if(sheets[i].type[j] == "long" && sheets[i].variable[j] == "index")
                        {
                            str.Append($"\"index\" SERIAL PRIMARY KEY");
                            insertStr.Append("index");
                            continue;
                        }
                        
                        if (j != first)
                        {
                            str.Append(",");
                            insertStr.Append(", ");
                        }
                        switch (sheets[i].type[j])
                        {
                            case "bool":
                                str.Append($"\"{sheets[i].variable[j]}\" BOOL ");
                                break;
                            case "int":
                                str.Append($"\"{sheets[i].variable[j]}\" INT ");
                                break;
                            case "long":
                                str.Append($"\"{sheets[i].variable[j]}\" INT8 ");
                                break;
                            case "float":
                                str.Append($"\"{sheets[i].variable[j]}\" FLOAT4 ");
                                break;
                            case "string":
                            case "json":
                                // Strings and JSON are capped at 255 characters; longer values
                                // make the insert fail.
                                str.Append($"\"{sheets[i].variable[j]}\" VARCHAR(255) ");
                                break;
                            case "enum":
                                str.Append($"\"{sheets[i].variable[j]}\" INT2 ");
                                break;
                            case "text":
                                str.Append($"\"{sheets[i].variable[j]}\" TEXT ");
                                break;
                            case "time":
                                str.Append($"\"{sheets[i].variable[j]}\" timestamp ");
                                break;
                            // An unknown type adds the column name to the insert list but no
                            // column, so the statement will not match.
                            default:
                                logger.Error("unknown data " + sheets[i].type[j]);
                                break;
                        }
                        
                        insertStr.Append($"\"{sheets[i].variable[j]}\"");
                    }
                    str.Append(");\n");
                    // A sheet with no data rows gets its table and no INSERT.
                    if (sheets[i].dicViewer.Count == 0) continue;
                    
                    insertStr.Append(") VALUES ");
                    
                    bool isFirstRow = true;
                    
                    
                    str.Append(insert);
                    str.Append(sheets[i].name);
                    str.Append(insertStr.ToString());
                    
                    foreach (var pair in sheets[i].dicViewer)
                    {
                        
                        // Commas go only between value tuples, not before the first row.
                        if(isFirstRow) isFirstRow = !isFirstRow;
                        else str.Append(", ");
                        str.Append("(");
                        for (int j = 0; j < sheets[i].variable.Count; j++)
                        {
                            if (sheets[i].dataEnum[j] == "client") continue;
                            if(j != first) str.Append(", ");
                            switch (sheets[i].type[j])
                            {
                                case "bool" :
                                case "int" :
                                case "long" :
                                case "float" :
                                case "enum" :
                                    // Numbers and booleans go in as their .NET text form, which
                                    // depends on the current culture; for example 1.5 may come out
                                    // as 1,5 under some cultures. An empty cell goes in as NULL.
                                    str.Append($"{pair.Value[sheets[i].variable[j]] ?? "NULL"}");
                                    break; 
                                case "string" :
                                case "json" :
                                case "text" :
                                    // Single quotes are doubled so values cannot end the literal;
                                    // a null cell becomes an empty string.
                                    str.Append($"'{Convert.ToString(pair.Value[sheets[i].variable[j]])?.Replace("'", "''")}'");
                                    break; 
                                case "time" :
                                    // A time cell has to hold a DateTime, or the cast throws and
                                    // the whole batch is dropped; an empty cell goes in as NULL.
                                    str.Append(pair.Value[sheets[i].variable[j]] == null ? "NULL" : $"'{((DateTime)pair.Value[sheets[i].variable[j]]).ToString("yyyy-MM-dd HH:mm:ss")}'");
                                    break;
                                default:
                                    logger.Error("unknown data value " + sheets[i].type[j]);
                                    break;
                            }
                        }
                        str.Append(")");
                    }
                    str.Append(";");
                }
                // All sheets go in one command, so one bad statement stops the rest from running.
                ExecuteNonQuery(connection, str.ToString());
            }
            catch (Exception ex)
            {
                logger.Error("Error: " + ex.Message);
                return false;
            }
        }
        return true;
    }
    
    private void ExecuteNonQuery(NpgsqlConnection connection, string query)
    {
        using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
        {
            logger.Info(query);
            command.ExecuteNonQuery();
        }
    }
}
