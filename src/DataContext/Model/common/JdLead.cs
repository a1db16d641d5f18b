/*
 * A lead as Just Dial, Sulekha and the CRM post it: the contact, the lead's own id and type, and
 * where it came from. ClientId is the client the query is stored for.
 */
namespace DataContext.Model.common
{
    public class JdLead
    {
        public string name { get; set; }
        public string email { get; set; }
        public string mobile { get; set; }
        public string leadid { get; set; }
        public string leadtype { get; set; }
        public string category { get; set; }
        public string city { get; set; }
        public string Area { get; set; }
        public string brancharea { get; set; }
        public string company { get; set; }
        public long ClientId { get; set; }
    }
}
