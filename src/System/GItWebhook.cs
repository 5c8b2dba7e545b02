/*
 * Handles the repository webhook that triggers a reload of sheet data. Init creates the XlsxToJson
 * converter and the ready success response, then starts the first conversion run on a thread.
 * Process later either starts a fresh run or flags the running one to restart. Init must run
 * before Process, which reads thread, git and successResp.
 */
using NLog;
using Server.Git;
using Server.System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Server.System;

public class GItWebhook
{
    private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Starts true, and Process flips it on each call, so only every other call goes on to update
    /// and the rest just return success.
    /// </summary>
    public static bool isUpdate = true;

    public static Thread thread;
    private static AbstractGit git;
    public static ErrorResp successResp;


    // Gitea's calls can come in on several request threads at once: one at a time flips isUpdate
    // and checks or starts the update thread.
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static string Process(HttpContext context)
    {
        isUpdate = !isUpdate;
        if (isUpdate) {
            return successResp.ToJson();
        }

        string resp;
        try
        {
            string version = context.Request.Headers["X-Gitea-Delivery"];
            logger.Info("SaveVersion : " + version);
            resp = successResp.ToJson();

            // A header value that is empty or shorter than 15 characters is skipped but still
            // answered with success.
            if (version == "" || version.Length < 15)
                return resp;

            // Stored in ProtocolProcessor before the thread state is checked.
            ProtocolProcessor.version = version;

            // 스레드가 실행 안되어 있으면 실행
            // 되어 있으면 Restart 시켜주기
            if (thread.ThreadState == global::System.Threading.ThreadState.Stopped) { // 실행완료
                logger.Info("new excel update");
                // A Thread object cannot be started twice, so a finished run needs a new Thread.
                thread = new Thread(git.Init);
                thread.Start();
            }
            else if (thread.ThreadState == global::System.Threading.ThreadState.WaitSleepJoin || thread.ThreadState == global::System.Threading.ThreadState.Running) {
                logger.Info("new excel restart");
                // The running converter is only flagged here. A thread in any other state, such as
                // Unstarted, is left alone.
                git.isRestart = true;
            }

        }
        catch (RuntimeException e)
        {
            // A RuntimeException carries its own details into the response. Other exceptions get a
            // generic ErrorResp, and only the log holds the detail.
            resp = new ErrorResp(e).ToJson();
            logger.Error("GetErrorResponse : " + resp);
        }
        catch (Exception e)
        {
            resp = new ErrorResp().ToJson();
            logger.Error("GetErrorResponse : " + e.ToString());
        }

        return resp;
    }

    public static void Init()
    {
        git = new XlsxToJson();

        thread = new Thread(git.Init);

        successResp = new ErrorResp();
        // Built once and reused for every success reply.
        successResp.status = (int)Error.Success;
        successResp.message = "Success";
        thread.Start();
    }
}
