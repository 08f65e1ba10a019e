/*
 * xUnit tests that run the notice task once or twice against fresh database rows, then check the
 * rows it changes, the mails it drops into the pickup folder and its error log. Each test starts
 * from empty tables with ids restarted, so users 1 to 3, administrator 1 and reward 1 are known by
 * number. Running the task twice checks that no work is done twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bingo.Infrastructure.Emails;
using QuasaLia.WADAL;
using Xunit;

/// <summary>
/// Runs the timed notice task on rows put into the test database (db/start.sh) and checks the
/// rows it changes and the mails in the pickup folder.
/// </summary>
public class Notice48HourTests
{
    /// <summary>
    /// Base directory of the test run; the mail pickup folder, App_Data and the templates all sit
    /// under it.
    /// </summary>
    private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// xUnit builds a new instance for each test, so this clears the tables and folders before
    /// every test; RESTART IDENTITY makes the inserted users get ids 1, 2 and 3.
    /// </summary>
    public Notice48HourTests()
    {
        DbHelperSQL.ExecuteSql("TRUNCATE users, administrators, project, projectreward, projectback, projectnoticesubscribe,"
            + " projectnoticeinfo, subscribe, message, emaillist RESTART IDENTITY CASCADE");
        foreach (string folder in new[] { "mail", "App_Data" })
        {
            if (Directory.Exists(Path.Combine(Folder, folder)))
            {
                Directory.Delete(Path.Combine(Folder, folder), true);
            }
        }
        // Users 1 to 3: the owner, a backer with a balance of 50 and a follower; administrator 1.
        DbHelperSQL.ExecuteSql("INSERT INTO users (nickname, email, balance) VALUES ('Owner', 'owner@wa.test', 0),"
            + " ('Backer', 'backer@wa.test', 50), ('Follower', 'follower@wa.test', 0);"
            + " INSERT INTO administrators (loginname) VALUES ('editor')");
    }

    /// <summary>
    /// Calls DoTask once directly, with the same kind of BingoEmail that Global hands the timer;
    /// the 60000 interval is not used here.
    /// </summary>
    private static void RunTask()
    {
        Notice48Hour task = new Notice48Hour(60000, "noreply@wa.test");
        task.DoTask(new BingoEmail(task.EmailName, Path.Combine(Folder, "templates")));
    }

    /// <summary>
    /// The owner is always user 1 and the editor is the administrator's login. A dueInDays of -1
    /// gives a date a day past, and 0 gives the current time, which has passed by the time the task
    /// runs.
    /// </summary>
    private static int AddProject(string name, int dueInDays, decimal goal)
    {
        return (int)Scalar("INSERT INTO project (projectname, userid, duedate, projectgoal, editor, status)"
            + " VALUES (@p0, 1, now() + @p1 * interval '1 day', @p2, 'editor', 'Open') RETURNING projectid", name, dueInDays, goal);
    }

    /// <summary>
    /// Returns the first column of the first row; throws when the query returns no row.
    /// </summary>
    private static object Scalar(string sql, params object[] values)
    {
        return DbHelperSQL.Query(sql, values).Tables[0].Rows[0][0];
    }

    /// <summary>
    /// The mails in the pickup folder to that address.
    /// </summary>
    private static List<string> MailsTo(string address)
    {
        string folder = Path.Combine(Folder, "mail");
        // No folder means no mail was written yet; otherwise each file is matched by its To header
        // text.
        return !Directory.Exists(folder) ? new List<string>()
            : Directory.GetFiles(folder).Select(File.ReadAllText).Where(m => m.Contains("To: " + address)).ToList();
    }

    [Fact]
    public void UpdateMailIsSentOnceAndAFailedSendStaysUnsent()
    {
        // Goal 100, backs 10 + 5 = 15 and due tomorrow, so the project is neither due nor failed
        // and only the subscriptions are mailed.
        int kite = AddProject("Kite", 1, 100);
        DbHelperSQL.ExecuteSql("INSERT INTO projectback (projectid, userid, amount, status) VALUES (@p0, 2, 10, 'Open'), (@p0, 3, 5, 'Open');"
            + " INSERT INTO subscribe (projectid, email) VALUES (@p0, 'fan@wa.test'), (@p0, 'not an address')", kite);

        RunTask();
        RunTask();

        string mail = Assert.Single(MailsTo("fan@wa.test"));
        Assert.Contains("Subject: Update of project Kite", mail);
        Assert.Contains("it has 2 backs now", mail);
        Assert.Equal(true, Scalar("SELECT sent FROM subscribe WHERE email = 'fan@wa.test'"));
        Assert.Equal(false, Scalar("SELECT sent FROM subscribe WHERE email = 'not an address'"));
        // Splitting on the marker gives one more piece than its count; the bad address fails once
        // per run, so the count is 2.
        Assert.Equal(2, File.ReadAllText(Path.Combine(Folder, "App_Data", "error.log")).Split(new[] { "通知邮件发送失败" }, StringSplitOptions.None).Length - 1);
        Assert.Equal("Open", Scalar("SELECT status FROM project"));
    }

    [Fact]
    public void OverdueProjectBelowGoalFailsAndRefundsItsBackersOnce()
    {
        // Kite is a day overdue with 20 of 1000 backed, so it fails; Later is not yet due.
        int kite = AddProject("Kite", -1, 1000);
        int later = AddProject("Later", 1, 1000);
        // The backer already has a notice for Kite; the follower has none.
        DbHelperSQL.ExecuteSql("INSERT INTO projectback (projectid, userid, amount, status) VALUES (@p0, 2, 20, 'Open');"
            + " INSERT INTO projectnoticesubscribe (projectid, userid) VALUES (@p0, 2), (@p0, 3);"
            + " INSERT INTO projectnoticeinfo (objectid, userid, noticecategory) VALUES (@p0, 2, 'Old')", kite);

        RunTask();
        RunTask();

        Assert.Equal("Failed", Scalar("SELECT status FROM project WHERE projectid = @p0", kite));
        Assert.Equal("Open", Scalar("SELECT status FROM project WHERE projectid = @p0", later));
        // Backer 2 already had a notice for Kite, so no new one is added for them.
        Assert.Equal("Old", Scalar("SELECT string_agg(noticecategory, ',') FROM projectnoticeinfo WHERE userid = 2"));
        Assert.Equal("Fail", Scalar("SELECT string_agg(noticecategory, ',') FROM projectnoticeinfo WHERE userid = 3 AND objectid = @p0", kite));
        Assert.Equal("Failed", Scalar("SELECT status FROM projectback"));
        // A balance of 50 plus the refunded back of 20 gives 70; a second refund would give 90.
        Assert.Equal(70m, Scalar("SELECT balance FROM users WHERE userid = 2"));
        // Owner 1 gets a System message from itself and backer 2 gets a Project message; follower
        // 3, who has no back, gets none.
        Assert.Equal("1>1 System,1>2 Project", Scalar("SELECT string_agg(\"from\" || '>' || \"to\" || ' ' || msgcategory, ',' ORDER BY id) FROM message"));
        Assert.Contains("Subject: Your project Kite failed", Assert.Single(MailsTo("owner@wa.test")));
        Assert.Contains("The project Kite by Owner did not reach its goal", Assert.Single(MailsTo("backer@wa.test")));
    }

    [Fact]
    public void OverdueProjectThatMetItsGoalSucceedsEvenWhenABackHasNoReward()
    {
        // Backs of 600 + 400 = 1000 reach the goal of 1000 exactly, and that counts as success.
        int kite = AddProject("Kite", 0, 1000);
        DbHelperSQL.ExecuteSql("INSERT INTO projectreward (projectid, description) VALUES (@p0, 'A signed kite');"
            + " INSERT INTO projectback (projectid, userid, rewardid, amount, status) VALUES (@p0, 2, 1, 600, 'Open'), (@p0, 3, NULL, 400, 'Open');"
            + " INSERT INTO projectnoticesubscribe (projectid, userid) VALUES (@p0, 3)", kite);

        RunTask();

        Assert.Equal("CurSuccess", Scalar("SELECT status FROM project"));
        Assert.Equal("Success", Scalar("SELECT string_agg(noticecategory, ',') FROM projectnoticeinfo WHERE userid = 3"));
        Assert.Equal("Success,Success", Scalar("SELECT string_agg(status, ',') FROM projectback"));
        // On success the backer's balance of 50 is left unchanged.
        Assert.Equal(50m, Scalar("SELECT balance FROM users WHERE userid = 2"));
        Assert.Equal("1>1 System,1>2 Project,1>3 Project", Scalar("SELECT string_agg(\"from\" || '>' || \"to\" || ' ' || msgcategory, ',' ORDER BY id) FROM message"));
        Assert.Contains("1000.00 was raised in all", Assert.Single(MailsTo("owner@wa.test")));
        Assert.Contains("Your reward: A signed kite", Assert.Single(MailsTo("backer@wa.test")));
        Assert.Contains("The project Kite by Owner reached its goal", Assert.Single(MailsTo("follower@wa.test")));
    }

    [Fact]
    public void QueuedMailsAreSentOnlyAtNight()
    {
        DbHelperSQL.ExecuteSql("INSERT INTO emaillist (\"to\", content, status) VALUES ('queued@wa.test', 'Hello there', 'WaitSend')");
        // Night is the hours 22 to 3 inclusive, so 23:30 and 03:59 count but 04:00 does not.
        bool night = DateTime.Now.Hour >= 22 || DateTime.Now.Hour <= 3;

        RunTask();

        Assert.Equal(night ? "Sent" : "WaitSend", Scalar("SELECT status FROM emaillist"));
        Assert.Equal(night ? 1 : 0, MailsTo("queued@wa.test").Count(m => m.Contains("Hello there")));
    }
}
