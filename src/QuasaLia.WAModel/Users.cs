/*
 * Plain records for user and message rows; the enums name the text values kept in a message's
 * category and status.
 */
using System;

namespace QuasaLia.WAModel.Users
{
    public enum MessageCategory { System, Project }

    public enum MessageStatus { Sent }

    public class User
    {
        public int UserID { get; set; }
        public string Email { get; set; }
        public decimal Balance { get; set; }
    }

    public class Message
    {
        /// <summary>
        /// From and To are user ids, written to the quoted from and to columns.
        /// </summary>
        public int From { get; set; }
        public int To { get; set; }
        public int ProjectId { get; set; }
        public string Content { get; set; }
        public string MsgCategory { get; set; }
        public string Status { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
    }
}
