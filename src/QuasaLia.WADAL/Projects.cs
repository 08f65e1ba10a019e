/*
 * Data access for projects and their backs, rewards and notices. Readers map rows to model
 * classes: a NULL in a column cast to int, decimal or DateTime throws, while as-casts turn NULL
 * into null. Status values go to and from the database as enum names in text, so
 * ProjectStatus.CurSuccess is stored as "CurSuccess".
 */
using System.Collections.Generic;
using System.Data;
using QuasaLia.WAModel.Projects;
using QuasaLia.WAModel.ViewModels;
using Model = QuasaLia.WAModel.Projects;

namespace QuasaLia.WADAL.Projects
{
    public class Project
    {
        /// <summary>
        /// The projects in the status, with the owner's nick name and the sum of their backs.
        /// </summary>
        public List<ProjectViewModel> GetProjectViewModelByStatus(ProjectStatus status)
        {
            List<ProjectViewModel> list = new List<ProjectViewModel>();
            // COALESCE gives 0 for a project with no backs, so the decimal cast below gets 0
            // rather than DBNull; the inner join leaves out projects whose owner row is missing.
            DataTable table = DbHelperSQL.Query("SELECT p.projectid, p.projectname, p.userid, u.nickname, p.duedate, p.projectgoal, p.editor,"
                + " (SELECT COALESCE(SUM(b.amount), 0) FROM projectback b WHERE b.projectid = p.projectid) AS total"
                + " FROM project p JOIN users u ON u.userid = p.userid WHERE p.status = @p0", status.ToString()).Tables[0];
            foreach (DataRow row in table.Rows)
            {
                list.Add(new ProjectViewModel
                {
                    ProjectId = (int)row["projectid"],
                    ProjectName = row["projectname"] as string,
                    ProjectUserId = (int)row["userid"],
                    ProjectNickName = row["nickname"] as string,
                    DueDate = (System.DateTime)row["duedate"],
                    ProjectGoal = (decimal)row["projectgoal"],
                    TotalBackAmount = (decimal)row["total"],
                    Editor = row["editor"] as string
                });
            }
            return list;
        }

        public Model.Project GetModel(int projectId)
        {
            // Only the id and status are read; Rows[0] throws when no project has that id.
            DataRow row = DbHelperSQL.Query("SELECT projectid, status FROM project WHERE projectid = @p0", projectId).Tables[0].Rows[0];
            return new Model.Project { ProjectID = (int)row["projectid"], Status = row["status"] as string };
        }

        public void Update(Model.Project model)
        {
            // Writes the status alone; @p0 is the id and @p1 the status, in the order the values
            // are handed.
            DbHelperSQL.ExecuteSql("UPDATE project SET status = @p1 WHERE projectid = @p0", model.ProjectID, model.Status);
        }
    }

    public class ProjectBack
    {
        public List<Model.ProjectBack> GetModelList(string strWhere)
        {
            List<Model.ProjectBack> list = new List<Model.ProjectBack>();
            // strWhere goes into the SQL text as given, so it must be a complete condition.
            foreach (DataRow row in DbHelperSQL.Query("SELECT id, userid, rewardid, amount, status FROM projectback WHERE " + strWhere).Tables[0].Rows)
            {
                // Nullable columns come back through as-casts, so a NULL amount gives a null
                // Amount, for example.
                list.Add(new Model.ProjectBack
                {
                    ID = (int)row["id"],
                    UserID = row["userid"] as int?,
                    RewardID = row["rewardid"] as int?,
                    Amount = row["amount"] as decimal?,
                    Status = row["status"] as string
                });
            }
            return list;
        }

        public void Update(Model.ProjectBack model)
        {
            // Writes all four columns back; a null property becomes DBNull.Value in DbHelperSQL,
            // so that column is set to NULL.
            DbHelperSQL.ExecuteSql("UPDATE projectback SET userid = @p1, rewardid = @p2, amount = @p3, status = @p4 WHERE id = @p0",
                model.ID, model.UserID, model.RewardID, model.Amount, model.Status);
        }
    }

    public class ProjectReward
    {
        public Model.ProjectReward GetModel(int rewardId)
        {
            // Rows[0] throws when no reward has that id, so a back whose RewardID is null can't be
            // looked up here.
            DataRow row = DbHelperSQL.Query("SELECT description FROM projectreward WHERE rewardid = @p0", rewardId).Tables[0].Rows[0];
            return new Model.ProjectReward { Description = row["description"] as string };
        }
    }

    public class ProjectNoticeSubscribe
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelperSQL.Query("SELECT * FROM projectnoticesubscribe WHERE " + strWhere);
        }
    }

    public class ProjectNoticeInfo
    {
        public DataSet GetList(string strWhere)
        {
            return DbHelperSQL.Query("SELECT * FROM projectnoticeinfo WHERE " + strWhere);
        }

        public void Add(Model.ProjectNoticeInfo model)
        {
            // Stores the values as handed; nothing here checks for an existing notice with the
            // same object and user.
            DbHelperSQL.ExecuteSql("INSERT INTO projectnoticeinfo (objectid, userid, status, noticecategory, createdtime) VALUES (@p0, @p1, @p2, @p3, @p4)",
                model.ObjectID, model.UserID, model.Status, model.NoticeCategory, model.CreatedTime);
        }
    }
}
