/*
 * Receives lead submissions over HTTP from several web forms and lead feeds, turns each into a
 * Query object and inserts it through a stored procedure. The action methods differ in how input
 * arrives (query-string values, a bound Query body, or a JdLead or TripCarafterVM body) and in how
 * they build the free-text Message and pick the ClientId. Each action then passes the Query to one
 * of three static insert helpers, and each helper uses its own connection and procedure. The
 * helpers log failures and rethrow them; every action catches everything, logs the message and
 * answers 502 BadGateway, or 200 on success. A single static logger is shared by all requests, and
 * two further helpers look up a client id from a form id and read quotation email settings.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DataContext;
using DataContext.Model.common;
using LEDContext;
using FacebookLeadAdsWebhooks.Controllers;
using Newtonsoft.Json;

namespace FacebookLeadAdsWebhooks.Controller
{
    /// <summary>
    /// Web API builds a new controller for each request, so any state that must outlast a request
    /// sits in static members such as the logger below.
    /// </summary>
    public class WebhooksController : ApiController
    {
        /// <summary>
        /// Static, so one logger instance serves every request and every static helper in this
        /// class; the insert helpers below write through it as well.
        /// </summary>
        private static FacebookLeadAdsWebhooks.Controllers.ExceptionLogger objectt = new FacebookLeadAdsWebhooks.Controllers.ExceptionLogger();

        /// <summary>
        /// Method to send a message to Telegram
        /// </summary>
        /// <param name="remarks">Not used</param>
        /// <returns>Success</returns>
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SendMessage(string remarks)
        {
            // No await is used here, so the method runs synchronously and returns an already
            // completed task; the same holds for every async action in this class.
            try
            {
                // WebClient is disposable, and the using block releases it whether the request
                // succeeds or throws.
                using (var client = new System.Net.WebClient())
                {

                    // The base address comes from the "TelegramApiUrl" app setting, and a fixed
                    // path and query string are appended to it. If the setting is missing, the
                    // concatenation yields only the relative path, and the request then fails
                    // inside the try.
                    var url = System.Configuration.ConfigurationManager.AppSettings["TelegramApiUrl"] + "/bot<BOT_TOKEN>/sendMessage?chat_id=<CHAT_ID>&text=hi";
                    // DownloadString sends a GET and blocks until the response arrives; the
                    // returned text is discarded.
                    client.DownloadString(url);

                }
            }
            catch (Exception e)
            {
            }
            // Reached on success and after any swallowed exception alike, so callers get 200 even
            // when the outbound request failed.
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Method to Post Leads
        /// </summary>
        /// <param name="FullName">FullName submitted in Lead</param>
        /// <param name="Email">Email submitted in Lead</param>
        /// <param name="PhoneNo">PhoneNo submitted in Lead</param>
        /// <param name="Ocassion">Ocassion submitted in Lead</param>
        /// <param name="MaritalStatus">Lead MaritalStatus</param>
        /// <param name="City">Lead City</param>
        /// <returns>Success</returns>
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SaveLeads(string FullName, string  Email, string PhoneNo, string Ocassion , string MaritalStatus, string City, string LastName)
        {
            // Any exception from building the Query or from SendQuery lands in the catch below,
            // which turns it into a 502 response.
            try
            {
                objectt.LogWrite("MethodCalled");
                Query query = new Query();
                query.FirstName = FullName;
                query.Email = Email;
                query.Phone = PhoneNo;
                query.LastName = LastName;
                // A fixed client id, so every lead posted to this action is stored under the same
                // client whatever the caller sends.
                query.ClientId = 40695;
                // Concatenating a null string gives an empty string in C#, so missing values leave
                // only the labels. For example, Ocassion "Wedding", MaritalStatus "Single", City
                // "Pune" gives "Ocassion : Wedding Marital Status: Single City:Pune".
                query.Message = "Ocassion : " + Ocassion + " Marital Status: " + MaritalStatus + " City:" + City;
                // SendQuery rethrows database errors after logging them, so a failed insert skips
                // the next log line and returns 502.
                var itm = SendQuery(query);
                objectt.LogWrite("Value of affected Records " + itm);
                query.Message = Ocassion;


            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            // Reached only when the insert returned without throwing.
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Takes no input and does no work; any GET routed here gets an empty 200 response.
        /// </summary>
        [HttpGet]
        public async Task<HttpResponseMessage> Get(
   )
        {

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SaveFbLeads(Query _qq)
        {
            // The Query is bound from the request body, so ClientId, SourceId, Url and the other
            // insert fields arrive as the caller sent them. A missing body leaves _qq null, and
            // the first property access throws, which becomes a 502.
            try
            {
                objectt.LogWrite("MethodCalled");
                objectt.LogWrite("_qq" + _qq.FirstName);

                // Replaces whatever Message the caller sent. For example, FormName "Contact" and
                // Requirements "Tour" give "Form : Contact Requirement: Tour".
                _qq.Message = "Form : " + _qq.FormName + " Requirement: " + _qq.Requirements;
                var itm = SendQuery(_qq);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SaveFbLeadsLog(Query _qq)
        {
            // Same mapping as SaveFbLeads, but the insert goes through SendQueryJD, so it lands on
            // that helper's connection and procedure and also passes TypeOfService.
            try
            {
                objectt.LogWrite("Make MethodCalled");
                objectt.LogWrite("_qq" + _qq.FirstName);

                _qq.Message = "Form : " + _qq.FormName + " Requirement: " + _qq.Requirements;
                var itm = SendQueryJD(_qq);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SaveFbLeadsWP(Query _qq)
        {
            // Maps the form's Your* fields onto the Query fields the insert helper reads; without
            // this step FirstName, Phone, Email and Destination would go to the database as
            // whatever the body held for them.
            try
            {
                objectt.LogWrite("MethodCalled");
                objectt.LogWrite("_qq" + _qq.YourName);
                _qq.FirstName = _qq.YourName;
                _qq.Phone = _qq.YourNumber;
                _qq.Email = _qq.YourEmail;
                _qq.DepatureDate = _qq.DepatureDate;
                // Null or empty gives 0 adults. Otherwise Convert.ToInt16 parses the text, so "3"
                // gives 3, while a non-numeric value throws FormatException and a value above
                // 32767 throws OverflowException. Either exception ends in the catch and a 502.
                _qq.Adults = _qq.Person != null && _qq.Person != "" ? Convert.ToInt16(_qq.Person) : 0;
                _qq.Destination = _qq.YourDestination;
                // A fixed client id overrides any ClientId bound from the body.
                _qq.ClientId = 73692;
                var itm = SendQuery(_qq);
                // These detail lines come after SendQuery, so they are written only when the
                // insert returned without throwing.
                objectt.LogWrite("Details - " + DateTime.Now.ToString());
                objectt.LogWrite("Name - " + _qq.FirstName);
                objectt.LogWrite("Email - " + _qq.Email);
                objectt.LogWrite("Mobile - " + _qq.Phone);
                objectt.LogWrite("ClientId - " + _qq.ClientId);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        /// <summary>
        /// Inserts a Query through the first connection and its stored procedure, and returns
        /// whatever SqlHelper.ExecuteNonQuery returns. SaveLeads, SaveFbLeads and SaveFbLeadsWP
        /// call it; on failure it logs and rethrows so the calling action can answer 502.
        /// </summary>
        public static int SendQuery(Query query)
        {
            objectt.LogWrite("Send Query");
            // Each value is passed as an object. A null property leaves the parameter Value null,
            // which ADO.NET treats as not supplied, so the procedure's default applies, or the
            // call fails if the parameter has no default.
            SqlParameter SqlParameter_FirstName = new SqlParameter("@FirstName", query.FirstName);
            SqlParameter SqlParameter_SurName = new SqlParameter("@SurName", query.LastName);
            SqlParameter SqlParameter_Phone = new SqlParameter("@Phone", query.Phone);
            SqlParameter SqlParameter_Email = new SqlParameter("@Email", query.Email);
            SqlParameter SqlParameter_Adults = new SqlParameter("@Adults", query.Adults);
            SqlParameter SqlParameter_NumberOfChildrens = new SqlParameter("@NumberOfChildrens", query.NumberOfChildrens);
            SqlParameter SqlParameter_AgeOfChildren = new SqlParameter("@AgeOfChildren", query.AgeOfChildren);
            SqlParameter SqlParameter_Infant = new SqlParameter("@Infants", query.Infant);
            SqlParameter SqlParameter_NoOfChildrenTwelveAbove = new SqlParameter("@NoOfChildrenTwelveAbove", query.NoOfChildrenTwelveAbove);
            SqlParameter SqlParameter_Duration = new SqlParameter("@Duration", query.Duration);
            SqlParameter SqlParameter_DepatureDate = new SqlParameter("@EarliestDepartureDate", query.DepatureDate);
            SqlParameter SqlParameter_ArrivalDate = new SqlParameter("@LatestDepartureDate", query.ArrivalDate);
            SqlParameter SqlParameter_Destination = new SqlParameter("@Destination", query.Destination);
            SqlParameter SqlParameter_DepartureAirport = new SqlParameter("@DepartureAirport", query.DepartureAirport);
            SqlParameter SqlParameter_Message = new SqlParameter("@Comments", query.Message);
            SqlParameter SqlParameter_Url = new SqlParameter("@Url", query.Url);
            // QueryType and CreatedBy are fixed at 1 and -1 for every row inserted here, whatever
            // the Query holds.
            SqlParameter SqlParameter_QueryType = new SqlParameter("@QueryType", 1);
            SqlParameter SqlParameter_CreatedBy = new SqlParameter("@CreatedBy", -1);
            SqlParameter SqlParameter_ClientId = new SqlParameter("@ClientId", query.ClientId);
            SqlParameter SqlParameter_SourceId = new SqlParameter("@SourceId", query.SourceId);
            SqlParameter SqlParameter_ExpectedBudget = new SqlParameter("@ExpectedBudget", query.ExpectedBudget);
            // Declared as a BigInt output so the procedure can write the new row's id into it. The
            // method returns the helper's result, not this value.
            SqlParameter SqlParameter_Id = new SqlParameter("@Id", SqlDbType.BigInt, int.MaxValue);
            SqlParameter SqlParameter_Source = new SqlParameter("@Source", query.Source);
            SqlParameter SqlParameter_CampaignName = new SqlParameter("@CampaignName", query.CampaignName);
            SqlParameter_Id.Direction = ParameterDirection.Output;
            int count = 0;
            try
            {
                objectt.LogWrite("Send Query try method");

                // With CommandType.StoredProcedure, SqlClient matches parameters to the procedure
                // by name, so their order in this array does not matter, but every name must exist
                // in the procedure's signature.
                count = SqlHelper.ExecuteNonQuery(SqlHelper.GetConnection(), CommandType.StoredProcedure, "USP_C_Query_Create_Facebook",
                new SqlParameter[] { SqlParameter_FirstName, SqlParameter_SurName,
        SqlParameter_Phone, SqlParameter_Email, SqlParameter_Adults, SqlParameter_NumberOfChildrens,
        SqlParameter_AgeOfChildren, SqlParameter_Infant,SqlParameter_NoOfChildrenTwelveAbove, SqlParameter_Duration,
        SqlParameter_DepatureDate, SqlParameter_ArrivalDate, SqlParameter_Destination,
        SqlParameter_DepartureAirport, SqlParameter_Message,SqlParameter_Url,SqlParameter_QueryType,
        SqlParameter_CreatedBy,SqlParameter_ExpectedBudget, SqlParameter_ClientId, SqlParameter_Id,
        SqlParameter_SourceId,SqlParameter_Source,SqlParameter_CampaignName});

                objectt.LogWrite("Send Query try method");
            }
            catch (Exception ex)
            {
                count = 0;
                objectt.LogWrite("insertion error " + ex.Message);
                // A bare throw keeps the original stack trace; setting count to 0 just before it
                // has no effect on what the caller sees.
                throw;
            }
            return count;
        }
        public static int SendQueryJD(Query query)
        {
            objectt.LogWrite("Send Query");
            SqlParameter SqlParameter_FirstName = new SqlParameter("@FirstName", query.FirstName);
            SqlParameter SqlParameter_SurName = new SqlParameter("@SurName", query.LastName);
            SqlParameter SqlParameter_Phone = new SqlParameter("@Phone", query.Phone);
            SqlParameter SqlParameter_Email = new SqlParameter("@Email", query.Email);
            SqlParameter SqlParameter_Adults = new SqlParameter("@Adults", query.Adults);
            SqlParameter SqlParameter_NumberOfChildrens = new SqlParameter("@NumberOfChildrens", query.NumberOfChildrens);
            SqlParameter SqlParameter_AgeOfChildren = new SqlParameter("@AgeOfChildren", query.AgeOfChildren);
            SqlParameter SqlParameter_Infant = new SqlParameter("@Infants", query.Infant);
            SqlParameter SqlParameter_NoOfChildrenTwelveAbove = new SqlParameter("@NoOfChildrenTwelveAbove", query.NoOfChildrenTwelveAbove);
            SqlParameter SqlParameter_Duration = new SqlParameter("@Duration", query.Duration);
            SqlParameter SqlParameter_DepatureDate = new SqlParameter("@EarliestDepartureDate", query.DepatureDate);
            SqlParameter SqlParameter_ArrivalDate = new SqlParameter("@LatestDepartureDate", query.ArrivalDate);
            SqlParameter SqlParameter_Destination = new SqlParameter("@Destination", query.Destination);
            SqlParameter SqlParameter_DepartureAirport = new SqlParameter("@DepartureAirport", query.DepartureAirport);
            SqlParameter SqlParameter_Message = new SqlParameter("@Comments", query.Message);
            SqlParameter SqlParameter_Url = new SqlParameter("@Url", query.Url);
            SqlParameter SqlParameter_QueryType = new SqlParameter("@QueryType", 1);
            // The only parameter not also sent by SendQuery. None of the actions that build a new
            // Query set TypeOfService, so only SaveFbLeadsLog can pass a value here, taken from
            // the bound body.
            SqlParameter SqlParameter_TypeOfService = new SqlParameter("@TypeOfService", query.TypeOfService);
            SqlParameter SqlParameter_CreatedBy = new SqlParameter("@CreatedBy", -1);
            SqlParameter SqlParameter_ClientId = new SqlParameter("@ClientId", query.ClientId);
            SqlParameter SqlParameter_SourceId = new SqlParameter("@SourceId", query.SourceId);
            SqlParameter SqlParameter_ExpectedBudget = new SqlParameter("@ExpectedBudget", query.ExpectedBudget);
            SqlParameter SqlParameter_Id = new SqlParameter("@Id", SqlDbType.BigInt, int.MaxValue);
            SqlParameter SqlParameter_Source = new SqlParameter("@Source", query.Source);
            SqlParameter SqlParameter_CampaignName = new SqlParameter("@CampaignName", query.CampaignName);
            SqlParameter_Id.Direction = ParameterDirection.Output;
            int count = 0;
            try
            {
                objectt.LogWrite("Send Query try method");

                // GetConnection3 picks a different database connection from SendQuery, so leads
                // from the callers of this method are stored apart from those inserted by
                // SendQuery.
                count = SqlHelper.ExecuteNonQuery(SqlHelper.GetConnection3(), CommandType.StoredProcedure, "USP_C_Query_Create_JD",
                new SqlParameter[] { SqlParameter_FirstName, SqlParameter_SurName,
        SqlParameter_Phone, SqlParameter_Email, SqlParameter_Adults, SqlParameter_NumberOfChildrens,
        SqlParameter_AgeOfChildren, SqlParameter_Infant,SqlParameter_NoOfChildrenTwelveAbove, SqlParameter_Duration,
        SqlParameter_DepatureDate, SqlParameter_ArrivalDate, SqlParameter_Destination,
        SqlParameter_DepartureAirport, SqlParameter_Message,SqlParameter_Url,SqlParameter_QueryType,SqlParameter_TypeOfService,
        SqlParameter_CreatedBy,SqlParameter_ExpectedBudget, SqlParameter_ClientId, SqlParameter_Id,
        SqlParameter_SourceId,SqlParameter_Source,SqlParameter_CampaignName});

                objectt.LogWrite("Send Query try method");
            }
            catch (Exception ex)
            {
                count = 0;
                objectt.LogWrite("insertion error " + ex.Message);
                throw;
            }
            return count;
        }
        public static int SendQueryForDemo(Query query)
        {
            objectt.LogWrite("Send Query");
            SqlParameter SqlParameter_PackageId = new SqlParameter("@PackageId", query.PackageId);
            SqlParameter SqlParameter_FirstName = new SqlParameter("@FirstName", query.FirstName);
            SqlParameter SqlParameter_SurName = new SqlParameter("@SurName", query.LastName);
            SqlParameter SqlParameter_Phone = new SqlParameter("@Phone", query.Phone);
            SqlParameter SqlParameter_Email = new SqlParameter("@Email", query.Email);
            SqlParameter SqlParameter_Adults = new SqlParameter("@Adults", query.Adults);
            SqlParameter SqlParameter_NumberOfChildrens = new SqlParameter("@NumberOfChildrens", query.NumberOfChildrens);
            SqlParameter SqlParameter_AgeOfChildren = new SqlParameter("@AgeOfChildren", query.AgeOfChildren);
            SqlParameter SqlParameter_Infant = new SqlParameter("@Infants", query.Infant);
            SqlParameter SqlParameter_NoOfChildrenTwelveAbove = new SqlParameter("@NoOfChildrenTwelveAbove", query.NoOfChildrenTwelveAbove);
            SqlParameter SqlParameter_Duration = new SqlParameter("@Duration", query.Duration);
            SqlParameter SqlParameter_DepatureDate = new SqlParameter("@EarliestDepartureDate", query.DepatureDate);
            SqlParameter SqlParameter_ArrivalDate = new SqlParameter("@LatestDepartureDate", query.ArrivalDate);
            SqlParameter SqlParameter_Destination = new SqlParameter("@Destination", query.Destination);
            SqlParameter SqlParameter_DepartureAirport = new SqlParameter("@DepartureAirport", query.DepartureAirport);
            SqlParameter SqlParameter_Message = new SqlParameter("@Comments", query.Message);
            SqlParameter SqlParameter_Url = new SqlParameter("@Url", query.Url);
            SqlParameter SqlParameter_QueryType = new SqlParameter("@QueryType", 1);
            SqlParameter SqlParameter_CreatedBy = new SqlParameter("@CreatedBy", -1);
            SqlParameter SqlParameter_ClientId = new SqlParameter("@ClientId", query.ClientId);
            SqlParameter SqlParameter_CompanyName = new SqlParameter("@CompanyName", query.CompanyName);
            SqlParameter SqlParameter_ExpectedBudget = new SqlParameter("@ExpectedBudget", query.ExpectedBudget);
            SqlParameter SqlParameter_Id = new SqlParameter("@Id", SqlDbType.BigInt, int.MaxValue);
            // The parameter name differs from the other helpers' @Source and must match this
            // procedure's signature.
            SqlParameter SqlParameter_Source = new SqlParameter("@SourceName", query.Source);
            SqlParameter_Id.Direction = ParameterDirection.Output;
            int count = 0;
            try
            {
                objectt.LogWrite("Send Query try method");

                // The procedure needs every parameter named in this array; as in the other
                // helpers, their order does not matter.
                count = SqlHelper.ExecuteNonQuery(SqlHelper.GetConnection2(), CommandType.StoredProcedure, "USP_C_Query_Create_DemoFacebook",
                new SqlParameter[] { SqlParameter_PackageId, SqlParameter_FirstName, SqlParameter_CompanyName, SqlParameter_SurName, SqlParameter_Phone, SqlParameter_Email,
        SqlParameter_Adults, SqlParameter_NumberOfChildrens, SqlParameter_AgeOfChildren, SqlParameter_Infant, SqlParameter_NoOfChildrenTwelveAbove, SqlParameter_Duration,
        SqlParameter_DepatureDate, SqlParameter_ArrivalDate, SqlParameter_Destination, SqlParameter_DepartureAirport, SqlParameter_Message, SqlParameter_Url,
        SqlParameter_QueryType, SqlParameter_CreatedBy, SqlParameter_ExpectedBudget, SqlParameter_ClientId, SqlParameter_Id, SqlParameter_Source });

                objectt.LogWrite("Send Query try method");
            }
            catch (Exception ex)
            {
                count = 0;
                objectt.LogWrite("insertion error " + ex.Message);
                throw;
            }
            return count;
        }
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> JustDialLeads(DataContext.Model.common.JdLead jdLead)
        {
            // A missing body binds jdLead as null. The serialize call below then logs "null", and
            // the first property read throws, which ends in a 502.
            try
            {
                objectt.LogWrite("MethodCalled");
                // The whole incoming payload is logged as JSON before mapping, so a rejected lead
                // can still be traced in the log.
                objectt.LogWrite("MethodCalled + " + JsonConvert.SerializeObject(jdLead));

                Query query = new Query();
                query.FirstName = jdLead.name;
                query.Email = jdLead.email;
                query.Phone = jdLead.mobile;
                // Builds the requirement text from the non-empty fields. Only the lead id segment
                // has no "| " prefix, so if leadid is empty the text starts with "| ". For
                // example, leadid "L1" and city "Pune" give "Lead Id - L1| Lead City - Pune".
                StringBuilder sb = new StringBuilder();
                if (jdLead.leadid != null && jdLead.leadid != "")
                {
                    sb.Append("Lead Id - " + jdLead.leadid);
                }
                if (jdLead.leadtype != null && jdLead.leadtype != "")
                {
                    sb.Append("| Lead Type - " + jdLead.leadtype);
                }
                if (jdLead.category != null && jdLead.category != "")
                {
                    sb.Append("| Lead Category - " + jdLead.category);
                }
                if (jdLead.city != null && jdLead.city != "")
                {
                    sb.Append("| Lead City - " + jdLead.city);
                }
                if (jdLead.Area != null && jdLead.Area != "")
                {
                    sb.Append("| Lead Area - " + jdLead.Area);
                }
                if (jdLead.brancharea != null && jdLead.brancharea != "")
                {
                    sb.Append("| Branch Area - " + jdLead.brancharea);
                }
                if (jdLead.company != null && jdLead.company != "")
                {
                    sb.Append("| Company - " + jdLead.company);
                }
                // With no fields set, Message becomes " Lead Requirements- " with nothing after
                // it.
                query.Message = " Lead Requirements- " + sb.ToString();
                // Unlike the fixed ids in other actions, the client comes from the payload, so the
                // sender decides which client the lead belongs to.
                query.ClientId = jdLead.ClientId;
                query.Source = "Just Dial";
                var itm = SendQueryJD(query);
                objectt.LogWrite("Value of affected Records " + itm);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            // Success also carries a plain-text "Success" body, unlike the form actions above,
            // which return an empty 200.
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success", Encoding.UTF8, "text/plain") };
        }
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SulekhaLeadImport(DataContext.Model.common.JdLead jdLead)
        {
            // Same mapping and message building as JustDialLeads; only the Source label written to
            // the Query differs.
            try
            {
                objectt.LogWrite("MethodCalled");
                objectt.LogWrite("MethodCalled + " + JsonConvert.SerializeObject(jdLead));

                Query query = new Query();
                query.FirstName = jdLead.name;
                query.Email = jdLead.email;
                query.Phone = jdLead.mobile;
                StringBuilder sb = new StringBuilder();
                if (jdLead.leadid != null && jdLead.leadid != "")
                {
                    sb.Append("Lead Id - " + jdLead.leadid);
                }
                if (jdLead.leadtype != null && jdLead.leadtype != "")
                {
                    sb.Append("| Lead Type - " + jdLead.leadtype);
                }
                if (jdLead.category != null && jdLead.category != "")
                {
                    sb.Append("| Lead Category - " + jdLead.category);
                }
                if (jdLead.city != null && jdLead.city != "")
                {
                    sb.Append("| Lead City - " + jdLead.city);
                }
                if (jdLead.Area != null && jdLead.Area != "")
                {
                    sb.Append("| Lead Area - " + jdLead.Area);
                }
                if (jdLead.brancharea != null && jdLead.brancharea != "")
                {
                    sb.Append("| Branch Area - " + jdLead.brancharea);
                }
                if (jdLead.company != null && jdLead.company != "")
                {
                    sb.Append("| Company - " + jdLead.company);
                }
                query.Message = " Lead Requirements- " + sb.ToString();
                query.ClientId = jdLead.ClientId;
                query.Source = "Sulekha";
                // The insert goes through SendQueryJD, so these leads land on the same connection
                // and procedure as JustDialLeads.
                var itm = SendQueryJD(query);
                objectt.LogWrite("Value of affected Records " + itm);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success", Encoding.UTF8, "text/plain") };
        }
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> PCrmLeads(DataContext.Model.common.JdLead jdLead)
        {
            // Same mapping as JustDialLeads, except that the payload is not logged and Source is
            // never set, so the helper sends a null @Source.
            try
            {
                objectt.LogWrite("MethodCalled");
                Query query = new Query();
                query.FirstName = jdLead.name;
                query.Email = jdLead.email;
                query.Phone = jdLead.mobile;
                StringBuilder sb = new StringBuilder();
                if (jdLead.leadid != null && jdLead.leadid != "")
                {
                    sb.Append("Lead Id - " + jdLead.leadid);
                }
                if (jdLead.leadtype != null && jdLead.leadtype != "")
                {
                    sb.Append("| Lead Type - " + jdLead.leadtype);
                }
                if (jdLead.category != null && jdLead.category != "")
                {
                    sb.Append("| Lead Category - " + jdLead.category);
                }
                if (jdLead.city != null && jdLead.city != "")
                {
                    sb.Append("| Lead City - " + jdLead.city);
                }
                if (jdLead.Area != null && jdLead.Area != "")
                {
                    sb.Append("| Lead Area - " + jdLead.Area);
                }
                if (jdLead.brancharea != null && jdLead.brancharea != "")
                {
                    sb.Append("| Branch Area - " + jdLead.brancharea);
                }
                if (jdLead.company != null && jdLead.company != "")
                {
                    sb.Append("| Company - " + jdLead.company);
                }
                query.Message = " Lead Requirements- " + sb.ToString();
                query.ClientId = jdLead.ClientId;
                // A rethrown database error from SendQueryJD skips the log line below and returns
                // 502.
                var itm = SendQueryJD(query);
                objectt.LogWrite("Value of affected Records " + itm);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success", Encoding.UTF8, "text/plain") };
        }
        /// <summary>
        /// Trip Carafter go Live
        /// </summary>
        /// <param name="jdLead">
        /// ClientId=1623
        /// </param>
        /// <returns></returns>
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> TCLeads(TripCarafterVM jdLead)
        {
            // Builds the requirement text from the TripCarafterVM fields, stores the lead under a
            // fixed client id with a fixed source label, and inserts it through SendQueryJD.
            try
            {
                objectt.LogWrite("MethodCalled");
                Query query = new Query();
                query.FirstName = jdLead.firstname;
                query.Email = jdLead.email;
                query.Phone = jdLead.phone;
                StringBuilder sb = new StringBuilder();
                // A lead id of 0 or less is left out of the text, and later segments then begin
                // with "| ".
                if (jdLead.lead_id > 0)
                {
                    sb.Append("Lead Id - " + jdLead.lead_id);
                }
                // Checks only for null, so any date_purchased value present is appended using its
                // default string form.
                if (jdLead.date_purchased != null)
                {
                    sb.Append("| date_purchased - " + jdLead.date_purchased);
                }
                // Null or zero adults are omitted; the same rule applies to minors below.
                if (jdLead.adults != null && jdLead.adults > 0)
                {
                    sb.Append("| Adults - " + jdLead.adults);
                }
                if (jdLead.minors != null && jdLead.minors > 0)
                {
                    sb.Append("| Minor - " + jdLead.minors);
                }
                if (jdLead.leaving_from != null && jdLead.leaving_from != "")
                {
                    sb.Append("| Leaving From - " + jdLead.leaving_from);
                }
                if (jdLead.going_to != null && jdLead.going_to != "")
                {
                    sb.Append("| Going To - " + jdLead.going_to);
                }
                if (jdLead.trip_duration != null && jdLead.trip_duration != "")
                {
                    sb.Append("| trip_duration - " + jdLead.trip_duration);
                }
                if (jdLead.trip_budget != null && jdLead.trip_budget != "")
                {
                    sb.Append("| trip_budget - " + jdLead.trip_budget);
                }
                if (jdLead.services_required != null && jdLead.services_required != "")
                {
                    sb.Append("| services_required - " + jdLead.services_required);
                }
                if (jdLead.trip_type != null && jdLead.trip_type != "")
                {
                    sb.Append("| trip_type - " + jdLead.trip_type);
                }
                if (jdLead.additional_details != null && jdLead.additional_details != "")
                {
                    sb.Append("| additional_details - " + jdLead.additional_details);
                }
                // Appended with no null check, so a missing departure date still adds "|
                // departure_date - " with an empty value.
                sb.Append("| departure_date - " + jdLead.departure_date);
                query.Message = " Lead Requirements- " + sb.ToString();
                // Overrides any client id, so every lead from this action lands under the same
                // client.
                query.ClientId = 1623;
                query.Source = "TC";
                var itm = SendQueryJD(query);
                objectt.LogWrite("Value of affected Records " + itm);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success", Encoding.UTF8, "text/plain") };
        }
        [HttpGet]
        public async Task<HttpResponseMessage> FbsLeads(string name, string email, string mobile, string clientid, string message, string destination, string traveldate)
        {
            // Bound from the query string of a GET, so every value is text. Null and empty values
            // are skipped, and the text is built with the same "| " separators as the JdLead
            // actions.
            try
            {
                objectt.LogWrite("MethodCalled");
                Query query = new Query();
                query.FirstName = name;
                query.Email = email;
                query.Phone = mobile;
                StringBuilder sb = new StringBuilder();
                if (destination != null && destination != "")
                {
                    sb.Append("Destination - " + destination);
                }
                if (traveldate != null && traveldate != "")
                {
                    sb.Append("| Travel Date - " + traveldate);
                }
                if (message != null && message != "")
                {
                    sb.Append("| Req - " + message);
                }
                query.Message = " Lead Requirements- " + sb.ToString();
                // Empty or null gives client 0. Otherwise Convert.ToInt32 parses the value, so
                // "1623" gives 1623, while text such as "abc" throws FormatException and the
                // action answers 502.
                query.ClientId = (clientid == null || clientid == "") ?0: Convert.ToInt32(clientid);
                query.Source = "Facebook";

                var itm = SendQueryJD(query);
                objectt.LogWrite("Value of affected Records " + itm);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("Success", Encoding.UTF8, "text/plain") };
        }
        /// <summary>
        /// Get Client Id From Form Id
        /// </summary>
        /// <param name="FormId"></param>
        /// <returns></returns>
        public static long GetClientId(string FormId)
        {
            // Looks up a client id for a form id through a stored procedure on the first
            // connection. The value comes back in an output parameter, and every failure becomes
            // 0.
            SqlParameter SqlParameter_FormId = new SqlParameter("@FormId", FormId);
            SqlParameter SqlParameter_ClientId = new SqlParameter("@ClientId", SqlDbType.BigInt, int.MaxValue);

            // The value is read back after the call, which works only because the parameter is
            // marked as output here.
            SqlParameter_ClientId.Direction = ParameterDirection.Output;
            long count = 0;
            try
            {
                // The helper's return value is kept only until the next line replaces it with the
                // output parameter.
                count = SqlHelper.ExecuteNonQuery(SqlHelper.GetConnection(), CommandType.StoredProcedure, "GetClientIdFromFormId", new SqlParameter[] { SqlParameter_FormId, SqlParameter_ClientId });
                // If the procedure leaves the output as DBNull, ToString gives an empty string,
                // Convert.ToInt64 throws FormatException, and the catch returns 0. The same
                // happens with a null Value, which throws on ToString.
                count = Convert.ToInt64(SqlParameter_ClientId.Value.ToString());
            }
            catch (Exception ex)
            {
                // Unlike the insert helpers, this catch does not rethrow, so callers get 0 and
                // cannot tell "not found" from a database error.
                count = 0;
                objectt.LogWrite("insertion error " + ex.Message);
            }
            return count;
        }
        /// <summary>
        /// Saves a schedule demo request
        /// </summary>
        /// <param name="Email">Email submitted in Lead</param>
        /// <param name="Phone">Phone submitted in Lead</param>
        /// <param name="CompanyName">CompanyName submitted in Lead</param>
        /// <param name="Source">Lead Source</param>
        /// <param name="City">Lead City</param>
        /// <returns>Success</returns>
        [HttpPost]
        [AcceptVerbs("POST")]
        public async Task<HttpResponseMessage> SaveScheduleDemo(string formId, string Requirements, string fullName, string Email, string Phone, string CompanyName, string Source, string City)
        {
            // Stores a demo request under a fixed client, putting City in Destination and the form
            // id into Message, then inserts it through SendQueryForDemo.
            try
            {
                objectt.LogWrite("MethodCalled");
                Query query = new Query();
                query.FirstName = fullName;
                query.Email = Email;
                query.Phone = Phone;
                objectt.LogWrite("Value of affected Records " + fullName + " " + Email + " " + Phone );
                // The fixed client id is logged two lines down, before the insert, so it appears
                // even when the insert fails.
                query.ClientId = 40523;
                query.CompanyName = CompanyName;
                query.Source = Source;
                // City has no dedicated field here, so it is stored through the Query's
                // Destination property and reaches the procedure as @Destination.
                query.Destination = City;
                // For example, formId "F1" and Requirements "Demo" give "Form : F1 Requirement:
                // Demo"; a null value leaves its label with nothing after it.
                query.Message = "Form : " + formId + " Requirement: " + Requirements;
                objectt.LogWrite("ClientId " + query.ClientId);
                // SendQueryForDemo sends @PackageId from the Query, which this action never sets,
                // so the helper passes it as built by the Query type.
                var itm = SendQueryForDemo(query);
                objectt.LogWrite("Details - " + DateTime.Now.ToString());
                objectt.LogWrite("Name - " + query.FirstName);
                objectt.LogWrite("Email - " + query.Email);
                objectt.LogWrite("Mobile - " + query.Phone);
            }
            catch (Exception s)
            {
                objectt.LogWrite(s.Message);
                return new HttpResponseMessage(HttpStatusCode.BadGateway);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        /// <summary>
        /// Reads one client's quotation email settings from GetData.GetQuotationDetails into a
        /// QuotationEmailSettings object. With no rows, the object comes back with its properties
        /// untouched.
        /// </summary>
        public QuotationEmailSettings GetQuotationDetails(long ClientId)
        {
            QuotationEmailSettings quotationEmailSettings = new QuotationEmailSettings();
            DataTable QuotationDetailsDT = DataContext.GetData.GetQuotationDetails(ClientId);

            // Each row overwrites every field, so when several rows come back only the last one's
            // values remain.
            foreach (DataRow dr in QuotationDetailsDT.Rows)
            {
                quotationEmailSettings.DisplayName = dr["DisplayName"].ToString();
                quotationEmailSettings.FromEmail = dr["FromEmail"].ToString();
                quotationEmailSettings.CCEmail = dr["CCEmail"].ToString();
                quotationEmailSettings.EmailSubject = dr["EmailSubject"].ToString();
                quotationEmailSettings.EmailSignature = dr["EmailSignature"].ToString();
                quotationEmailSettings.EmailBody = dr["EmailBody"].ToString();
                // A DBNull flag gives false. Otherwise the value's text goes to Convert.ToBoolean,
                // so "True" and "False" parse, but "1" throws FormatException, which this method
                // does not catch and passes on to its caller.
                quotationEmailSettings.IsAutoEmail = !dr["IsAutoEmail"].Equals(DBNull.Value) && (Convert.ToBoolean(dr["IsAutoEmail"].ToString()));
            }
            return quotationEmailSettings;
        }
    }
}
