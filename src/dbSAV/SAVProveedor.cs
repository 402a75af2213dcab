/*
 * Reads two boolean settings of one provider from SAVProveedor, matched by Clave.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVProveedor
    {
        public string Error = "";
        public bool RecepOCAjustes;
        public bool NCDescuentosAut;

        public void LeeProveedor(string Proveedor, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVProveedor Where Clave = @Clave ", Coneccion);
                cmdSelect.Parameters.Add("@Clave", SqlDbType.VarChar).Value = Proveedor ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first matching row is used; a missing provider sets Error and leaves
                // both flags at their earlier values. Error is never cleared here, so a stale
                // message survives a later successful read.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    // A NULL in either column makes the Boolean cast throw, which ends in Error.
                    this.RecepOCAjustes = (Boolean)vSQLReader["RecepOCAjustes"];
                    this.NCDescuentosAut = (Boolean)vSQLReader["NCDescuentosAut"];
                }
                else
                {
                    this.Error = "Error.No se encontró el Proveedor: " + Proveedor;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }
        
    }
}
