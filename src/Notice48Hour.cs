/*
 * Runs one pass of scheduled notification work each time DoTask is called with the mail sender
 * object. It first mails every row of the subscription notice list and marks each one as sent. It
 * then settles every Open project whose due date has passed: a project short of its goal becomes
 * Failed and its backers are refunded, otherwise it becomes CurSuccess, and both outcomes send
 * messages, emails and per-subscriber notice records. Last, only between 22:00 and 03:59, it mails
 * queued WaitSend entries and marks them Sent. The project, backing and queue status writes move
 * items out of the sets they were read from, so later passes skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuasaLia.WAModel.ViewModels;
using QuasaLia.WADAL.Projects;
using QuasaLia.WADAL.Users;
using QuasaLia.WAModel.Users;
using Bingo.Infrastructure.Emails;
using System.Data;
using System.Net.Mail;
using QuasaLia.WAModel.Projects;
using QuasaLia.WADAL.Management;
using QuasaLia.WAModel.Management;
using QuasaLia.WACommon.Log;
using System.Configuration;

/// <summary>
/// 定时发邮件
/// </summary>
public class Notice48Hour : ITimingMailTask
{
    private int _interval;
    private string _emailName = string.Empty;
    /// <summary>
    /// Shared by every DoTask pass: pnsDAL lists a project's subscribers during settlement, and
    /// pniDAL is both checked and written by AddProjectNoticeInfo.
    /// </summary>
    private QuasaLia.WADAL.Projects.ProjectNoticeSubscribe pnsDAL = new QuasaLia.WADAL.Projects.ProjectNoticeSubscribe();
    private QuasaLia.WADAL.Projects.ProjectNoticeInfo pniDAL = new QuasaLia.WADAL.Projects.ProjectNoticeInfo();

    /// <summary>
    /// Stores both values as given, with no checks, so a zero interval or an empty name is kept
    /// unchanged.
    /// </summary>
    public Notice48Hour(int interval, string emailName)
    {
        this._interval = interval;
        this._emailName = emailName;
    }
    public int Interval
    {
        get
        {
            return this._interval;
        }
        set
        {
            this._interval = value;
        }
    }
    public string EmailName
    {
        get
        {
            return _emailName;
        }
        set
        {
            _emailName = value;
        }
    }
    public void DoTask(object obj)
    {
        // Every Send call below, in all three phases, goes through this cast object; a failed cast
        // is written to the error log.
        BingoEmail email = obj as BingoEmail;
        if (email == null)
        {
            Logger.WriteErrorLog("邮件组件异常");
        }

        #region 项目更新邮件通知
        // The same object supplies the notice rows and then records the send status for each one.
        QuasaLia.WADAL.Management.Subscribe subscribedalobj = new QuasaLia.WADAL.Management.Subscribe();

        DataTable noticeEmailTable = subscribedalobj.GetNoticeSubscribeList();
        if (noticeEmailTable.Rows.Count > 0)
        {
            foreach (DataRow row in noticeEmailTable.Rows)
            {
                // Each row has its own try block, so a bad address, a parse failure or a mail
                // error is logged and the loop moves on to the next row.
                try
                {
                    string userEmail = row["Email"].ToString();
                    string backCount = row["BackCount"].ToString();
                    // A database null in BackCount gives an empty string from ToString, so it is
                    // mailed as "0".
                    backCount = string.IsNullOrEmpty(backCount) ? "0" : backCount;
                    string projectId = row["ProjectId"].ToString();
                    string projectName = row["ProjectName"].ToString();
                    Dictionary<string, string> propDict = new Dictionary<string, string>();
                    propDict.Add("projectId", projectId);
                    propDict.Add("projectName", projectName);
                    propDict.Add("backCount", backCount);
                    //发送邮件
                    email.Send(new MailAddress(userEmail), "ActionL", propDict);

                    // Runs only after Send returns, so a row whose Send throws keeps its earlier
                    // send status.
                    subscribedalobj.UpdateSendStatus(int.Parse(projectId), userEmail);
                }
                catch (Exception ex)
                {
                    Logger.WriteErrorLog("通知邮件发送失败：" + ex);
                }

            }
        }
        #endregion

        // These data-access objects are created once per pass and shared by the failed and
        // successful settlement branches below.
        QuasaLia.WADAL.Projects.Project projectdalobj = new QuasaLia.WADAL.Projects.Project();
        QuasaLia.WADAL.Projects.ProjectBack backdalobj = new QuasaLia.WADAL.Projects.ProjectBack();
        QuasaLia.WADAL.Management.Administrators admindalobj = new QuasaLia.WADAL.Management.Administrators();
        QuasaLia.WADAL.Users.User userdalobj = new QuasaLia.WADAL.Users.User();
        QuasaLia.WADAL.Projects.ProjectReward rewarddalobj = new QuasaLia.WADAL.Projects.ProjectReward();
        QuasaLia.WADAL.Users.Message msgdalobj = new QuasaLia.WADAL.Users.Message();
        #region 项目失败和项目成功通知，如果status是open
        foreach (ProjectViewModel model in projectdalobj.GetProjectViewModelByStatus(ProjectStatus.Open))//Open状态
        {
            // Only projects due at or before the current time are settled; the rest stay Open and
            // are checked again on the next pass.
            if (model.DueDate <= DateTime.Now)//如果当前时间超过项目结束时间
            {
                // The goal is compared with the total backed: with a goal of 1000, a total of 800
                // takes this failed branch, while 1000 or more takes the success branch.
                if (model.ProjectGoal > model.TotalBackAmount)//项目失败
                {
                    //发送邮件给项目发起人
                    try
                    {
                        // The owner's address comes from a user lookup by ProjectUserId; the
                        // lookup and the mail are both inside the try, so a failure is logged and
                        // the project is still settled.
                        Dictionary<string, string> propDict = new Dictionary<string, string>();
                        propDict.Add("projectId", model.ProjectId.Value.ToString());
                        propDict.Add("projectName", model.ProjectName);
                        propDict.Add("SiteUrl", ConfigurationManager.AppSettings["WASite"].ToString());
                        email.Send(new MailAddress(userdalobj.GetModel(model.ProjectUserId.Value).Email), "ActionU", propDict);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog("通知邮件发送失败：" + ex);
                    }
                    //发送系统消息给项目发起人
                    QuasaLia.WAModel.Users.Message msg = new QuasaLia.WAModel.Users.Message()
                    {
                        Content = "您的项目" + model.ProjectName + "失败了。",
                        CreatedBy = "system",
                        CreatedTime = DateTime.Now,
                        From = admindalobj.GetModel(model.Editor).ID,
                        MsgCategory = MessageCategory.System.ToString(),
                        ProjectId = model.ProjectId.Value,
                        Status = MessageStatus.Sent.ToString(),
                        To = model.ProjectUserId.Value
                    };
                    // The owner's system message is sent from the administrator found through the
                    // project's Editor, and it is addressed to the project owner.
                    msgdalobj.Add(msg);

                    // The full project record is reloaded by ID and saved with Failed, so later
                    // passes, which list only Open projects, no longer settle it.
                    QuasaLia.WAModel.Projects.Project prmodel = projectdalobj.GetModel(model.ProjectId.Value);
                    prmodel.Status = ProjectStatus.Failed.ToString();
                    projectdalobj.Update(prmodel);

                    //修改项目提醒表中的状态
                    DataTable projectnoticetable = pnsDAL.GetList("ProjectID=" + prmodel.ProjectID).Tables[0];
                    // Each subscriber row yields a Fail notice; AddProjectNoticeInfo drops the
                    // notice when the user already has one for this project.
                    foreach (DataRow row in projectnoticetable.Rows)
                    {
                        QuasaLia.WAModel.Projects.ProjectNoticeInfo noticeInfo = new QuasaLia.WAModel.Projects.ProjectNoticeInfo();
                        noticeInfo.CreatedTime = DateTime.Now;
                        noticeInfo.ObjectID = prmodel.ProjectID;
                        noticeInfo.UserID = int.Parse(row["UserID"].ToString());
                        noticeInfo.Status = MessageStatus.Sent.ToString();
                        noticeInfo.NoticeCategory = NoticeCategory.Fail.ToString();
                        this.AddProjectNoticeInfo(noticeInfo);
                    }

                    //对于支持者
                    foreach (QuasaLia.WAModel.Projects.ProjectBack back in backdalobj.GetModelList("Status='" + BackStatus.Open.ToString() + "' AND ProjectID=" + model.ProjectId))
                    {
                        //发送系统消息
                        try
                        {
                            // Only backings still Open on this project are handled. Message,
                            // status change, refund and mail share one try block, so a failure at
                            // any step skips the remaining steps for that backer only.
                            QuasaLia.WAModel.Users.Message msgback = new QuasaLia.WAModel.Users.Message()
                            {
                                Content = "您支持的项目" + model.ProjectName + "失败了。",
                                CreatedBy = "system",
                                CreatedTime = DateTime.Now,
                                From = model.ProjectUserId.Value,
                                MsgCategory = MessageCategory.Project.ToString(),
                                ProjectId = model.ProjectId.Value,
                                Status = MessageStatus.Sent.ToString(),
                                To = back.UserID.Value
                            };
                            msgdalobj.Add(msgback);
                            //更改回报状态为Failed
                            back.Status = BackStatus.Failed.ToString();
                            // Marking the backing Failed takes it out of the Open set that this
                            // loop reads.
                            backdalobj.Update(back);

                            //退钱给支持者
                            QuasaLia.WAModel.Users.User usrmodel = userdalobj.GetModel(back.UserID.Value);
                            // The backed amount goes back to the user's balance: a balance of 50
                            // and a backing of 20 give 70.
                            usrmodel.Balance = usrmodel.Balance + back.Amount.Value;
                            userdalobj.Update(usrmodel);

                            //发送邮件给支持者
                            Dictionary<string, string> propDict = new Dictionary<string, string>();
                            propDict.Add("projectId", model.ProjectId.Value.ToString());
                            propDict.Add("projectName", model.ProjectName);
                            propDict.Add("SiteUrl", ConfigurationManager.AppSettings["WASite"].ToString());
                            propDict.Add("nickName", model.ProjectNickName);
                            email.Send(new MailAddress(userdalobj.GetModel(back.UserID.Value).Email), "ActionG", propDict);

                        }
                        catch (Exception ex)
                        {
                            Logger.WriteErrorLog("通知邮件发送失败：" + ex);
                        }
                    }
                }
                else if (model.ProjectGoal <= model.TotalBackAmount)//项目成功
                {
                    //发送邮件：项目发起人：项目成功
                    try
                    {
                        // The owner's success mail also carries the project's total backed amount
                        // as text.
                        Dictionary<string, string> propDict = new Dictionary<string, string>();
                        propDict.Add("projectId", model.ProjectId.Value.ToString());
                        propDict.Add("projectName", model.ProjectName);
                        propDict.Add("SiteUrl", ConfigurationManager.AppSettings["WASite"].ToString());
                        propDict.Add("amount", model.TotalBackAmount.ToString());
                        email.Send(new MailAddress(userdalobj.GetModel(model.ProjectUserId.Value).Email), "ActionV", propDict);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteErrorLog("通知邮件发送失败：" + ex);
                    }

                    QuasaLia.WAModel.Projects.Project prmodel = projectdalobj.GetModel(model.ProjectId.Value);
                    // Saving CurSuccess removes the project from the Open list, so its backers are
                    // not handled twice.
                    prmodel.Status = ProjectStatus.CurSuccess.ToString();
                    projectdalobj.Update(prmodel);

                    //修改项目提醒表中的状态
                    DataTable projectnoticetable = pnsDAL.GetList("ProjectID=" + prmodel.ProjectID).Tables[0];
                    // The same subscriber notice step as in the failed branch, recorded with the
                    // Success category.
                    foreach (DataRow row in projectnoticetable.Rows)
                    {
                        QuasaLia.WAModel.Projects.ProjectNoticeInfo noticeInfo = new QuasaLia.WAModel.Projects.ProjectNoticeInfo();
                        noticeInfo.CreatedTime = DateTime.Now;
                        noticeInfo.ObjectID = prmodel.ProjectID;
                        noticeInfo.UserID = int.Parse(row["UserID"].ToString());
                        noticeInfo.Status = MessageStatus.Sent.ToString();
                        noticeInfo.NoticeCategory = NoticeCategory.Success.ToString();
                        this.AddProjectNoticeInfo(noticeInfo);
                    }
                    //发送系统消息 项目-项目成功
                    QuasaLia.WAModel.Users.Message msg = new QuasaLia.WAModel.Users.Message()
                    {
                        Content = "您的项目" + model.ProjectName + "成功了。",
                        CreatedBy = "system",
                        CreatedTime = DateTime.Now,
                        From = admindalobj.GetModel(model.Editor).ID,
                        MsgCategory = MessageCategory.System.ToString(),
                        ProjectId = model.ProjectId.Value,
                        Status = MessageStatus.Sent.ToString(),
                        To = model.ProjectUserId.Value
                    };
                    msgdalobj.Add(msg);

                    // Each Open backing is moved to Success and sent a system message outside the
                    // try; only the backer email is guarded, so a mail failure is logged without
                    // undoing the status change.
                    foreach (QuasaLia.WAModel.Projects.ProjectBack back in backdalobj.GetModelList("Status='" + BackStatus.Open.ToString() + "' AND ProjectID=" + model.ProjectId))
                    {
                        back.Status = BackStatus.Success.ToString();
                        backdalobj.Update(back);
                        //发系统消息 项目-项目成功
                        QuasaLia.WAModel.Users.Message backmsg = new QuasaLia.WAModel.Users.Message()
                        {
                            Content = "您支持的项目" + model.ProjectName + "成功了。",
                            CreatedBy = "system",
                            CreatedTime = DateTime.Now,
                            From = model.ProjectUserId.Value,
                            MsgCategory = MessageCategory.Project.ToString(),
                            ProjectId = model.ProjectId.Value,
                            Status = MessageStatus.Sent.ToString(),
                            To = back.UserID.Value
                        };
                        msgdalobj.Add(backmsg);
                        //发送邮件给支持者
                        try
                        {
                            Dictionary<string, string> propDict = new Dictionary<string, string>();
                            propDict.Add("projectId", model.ProjectId.Value.ToString());
                            propDict.Add("projectName", model.ProjectName);
                            propDict.Add("SiteUrl", ConfigurationManager.AppSettings["WASite"].ToString());
                            propDict.Add("nickName", model.ProjectNickName);
                            // A back without a reward is mailed with an empty reward description.
                            propDict.Add("awardInfo", back.RewardID.HasValue ? rewarddalobj.GetModel(back.RewardID.Value).Description : string.Empty);
                            // The amount sent is the project's total backed amount, not the amount
                            // of this single backing.
                            propDict.Add("amount", model.TotalBackAmount.ToString());

                            email.Send(new MailAddress(userdalobj.GetModel(back.UserID.Value).Email), "ActionH", propDict);

                        }
                        catch (Exception ex)
                        {
                            Logger.WriteErrorLog("通知邮件发送失败：" + ex);
                        }
                    }
                }
            }
        }
        #endregion

        #region 发送系统邮件
        // Queued mail goes out only when the hour is 22 or 23, or from 0 to 3: a pass at 22:30
        // sends it, and a pass at 04:10 skips it.
        if (DateTime.Now.Hour >= 22 || DateTime.Now.Hour <= 3)
        {
            QuasaLia.WADAL.Management.EmailList emaillistdalobj = new QuasaLia.WADAL.Management.EmailList();
            // Only queue rows still in the WaitSend status are read, so rows already marked Sent
            // are not mailed again.
            DataTable emailListTable = emaillistdalobj.GetList("status='" + EmailStatus.WaitSend.ToString() + "'").Tables[0];
            foreach (DataRow row in emailListTable.Rows)
            {
                try
                {
                    //内容
                    string emailTo = row["To"].ToString();
                    Dictionary<string, string> propDict = new Dictionary<string, string>();
                    propDict.Add("content", row["Content"].ToString());
                    propDict.Add("email", emailTo);
                    // The template receives the stored content, the recipient address and the site
                    // setting under the keys content, email and WASite.
                    propDict.Add("WASite", ConfigurationManager.AppSettings["WASite"].ToString());
                    //发送邮件
                    email.Send(new MailAddress(emailTo), "ActionT", propDict);
                    //修改状态
                    QuasaLia.WAModel.Management.EmailList elModel = emaillistdalobj.GetModel(int.Parse(row["ID"].ToString()));
                    // The status becomes Sent only after Send returns, so a row whose Send throws
                    // stays WaitSend and is tried again on a later pass inside the window.
                    elModel.Status = EmailStatus.Sent.ToString();
                    emaillistdalobj.Update(elModel);
                }
                catch (Exception ex)
                {
                    Logger.WriteErrorLog(ex);
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Adds the notice only when no row exists yet for the same ObjectID and UserID. The check
    /// ignores the category, so a user who already has any notice for the project gets no new Fail
    /// or Success notice.
    /// </summary>
    private void AddProjectNoticeInfo(QuasaLia.WAModel.Projects.ProjectNoticeInfo pni)
    {
        //添加ProjectNoticeInfo
        if (pniDAL.GetList("ObjectID=" + pni.ObjectID + " and UserID=" + pni.UserID).Tables[0].Rows.Count <= 0)
        {
            pniDAL.Add(pni);
        }
    }
}
