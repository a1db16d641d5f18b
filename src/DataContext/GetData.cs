/*
 * Data access through stored procedures. One method reads a client's quotation e-mail settings
 * into a table. The other turns a Query into one queued e-mail row. Each call gets its own
 * connection from LEDContext.SqlHelper, and the methods share no state.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DataContext
{
    public class GetData
    {
        /// <summary>
        /// Get Quotation Sending details from user account
        /// </summary>
        /// <param name="ClientId"></param>
        /// <returns>DataTable</returns>
        public static DataTable GetQuotationDetails(long ClientId)
        {
            // Starts as an empty table, so a client with no settings gets an empty DataTable
            // rather than null.
            DataTable dtbl = new DataTable();
            SqlParameter objPrm = new SqlParameter("@ClientId", ClientId);
            DataSet ds = LEDContext.SqlHelper.ExecuteDataset(LEDContext.SqlHelper.GetConnection(), CommandType.StoredProcedure, "GetQuotationEmailSettings_ForFrontend", new[] { objPrm });

            // Only the first result set is read. When it has zero rows, the empty table created
            // above is returned instead.
            if (ds.Tables[0].Rows.Count > 0)
            {
                dtbl = ds.Tables[0];
            }
            return dtbl;
        }
        /// <summary>
        /// Passes the Query's client, query id, sender, recipients, subject, body and file paths to
        /// EmailSchedules_Create. It returns whatever SqlHelper.ExecuteNonQuery reports for that
        /// call.
        /// </summary>
        public static int CreateEmailSchedules(FacebookLeadAdsWebhooks.Controller.Query query)
        {
            SqlParameter objPrm1 = new SqlParameter("@ClientId", query.ClientId);
            SqlParameter objPrm2 = new SqlParameter("@QueryId", query.Id);
            SqlParameter objPrm3 = new SqlParameter("@DisplayName", query.DisplayName);
            SqlParameter objPrm4 = new SqlParameter("@FromEmail", query.From);
            SqlParameter objPrm5 = new SqlParameter("@EmailTo", query.Sendto);
            SqlParameter objPrm6 = new SqlParameter("@CCEmailId", query.CcTo);
            SqlParameter objPrm7 = new SqlParameter("@EmailSubject", query.Subject);
            SqlParameter objPrm8 = new SqlParameter("@EmailBody", query.Body);
            SqlParameter objPrm9 = new SqlParameter("@Attachment", query.PdfPath);
            SqlParameter objPrm10 = new SqlParameter("@FilePath", query.FilePath);
            SqlParameter objPrm11 = new SqlParameter("@RecordStatusId", query.RecordStatusId);
            // Every schedule created here is stamped with -1 as both creator and updater.
            SqlParameter objPrm12 = new SqlParameter("@CreatedBy", -1);
            SqlParameter objPrm13 = new SqlParameter("@UpdatedBy", -1);
            // @Id, @IsSuccess and @Message are output parameters that the procedure fills. Each
            // one is declared with int.MaxValue as its size.
            SqlParameter objPrm14 = new SqlParameter("@Id", SqlDbType.BigInt, int.MaxValue)
            {
                Direction = ParameterDirection.Output
            };
            SqlParameter objPrm15 = new SqlParameter("@IsSuccess", SqlDbType.Bit, int.MaxValue)
            {
                Direction = ParameterDirection.Output
            };
            SqlParameter objPrm16 = new SqlParameter("@Message", SqlDbType.VarChar, int.MaxValue)
            {
                Direction = ParameterDirection.Output
            };

            int count = 0;
            // The integer result of ExecuteNonQuery is returned unchanged. The output parameter
            // values are not read here.
            count = LEDContext.SqlHelper.ExecuteNonQuery(LEDContext.SqlHelper.GetConnection(), CommandType.StoredProcedure, "EmailSchedules_Create", new[] { objPrm1, objPrm2, objPrm3, objPrm4, objPrm5, objPrm6, objPrm7, objPrm8, objPrm9, objPrm10, objPrm11, objPrm12, objPrm13, objPrm14, objPrm15, objPrm16 });

            return count;
        }

    }
}
