/*
 * Drives the webhook actions through the in-memory Web API and checks what each one answered, or
 * the row its stored procedure received, which Stored looks up by procedure, database and a column
 * value unique to the test. xUnit gives every test the same StandIns object, so all tests share
 * one set of databases and rows. Two tests call GetClientId or CreateEmailSchedules directly
 * instead of an action. The database-down test stops that shared server and starts it again in
 * finally.
 */
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using FacebookLeadAdsWebhooks.Controller;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacebookLeadAdsWebhooks.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, which the database-down test needs: it
    /// stops the shared server while no other test here is using it.
    /// </summary>
    [Collection("stand-ins")]
    public class LeadTests
    {
        private readonly StandIns standIns;

        public LeadTests(StandIns standIns) { this.standIns = standIns; }

        [Fact]
        public async Task SaveLeadsStoresTheLeadWithItsComments()
        {
            var response = await Api.Post("api/Webhooks/SaveLeads?FullName=Asha&Email=asha@example.com&PhoneNo=981&Ocassion=Honeymoon&MaritalStatus=Married&City=Pune&LastName=Rao");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var row = standIns.Stored("USP_C_Query_Create_Facebook", "DB1", "FirstName", "Asha");
            Assert.Equal(40695, (long)row["ClientId"]);
            Assert.Equal("Rao", (string)row["SurName"]);
            // Every input comes from the query string with no body, and LastName is expected as
            // SurName. Comments pins the separators exactly: "Ocassion : " with a space before the
            // colon, then " Marital Status: ", then " City:" with none after it.
            Assert.Equal("Ocassion : Honeymoon Marital Status: Married City:Pune", (string)row["Comments"]);
        }

        [Theory]
        [InlineData("SaveFbLeads", "USP_C_Query_Create_Facebook", "DB1")]
        [InlineData("SaveFbLeadsLog", "USP_C_Query_Create_JD", "DB3")]
        public async Task FormLeadsAreStoredWithFormAndRequirement(string action, string procedure, string database)
        {
            // The anonymous object is serialized to JSON and bound to Query, so its names must
            // match the properties, DepatureDate included. SaveFbLeads goes to DB1, and
            // SaveFbLeadsLog goes to DB3's JD procedure.
            var response = await Api.Post("api/Webhooks/" + action, new { FirstName = action, Phone = "77", ClientId = 901, FormName = "Goa", Requirements = "2 nights", DepatureDate = "2027-01-15T00:00:00" });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var row = standIns.Stored(procedure, database, "FirstName", action);
            Assert.Equal(901, (long)row["ClientId"]);
            Assert.Equal("Form : Goa Requirement: 2 nights", (string)row["Comments"]);
            Assert.Equal(new System.DateTime(2027, 1, 15), (System.DateTime)row["EarliestDepartureDate"]);
        }

        [Fact]
        public async Task WebsiteLeadsAreMappedOntoTheQuery()
        {
            await Api.Post("api/Webhooks/SaveFbLeadsWP", new { YourName = "Meena", YourNumber = "911", YourEmail = "meena@example.com", Person = "3", YourDestination = "Bali" });
            // A lead with an empty Person and no number or e-mail is expected to be stored with
            // Adults 0, while Person "3" gives Adults 3, both under client 73692.
            var response = await Api.Post("api/Webhooks/SaveFbLeadsWP", new { YourName = "Nobody", Person = "" });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var row = standIns.Stored("USP_C_Query_Create_Facebook", "DB1", "FirstName", "Meena");
            Assert.Equal(73692, (long)row["ClientId"]);
            Assert.Equal("911", (string)row["Phone"]);
            Assert.Equal("meena@example.com", (string)row["Email"]);
            Assert.Equal("Bali", (string)row["Destination"]);
            Assert.Equal(3, (int)row["Adults"]);
            Assert.Equal(0, (int)standIns.Stored("USP_C_Query_Create_Facebook", "DB1", "FirstName", "Nobody")["Adults"]);
        }

        [Theory]
        [InlineData("JustDialLeads", "Just Dial")]
        [InlineData("SulekhaLeadImport", "Sulekha")]
        [InlineData("PCrmLeads", null)]
        public async Task PartnerLeadsAreStoredWithTheirSource(string action, string source)
        {
            // The body uses JdLead's field names. Only Source differs between the three actions,
            // and PCrmLeads stores none.
            var response = await Api.Post("api/Webhooks/" + action, new { name = action, mobile = "88", leadid = "L1", leadtype = "hot", city = "Delhi", company = "KCo", ClientId = 321 });

            Assert.Equal("Success", await response.Content.ReadAsStringAsync());
            var row = standIns.Stored("USP_C_Query_Create_JD", "DB3", "FirstName", action);
            Assert.Equal(source, (string)row["Source"]);
            Assert.Equal(321, (long)row["ClientId"]);
            // The expected text is a leading space, then "Lead Requirements- ", then each posted
            // detail as "Label - value", joined by "| ". Email, category, Area and brancharea are
            // not posted and add nothing.
            Assert.Equal(" Lead Requirements- Lead Id - L1| Lead Type - hot| Lead City - Delhi| Company - KCo", (string)row["Comments"]);
        }

        [Fact]
        public async Task TravelSiteLeadsGoToTheirClient()
        {
            var response = await Api.Post("api/Webhooks/TCLeads", new { lead_id = 88, firstname = "Tia", phone = "5", adults = 2, minors = 1, leaving_from = "Mumbai", going_to = "Leh", trip_budget = "50000" });

            Assert.Equal("Success", await response.Content.ReadAsStringAsync());
            var row = standIns.Stored("USP_C_Query_Create_JD", "DB3", "FirstName", "Tia");
            Assert.Equal(1623, (long)row["ClientId"]);
            Assert.Equal("TC", (string)row["Source"]);
            // Neither client nor source is posted, yet 1623 and "TC" are expected. The
            // date_purchased and departure_date values are not posted and their text is not fixed,
            // so only the parts around them are checked.
            Assert.StartsWith(" Lead Requirements- Lead Id - 88| date_purchased - ", (string)row["Comments"]);
            Assert.Contains("| Adults - 2| Minor - 1| Leaving From - Mumbai| Going To - Leh| trip_budget - 50000| departure_date - ", (string)row["Comments"]);
        }

        [Fact]
        public async Task FacebookLeadsByGetTakeTheirClientOrZero()
        {
            using (var client = Api.Client())
            {
                var response = await client.GetAsync("api/Webhooks/FbsLeads?name=Farah&email=f@example.com&mobile=1&clientid=512&message=beach&destination=Goa&traveldate=2027-03-03");
                Assert.Equal("Success", await response.Content.ReadAsStringAsync());
                // With every parameter empty the answer is not checked. The lead must still be
                // stored, with ClientId 0 for the empty clientid.
                await client.GetAsync("api/Webhooks/FbsLeads?name=Noclient&email=&mobile=&clientid=&message=&destination=&traveldate=");
            }

            var row = standIns.Stored("USP_C_Query_Create_JD", "DB3", "FirstName", "Farah");
            Assert.Equal(512, (long)row["ClientId"]);
            Assert.Equal("Facebook", (string)row["Source"]);
            Assert.Equal(" Lead Requirements- Destination - Goa| Travel Date - 2027-03-03| Req - beach", (string)row["Comments"]);
            Assert.Equal(0, (long)standIns.Stored("USP_C_Query_Create_JD", "DB3", "FirstName", "Noclient")["ClientId"]);
        }

        [Fact]
        public async Task DemoRequestsAreStoredForTheDemoClient()
        {
            // Demo requests go to the DemoFacebook procedure in DB2 under client 40523. Source is
            // stored as SourceName and City as Destination.
            var response = await Api.Post("api/Webhooks/SaveScheduleDemo?formId=f1&Requirements=crm&fullName=Dev&Email=dev@example.com&Phone=44&CompanyName=DevCo&Source=Facebook&City=Jaipur");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var row = standIns.Stored("USP_C_Query_Create_DemoFacebook", "DB2", "FirstName", "Dev");
            Assert.Equal(40523, (long)row["ClientId"]);
            Assert.Equal("DevCo", (string)row["CompanyName"]);
            Assert.Equal("Facebook", (string)row["SourceName"]);
            Assert.Equal("Jaipur", (string)row["Destination"]);
        }

        [Fact]
        public async Task QuotationSettingsAreReadOrLeftEmpty()
        {
            using (var client = Api.Client())
            {
                var settings = JObject.Parse(await client.GetStringAsync("api/Webhooks/GetQuotationDetails?ClientId=40695"));
                Assert.Equal("Holiday Desk", (string)settings["DisplayName"]);
                Assert.Equal("quotes@holidaydesk.example", (string)settings["FromEmail"]);
                Assert.True((bool)settings["IsAutoEmail"]);

                // Client 7 has no settings row. The answer must still carry the keys, since
                // casting a missing IsAutoEmail to bool would throw, and it gives a null
                // DisplayName and false.
                var none = JObject.Parse(await client.GetStringAsync("api/Webhooks/GetQuotationDetails?ClientId=7"));
                Assert.Null((string)none["DisplayName"]);
                Assert.False((bool)none["IsAutoEmail"]);
            }
        }

        [Fact]
        public void ClientIdComesFromTheFormOrIsZero()
        {
            // The static GetClientId reads the database directly. An unknown form, for which
            // GetClientIdFromFormId leaves @ClientId NULL, must give 0.
            Assert.Equal(40695, WebhooksController.GetClientId("904512377"));
            Assert.Equal(0, WebhooksController.GetClientId("111"));
        }

        [Fact]
        public void EmailSchedulesAreQueued()
        {
            var query = new Query { ClientId = 40695, Id = 12, DisplayName = "Holiday Desk", From = "quotes@holidaydesk.example", Sendto = "asha@example.com", Subject = "Quote", Body = "Hello" };

            Assert.Equal(1, DataContext.GetData.CreateEmailSchedules(query));
            var row = standIns.Stored("EmailSchedules_Create", "DB1", "EmailTo", "asha@example.com");
            Assert.Equal(12, (long)row["QueryId"]);
            Assert.Equal("Quote", (string)row["EmailSubject"]);
        }

        [Fact]
        public async Task WithTheDatabaseDownLeadsAreNotAnsweredAsSaved()
        {
            // Clearing SqlClient's pools stops the next calls from reusing a connection opened
            // before the stop, so each must open a new one and fail.
            standIns.Stop();
            SqlConnection.ClearAllPools();
            try
            {
                var response = await Api.Post("api/Webhooks/SaveLeads?FullName=Lost&Email=&PhoneNo=&Ocassion=&MaritalStatus=&City=&LastName=");
                // Both a query-string action and a JSON action must answer 502 Bad Gateway when
                // the database cannot be reached.
                Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
                response = await Api.Post("api/Webhooks/JustDialLeads", new { name = "Lost" });
                Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
            }
            finally
            {
                // It is started again in finally so later tests in the collection find their
                // databases even when an assertion above fails.
                standIns.Start();
            }
        }
    }
}
