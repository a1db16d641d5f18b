using System;
using System.Web;

namespace FacebookLeadAdsWebhooks.Controller
{
    public class FormsLeads
    {
        public Formulario[] data { get; set; }
        public Paging paging { get; set; }
    }

    public class Formulario
    {

        // ID unico del formulario
        public string id { get; set; }

        // Enlace para descargar los leads
        public string leadgen_export_csv_url { get; set; }

        public string locale { get; set; }
        public string name { get; set; }
        public string status { get; set; }
    }

    public class Paging
    {

        public Cursors cursors { get; set; }
    }

    public class Cursors
    {

        public string before { get; set; }
        public string after { get; set; }
    }

    public class QuotationEmailSettings
    {

        //
        // Summary:
        //     Gets or sets the DisplayName.
        //
        // Value:
        //     The DisplayName.
        public string DisplayName { get; set; }
        //
        // Summary:
        //     Gets or sets the FromEmail.
        //
        // Value:
        //     The FromEmail.
        public string FromEmail { get; set; }
        //
        // Summary:
        //     Gets or sets the CCEmail.
        //
        // Value:
        //     The CCEmail.
        public string CCEmail { get; set; }
        //
        // Summary:
        //     Gets or sets the EmailSubject.
        //
        // Value:
        //     The EmailSubject.
        public string EmailSubject { get; set; }
        //
        // Summary:
        //     Gets or sets the EmailBody.
        //
        // Value:
        //     The EmailBody.
        public string EmailBody { get; set; }
        //
        // Summary:
        //     Gets or sets the EmailSignature.
        //
        // Value:
        //     The EmailSignature.
        public string EmailSignature { get; set; }
        //
        // Summary:
        //     Gets or sets the Notes.
        //
        // Value:
        //     The Notes.
        public string Notes { get; set; }
        //
        // Summary:
        //     Gets or sets the IsAutoEmail.
        //
        // Value:
        //     The IsAutoEmail.
        public bool IsAutoEmail { get; set; }
        //
        // Summary:
        //     Gets or sets the RecordStatusId.
        //
        // Value:
        //     The RecordStatusId.
        public int RecordStatusId { get; set; }
        //
        // Summary:
        //     Gets or sets the CreatedBy.
        //
        // Value:
        //     The CreatedBy.
        public Int64 CreatedBy { get; set; }
        //
        // Summary:
        //     Gets or sets the CreatedOn.
        //
        // Value:
        //     The CreatedOn.
        public string CreatedOn { get; set; }
        //
        // Summary:
        //     Gets or sets the UpdatedBy.
        //
        // Value:
        //     The UpdatedBy.
        public Int64 UpdatedBy { get; set; }
        //
        // Summary:
        //     Gets or sets the UpdatedOn.
        //
        // Value:
        //     The UpdatedOn.
        public string UpdatedOn { get; set; }


    }

    public class TripCarafterVM
    {

        public Int64 lead_id { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public DateTime date_purchased { get; set; }
        public DateTime date_created { get; set; }
        public DateTime date_phone_verified { get; set; }
        public int adults { get; set; }
        public int minors { get; set; }
        public string leaving_from { get; set; }
        public string going_to { get; set; }
        public DateTime departure_date { get; set; }
        public string trip_duration { get; set; }
        public string trip_budget { get; set; }
        public string services_required { get; set; }
        public string trip_type { get; set; }
        public string additional_details { get; set; }
        public string phone_verification_d { get; set; }
        public Boolean is_tickets_booked { get; set; }
    }
}
