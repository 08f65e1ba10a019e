using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Web;
using Bingo.Infrastructure.Emails;

/// <summary>
/// Starts the timed notice task when the site starts.
/// </summary>
public class Global : HttpApplication
{
    /// <summary>
    /// Held for the life of the application, so that the timer keeps running.
    /// </summary>
    private static Timer _noticeTimer;

    protected void Application_Start(object sender, EventArgs e)
    {
        ITimingMailTask task = new Notice48Hour(int.Parse(ConfigurationManager.AppSettings["NoticeInterval"]), ConfigurationManager.AppSettings["NoticeEmailName"]);
        _noticeTimer = new Timer(task.DoTask, new BingoEmail(task.EmailName, Path.Combine(HttpRuntime.AppDomainAppPath, "templates")), 0, task.Interval);
    }
}
