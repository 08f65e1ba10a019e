/*
 * Reads and writes user rows and inserts messages through DbHelperSQL, with values bound in order
 * as @p0 onward.
 */
using System.Data;
using Model = QuasaLia.WAModel.Users;

namespace QuasaLia.WADAL.Users
{
    public class User
    {
        public Model.User GetModel(int userId)
        {
            DataRow row = DbHelperSQL.Query("SELECT userid, email, balance FROM users WHERE userid = @p0", userId).Tables[0].Rows[0];
            // The balance is cast straight to decimal, so a NULL balance throws, while a NULL
            // email gives null.
            return new Model.User { UserID = (int)row["userid"], Email = row["email"] as string, Balance = (decimal)row["balance"] };
        }

        public void Update(Model.User model)
        {
            DbHelperSQL.ExecuteSql("UPDATE users SET email = @p1, balance = @p2 WHERE userid = @p0", model.UserID, model.Email, model.Balance);
        }
    }

    public class Message
    {
        public void Add(Model.Message model)
        {
            // "from" and "to" are quoted because both are reserved words in PostgreSQL.
            DbHelperSQL.ExecuteSql("INSERT INTO message (\"from\", \"to\", projectid, content, msgcategory, status, createdby, createdtime)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", model.From, model.To, model.ProjectId, model.Content,
                model.MsgCategory, model.Status, model.CreatedBy, model.CreatedTime);
        }
    }
}
