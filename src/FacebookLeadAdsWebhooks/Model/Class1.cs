/*
 * Newtonsoft.Json shapes for lead webhook payloads and travel enquiries. JsonData holds the
 * top-level object name and a list of entries. Change pairs a field name with its value.
 * LeadFormData describes a lead form. TripCrafters mirrors an enquiry record whose keys already
 * match its property names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace FacebookLeadAdsWebhooks.Model
{
    public class Class1
    {
     
    }
    /// <summary>
    /// Only Entry and Object are bound to explicit JSON keys. FullName has no attribute, so
    /// Newtonsoft matches it by property name.
    /// </summary>
    public class JsonData
    {
        public string FullName { get; set; }
        [JsonProperty("entry")]
        public List<Entry> Entry { get; set; }
        [JsonProperty("object")]
        public string Object { get; set; }

      
    }
    /// <summary>
    /// One changed field. Its "value" object is deserialized into Value.
    /// </summary>
    public class Change
    {
        [JsonProperty("field")]
        public string Field { get; set; }
        [JsonProperty("value")]
        public Value Value { get; set; }
    }
    /// <summary>
    /// One entry of a leadgen webhook: the page it concerns, when, and its changes.
    /// </summary>
    public class Entry
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("time")]
        public long Time { get; set; }
        [JsonProperty("changes")]
        public List<Change> Changes { get; set; }
    }
    /// <summary>
    /// The value of a leadgen change: the new lead's id and the ids of its page, form and ad.
    /// </summary>
    public class Value
    {
        [JsonProperty("leadgen_id")]
        public string LeadgenId { get; set; }
        [JsonProperty("page_id")]
        public string PageId { get; set; }
        [JsonProperty("form_id")]
        public string FormId { get; set; }
        [JsonProperty("adgroup_id")]
        public string AdgroupId { get; set; }
        [JsonProperty("ad_id")]
        public string AdId { get; set; }
        [JsonProperty("created_time")]
        public long CreatedTime { get; set; }
    }
    /// <summary>
    /// Lead form metadata, including the URL from which its leads can be exported as CSV.
    /// </summary>
    public class LeadFormData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("leadgen_export_csv_url")]
        public string CsvExportUrl { get; set; }
        [JsonProperty("locale")]
        public string Locale { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
    /// <summary>
    /// The property names are the snake_case JSON keys themselves, so no attributes are needed for
    /// binding.
    /// </summary>
    public class TripCrafters
    {
        public long lead_id { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        /// <summary>
        /// The date fields are non-nullable DateTime. A key absent from the JSON leaves
        /// DateTime.MinValue.
        /// </summary>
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
        public string phone_verification_details { get; set; }
        public bool is_tickets_booked { get; set; }
    }
}
