/*
 * Data access for the mail side of the site: subscription update mails, administrator lookup and
 * the queued mail list. Each method is one SQL statement run through DbHelperSQL, with values
 * bound in order as @p0, @p1 and so on.
 */
using System.Data;
using Model = QuasaLia.WAModel.Management;

namespace QuasaLia.WADAL.Management
{
    public class Subscribe
    {
        /// <summary>
        /// The subscriptions whose update mail is not sent yet, with the project's name and number
        /// of backs.
        /// </summary>
        public DataTable GetNoticeSubscribeList()
        {
            // NOT s.sent leaves out rows already marked, so a subscription comes back on every
            // call until UpdateSendStatus marks it; a NULL sent is left out too. BackCount counts
            // every back of the project, whatever its status.
            return DbHelperSQL.Query("SELECT s.email AS Email, (SELECT COUNT(*) FROM projectback b WHERE b.projectid = s.projectid) AS BackCount,"
                + " s.projectid AS ProjectId, p.projectname AS ProjectName FROM subscribe s JOIN project p ON p.projectid = s.projectid"
                + " WHERE NOT s.sent").Tables[0];
        }

        public void UpdateSendStatus(int projectId, string email)
        {
            // Marks every row with this project and address, so duplicate subscriptions are marked
            // together.
            DbHelperSQL.ExecuteSql("UPDATE subscribe SET sent = true WHERE projectid = @p0 AND email = @p1", projectId, email);
        }
    }

    public class Administrators
    {
        public Model.Administrators GetModel(string loginName)
        {
            // Rows[0] throws when no administrator has that login name.
            DataRow row = DbHelperSQL.Query("SELECT id FROM administrators WHERE loginname = @p0", loginName).Tables[0].Rows[0];
            return new Model.Administrators { ID = (int)row["id"] };
        }
    }

    public class EmailList
    {
        public DataSet GetList(string strWhere)
        {
            // strWhere goes into the SQL text as given, with no bound values, so it must be a
            // complete condition.
            return DbHelperSQL.Query("SELECT * FROM emaillist WHERE " + strWhere);
        }

        public Model.EmailList GetModel(int id)
        {
            DataRow row = DbHelperSQL.Query("SELECT id, status FROM emaillist WHERE id = @p0", id).Tables[0].Rows[0];
            // A NULL status becomes null through the as-cast; Rows[0] throws when the id is
            // missing.
            return new Model.EmailList { ID = (int)row["id"], Status = row["status"] as string };
        }

        public void Update(Model.EmailList model)
        {
            DbHelperSQL.ExecuteSql("UPDATE emaillist SET status = @p1 WHERE id = @p0", model.ID, model.Status);
        }
    }
}
