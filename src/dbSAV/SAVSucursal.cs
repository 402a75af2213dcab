/*
 * Looks up a branch's RFC in the SAVSucursal table over a connection the caller supplies and has
 * already opened. Exceptions are caught and reported through the Error field, not thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVSucursal
    {
        public string Error = "";

        public string LeeRFCSucursal(string Sucursal,SqlConnection Coneccion)
        {
            string RFC = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVSucursal Where Sucursal = @Sucursal ", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first matching row is read. A null branch is queried as an empty
                // string. No match and a failure both return "", so only Error tells them apart.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    RFC = vSQLReader["RFC"].ToString();
                }
                vSQLReader.Close();
                return RFC;
            }
            catch (Exception Ex)
            {
                this.Error = "Error."+Ex.Message;
                return RFC;
            }
        }
    }
}
