/*
 * Loads a queued e-mail from the SAVTempEmail table by folio into public string fields, then
 * records the send outcome back on the same row. LeeTempEmail copies the addresses, subject, body,
 * ten attachment columns and the mail server settings from the first matching row.
 * ActualizaTempEmail marks that row as sent, or as not sent with an error text. Both methods use
 * an open connection owned by the caller and report exceptions through Error instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVTempEmail
    {
        /// <summary>
        /// Holds "Error." plus the exception message. ActualizaTempEmail clears it first, but
        /// LeeTempEmail does not, so a message from an earlier call survives a successful read.
        /// </summary>
        public string Error = "";
        public string Fecha = "";
        public string Hora = "";
        public string EmailFrom = "";
        public string EmailTo ="";
        public string Subject = "";
        public string Mensaje = "";
        public string Envio = "";
        public string Modulo = "";
        public string Attachment01 = "";
        public string Attachment02 = "";
        public string Attachment03 = "";
        public string Attachment04 = "";
        public string Attachment05 = "";
        public string Attachment06 = "";
        public string Attachment07 = "";
        public string Attachment08 = "";
        public string Attachment09 = "";
        public string Attachment10 = "";
        public string MailServer = "";
        public string MailUsername = "";
        public string MailPassword = "";
        public string MailServerPort = "";
        public string MailCopia = "";

        /// <summary>
        /// When no row matches the folio, every field keeps its previous value and Error is not
        /// set. A missing folio therefore looks like a successful read of the old values.
        /// </summary>
        public void LeeTempEmail(string Folio, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVTempEmail Where Folio = @Folio", Coneccion);
                // A null Folio is passed as is, not turned into "" as the other methods here do.
                // ADO.NET then sends no value, and the resulting SqlException ends up in Error.
                cmdSelect.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    // A NULL column gives an empty string, because DBNull.ToString returns "".
                    this.Fecha = vSQLReader["Fecha"].ToString();
                    this.Hora = vSQLReader["Hora"].ToString();
                    this.EmailFrom = vSQLReader["EmailFrom"].ToString();
                    this.EmailTo = vSQLReader["EmailTo"].ToString();
                    this.Subject = vSQLReader["Subject"].ToString();
                    this.Mensaje = vSQLReader["Mensaje"].ToString();
                    this.Envio = vSQLReader["Envio"].ToString();
                    this.Modulo = vSQLReader["Modulo"].ToString();
                    this.Attachment01 = vSQLReader["Attachment01"].ToString();
                    this.Attachment02 = vSQLReader["Attachment02"].ToString();
                    this.Attachment03 = vSQLReader["Attachment03"].ToString();
                    this.Attachment04 = vSQLReader["Attachment04"].ToString();
                    this.Attachment05 = vSQLReader["Attachment05"].ToString();
                    this.Attachment06 = vSQLReader["Attachment06"].ToString();
                    this.Attachment07 = vSQLReader["Attachment07"].ToString();
                    this.Attachment08 = vSQLReader["Attachment08"].ToString();
                    this.Attachment09 = vSQLReader["Attachment09"].ToString();
                    this.Attachment10 = vSQLReader["Attachment10"].ToString();
                    // The column names differ from the field names here: MailServer comes from
                    // MailServerHost.
                    this.MailServer = vSQLReader["MailServerHost"].ToString();
                    this.MailUsername = vSQLReader["MailUserName"].ToString();
                    this.MailPassword = vSQLReader["MailPassword"].ToString();
                    this.MailServerPort = vSQLReader["MailServerPort"].ToString();
                    this.MailCopia = vSQLReader["MailCopia"].ToString();
                }
                vSQLReader.Close();
            }
            catch (Exception Ex)
            {
                this.Error = "Error."+ Ex.Message;
            }
        }

        /// <summary>
        /// Picks one of two strings by the flag. ActualizaTempEmail uses it to choose the SET
        /// clause of the update.
        /// </summary>
        public string IfStr(Boolean Value, string ValueIfTrue, string ValueIfFalse)
        {
            if (Value == true)
                return ValueIfTrue;
            else
                return ValueIfFalse;
        }

        public void ActualizaTempEmail(string Folio,Boolean ExisteError,string MsjError,SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                // With ExisteError false the text becomes "Update SAVTempEmail Set Enviado = 1
                // Where Folio = @Folio", and the stored Error column is left as it was. With true
                // it sets Enviado = 0 and writes the message. The affected-row count is ignored,
                // so an unknown folio changes nothing and raises no error.
                SqlCommand cmdUpdate = new SqlCommand("Update SAVTempEmail Set "+
                    IfStr(ExisteError,"Enviado = 0 ,Error = @Error ","Enviado = 1 ")+
                    "Where Folio = @Folio", Coneccion);
                // @Error is added in both cases. SQL Server accepts it even when the chosen text
                // does not use it. A null message is stored as "".
                cmdUpdate.Parameters.Add("@Error", SqlDbType.VarChar).Value = MsjError ?? "";
                cmdUpdate.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio;
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error."+Ex.Message;
            }
        }
    }
}
