/*
 * Resolves a user id to the Usuario column of SAVUsuario and leaves the result in Capturo for the
 * caller to read. An unknown id or any exception sets Error instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVUsuario
    {
        public string Error ="";
        public void LeeUsuario(string UserId, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select Usuario From SAVUsuario Where UserId = @UserId ", Coneccion);
                // A null id is queried as "". Neither Capturo nor Error is reset at the start, so
                // on a miss Capturo keeps the previous user and Error may hold an older message.
                cmdSelect.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.Capturo = vSQLReader["Usuario"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró el Usuario: " + UserId;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }

        public string Capturo = "";
    }
}
