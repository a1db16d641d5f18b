/*
 * A lead as it is stored through the query procedures, and the e-mail queued for it. The web
 * forms post it as JSON (the Your* fields and Person come from the WordPress form); the other
 * actions fill it from their own inputs. The dates are nullable, so a lead without them sends
 * NULL rather than a date SQL Server refuses.
 */
using System;

namespace FacebookLeadAdsWebhooks.Controller
{
    public class Query
    {
        public long Id { get; set; }
        public long ClientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string CompanyName { get; set; }
        public int Adults { get; set; }
        public int NumberOfChildrens { get; set; }
        public string AgeOfChildren { get; set; }
        public int Infant { get; set; }
        public int NoOfChildrenTwelveAbove { get; set; }
        public int Duration { get; set; }
        public DateTime? DepatureDate { get; set; }
        public DateTime? ArrivalDate { get; set; }
        public string Destination { get; set; }
        public string DepartureAirport { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
        public string TypeOfService { get; set; }
        public int SourceId { get; set; }
        public string Source { get; set; }
        public string CampaignName { get; set; }
        public decimal ExpectedBudget { get; set; }
        public int PackageId { get; set; }
        public string FormName { get; set; }
        public string Requirements { get; set; }

        public string YourName { get; set; }
        public string YourNumber { get; set; }
        public string YourEmail { get; set; }
        public string YourDestination { get; set; }
        public string Person { get; set; }

        public string DisplayName { get; set; }
        public string From { get; set; }
        public string Sendto { get; set; }
        public string CcTo { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string PdfPath { get; set; }
        public string FilePath { get; set; }
        public int RecordStatusId { get; set; }
    }
}
