/*
 * Keeps a local clone of a Git repository of Excel workbooks in step with the server. Init pulls,
 * cloning first if the folder is missing. It then has the subclass's ChangeScript build client
 * JSON and server tables, writes and pushes that JSON, and loads the parsed sheets into the static
 * excel tables. Git runs as a child process through RepositorySet, which only logs its output.
 * ChangeScript has to fill sheets before DataSet reads it.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using NLog;
using Server.System;

namespace Server.Git;

public abstract class AbstractGit
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The clone lives in an "excel" folder under the application's base directory.
    /// </summary>
    private  string _repositoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "excel");
    public Crypto crypto = new Crypto();
    
    public string repositoryPath => _repositoryPath;
    public List<Sheet> sheets;
    /// <summary>
    /// Init checks this after Pull, ChangeScript and Push, and when it is true the whole sequence
    /// starts again from Pull.
    /// </summary>
    public bool isRestart;
    
    public void Init()
    {
        
        restart:
        isRestart = false;
        logger.Info("Pull");
        Pull();
        if (isRestart) goto restart;
        logger.Info("ChangeScript");
        string excel = ChangeScript();
        if (isRestart) goto restart;
        logger.Info("Push");
        Push(excel);
        if (isRestart) goto restart;
        logger.Info("DataSet");
        DataSet();
    }

    private void Pull()
    {
        // The clone happens only when the folder is missing. The local branch is then renamed to
        // main and set to track origin/main, so later plain pull and push commands need no branch
        // arguments.
        if (!Directory.Exists(_repositoryPath))
        {
            Directory.CreateDirectory(_repositoryPath);
            // The clone target is an absolute path, so no working directory is needed.
            RepositorySet($"clone \"{Statics.remoteUrl}\" \"{_repositoryPath}\"", null);
            RepositorySet("branch -m main", _repositoryPath);
            RepositorySet("branch --set-upstream-to=origin/main main", _repositoryPath);
        }

        // Pull runs on every call, including straight after a fresh clone.
        RepositorySet("pull", _repositoryPath);
    }

    private static void RepositorySet(string command, string workingDirectory)
    {
        // GIT_ASKPASS points Git at the echo command for credentials, so Git does not sit waiting
        // for typed input.
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = "git",
            Arguments = command,
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            EnvironmentVariables = { ["GIT_ASKPASS"] = "echo" }
        };

        using (Process process = new Process())
        {
            process.StartInfo = startInfo;
            process.Start();
            // All standard output is read before WaitForExit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            logger.Info(output);
            
        }

        
    }
    /// <summary>
    /// Returns the client JSON for Push, or an empty string to skip Push. It must also set sheets
    /// for DataSet.
    /// </summary>
    abstract public string ChangeScript();

    private void Push(string excel)
    {
        // An empty string means a workbook failed to load or the excel tables were not rebuilt, so
        // nothing is written, committed or pushed.
        if (excel == "") return;
        
        // Overwrites excel.json at the root of the clone so the following add, commit and push
        // include it.
        using (StreamWriter writer = new StreamWriter(repositoryPath+"/excel.json"))
        {
            writer.Write(excel);
            logger.Info("save file : " + repositoryPath + "/excel.json");
        }

        logger.Info("old data : \n" + ProtocolProcessor.cryptoData);
        // The compressed JSON replaces the data ProtocolProcessor holds.
        ProtocolProcessor.cryptoData = crypto.Compress(excel);
        logger.Info("new data : \n" + ProtocolProcessor.cryptoData);
        
        RepositorySet("add .", repositoryPath);
        RepositorySet("commit -m \"update excel data\"", repositoryPath);
        RepositorySet("push origin main", repositoryPath);
        logger.Info("version : " + ProtocolProcessor.version);
        // With no version in memory it is read from the row named "version"; otherwise the
        // in-memory version is written to row 1.
        if (ProtocolProcessor.version == "")
        {
            ProtocolProcessor.version = Statics.dynamicDataSQL.SelectName("version").value;
            logger.Info("Select version : " + ProtocolProcessor.version);
        }
        else
        {
            Statics.dynamicDataSQL.Update(1, ProtocolProcessor.version);
            logger.Info("Update version : " + ProtocolProcessor.version);
        }
    }
    
    /// <summary>
    /// Walks directoryPath recursively, collecting .xlsx files case-insensitively and skipping the
    /// .git folder. Errors are logged, and the files found up to that point are returned.
    /// </summary>
    public List<string> GetFiles(string directoryPath, string extension)
    {
        List<string> xlsxFiles = new List<string>();

        try
        {
            string[] files = Directory.GetFiles(directoryPath);
            foreach (string file in files)
            {
                if (Path.GetExtension(file).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    xlsxFiles.Add(file);
                }
            }

            string[] subDirectories = Directory.GetDirectories(directoryPath);
            foreach (string subDirectory in subDirectories)
            {
                if(subDirectory == directoryPath + @"\.git") continue;
                xlsxFiles.AddRange(GetFiles(subDirectory, extension));
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex);
        }

        return xlsxFiles;
    }

    /// <summary>
    /// Each static table takes the first sheet whose name equals its sheetName, in GetFiles order.
    /// A table with no matching sheet is not initialised.
    /// </summary>
    public void DataSet()    
    {
        // 장비 아이템
        var index = sheets.FindIndex(n => n.name == Statics.equipmentExcel.sheetName);
        if(index != -1) Statics.equipmentExcel.init(sheets[index]);
        // 겜블 시트
        index = sheets.FindIndex(n => n.name == Statics.randomRewardExcel.sheetName);
        if(index != -1) Statics.randomRewardExcel.init(sheets[index]);
        // 리워드 시트 
        index = sheets.FindIndex(n => n.name == Statics.rewardExcel.sheetName);
        if(index != -1) Statics.rewardExcel.init(sheets[index]);
        // 상점 시트
        index = sheets.FindIndex(n => n.name == Statics.shopItemExcel.sheetName);
        if(index != -1) Statics.shopItemExcel.init(sheets[index]);
        // 연금 아이템
        index = sheets.FindIndex(n => n.name == Statics.consumableItemExcel.sheetName);
        if(index != -1) Statics.consumableItemExcel.init(sheets[index]);
        // 재화 구입 시트
        index = sheets.FindIndex(n => n.name == Statics.resetShopItemExcel.sheetName);
        if(index != -1) Statics.resetShopItemExcel.init(sheets[index]);
    }
    

}
