/*
 * Plain holders for administrator and mail queue rows; EmailStatus names the queue's text states.
 */
namespace QuasaLia.WAModel.Management
{
    public enum EmailStatus { WaitSend, Sent }

    public class Administrators
    {
        public int ID { get; set; }
    }

    public class EmailList
    {
        public int ID { get; set; }
        public string Status { get; set; }
    }
}
