/*
 * Turns every workbook in the clone into client JSON and server tables. The first column's target
 * routes each sheet. "server" sheets go to SQL, "client" sheets go to JSON, and "all" sheets go to
 * both, with server-only columns removed from the client copy. The result maps sheet name to rows.
 * It is an empty string when any workbook fails to load or the SQL rebuild fails.
 */
using Newtonsoft.Json;
using Npgsql;
using NLog;
using Server.System;

namespace Server.Git;

public class XlsxToJson : AbstractGit
{
    public override string ChangeScript()
    {
        List<string> paths = GetFiles(repositoryPath, ".xlsx");
        Dictionary<string, Dictionary<long, Dictionary<string, object>>> dicClient = new Dictionary<string, Dictionary<long, Dictionary<string, object>>>();
        List<Sheet> sheetServer = new List<Sheet>();
        // Reset on each call so a restarted Init does not collect sheets twice.
        sheets = new List<Sheet>();
        for (int i = 0; i < paths.Count; i++)
        {
            ExcelManager manager = new ExcelManager(paths[i], "");
            if (manager.Play())
            {
                var viewers = manager.sheets;
                sheets.AddRange(viewers);
                for (int j = 0; j < viewers.Count; j++)
                { 
                    // Only the first column's target routes a sheet; any other value puts it in
                    // neither output, though it stays in sheets for DataSet.
                    switch (viewers[j].dataEnum[0])
                    {
                        case "server" :
                            sheetServer.Add(viewers[j]);
                            break;
                        case "client" :
                            // A sheet name already used by another workbook makes Add throw out of
                            // this method.
                            dicClient.Add(viewers[j].name, viewers[j].dicViewer);
                            break;
                        case "all" :
                            // Rows are copied so removing server columns leaves the rows sent to
                            // SQL whole. With index (all), name (all) and price (server), client
                            // rows keep index and name.
                            Dictionary<long, Dictionary<string, object>> clientRows = new Dictionary<long, Dictionary<string, object>>();
                            foreach (var pair in viewers[j].dicViewer)
                            {
                                clientRows.Add(pair.Key, new Dictionary<string, object>(pair.Value));
                            }
                            for (int k = 1; k < viewers[j].dataEnum.Count; k++)
                            {
                                if (viewers[j].dataEnum[k] == "server")
                                {
                                    foreach (var pair in clientRows)
                                    {
                                        pair.Value.Remove(viewers[j].variable[k]);
                                    }
                                }
                            }
                            
                            dicClient.Add(viewers[j].name, clientRows);
                            sheetServer.Add(viewers[j]);
                            break;
                    }
                }

            }
            else { return ""; }
        }

        // The schema is rebuilt only when there is at least one server sheet.
        if (sheets != null && sheetServer.Count != 0)
        {
            ExcelSQL sql = new ExcelSQL(sheetServer);
            if (!sql.DataUpdate()) return "";
        }
        return JsonConvert.SerializeObject(dicClient);
    }
}
