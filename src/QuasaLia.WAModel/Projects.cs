/*
 * Plain records for project rows, with the enums whose names the data classes store as text in the
 * status and category columns.
 */
using System;

namespace QuasaLia.WAModel.Projects
{
    public enum ProjectStatus { Open, Failed, CurSuccess }

    public enum BackStatus { Open, Failed, Success }

    public enum NoticeCategory { Fail, Success }

    public class Project
    {
        public int ProjectID { get; set; }
        public string Status { get; set; }
    }

    public class ProjectBack
    {
        public int ID { get; set; }
        /// <summary>
        /// Nullable because the back's user, reward and amount columns may hold NULL, which the
        /// reader maps to null.
        /// </summary>
        public int? UserID { get; set; }
        public int? RewardID { get; set; }
        public decimal? Amount { get; set; }
        public string Status { get; set; }
    }

    public class ProjectReward
    {
        public string Description { get; set; }
    }

    public class ProjectNoticeInfo
    {
        public int ObjectID { get; set; }
        public int UserID { get; set; }
        public string Status { get; set; }
        public string NoticeCategory { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
