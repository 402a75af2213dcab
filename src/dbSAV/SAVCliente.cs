/*
 * Loads a customer from SAVCliente by its key, either as a full record into the public fields or
 * one boolean column at a time. Each read matches the Clave column through a parameter and uses
 * only the first row.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVCliente
    {
        public string Error = "";
        public string RFC = "";
        public string Nombre = "";
        public string Calle = "";
        public string NumExterior = "";
        public string NumInterior = "";
        public string Colonia = "";
        public string CP = "";
        public string Ciudad = "";
        public string Estado = "";
        public string Pais = "";
        public string UsoCFDI = "";
        public string TipoCliente = "";
        public string ClasificacionCliente = "";
        /// <summary>
        /// Keeps "0" when no customer row is found.
        /// </summary>
        public string Addenda = "0";
        public string Contrato = "";

        public void LeeCliente(string Cliente, SqlConnection Coneccion)
        {
            // Cleared first, so after this call Error reflects only this lookup.
            Error = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVCliente Where Clave = @Cliente", Coneccion);
                cmdSelect.Parameters.Add("@Cliente", SqlDbType.VarChar).Value = Cliente ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    // Dashes and spaces are removed, matching the way SAVCheqPM and SAVRecC strip
                    // the stored RFC before comparing.
                    this.RFC = vSQLReader["RFC"].ToString().Replace("-", "").Replace(" ", "");
                    this.Nombre = vSQLReader["Nombre"].ToString();
                    this.Calle = vSQLReader["Calle"].ToString();
                    this.NumExterior = vSQLReader["NumExterior"].ToString();
                    this.NumInterior = vSQLReader["NumInterior"].ToString();
                    this.Colonia = vSQLReader["Colonia"].ToString();
                    this.CP = vSQLReader["CP"].ToString();
                    this.Ciudad = vSQLReader["Ciudad"].ToString();
                    this.Estado = vSQLReader["Estado"].ToString();
                    this.Pais = vSQLReader["Pais"].ToString();
                    this.UsoCFDI = vSQLReader["UsoCFDI"].ToString();
                    this.TipoCliente = vSQLReader["TipoCliente"].ToString();
                    this.ClasificacionCliente = vSQLReader["ClasificacionCliente"].ToString();
                    // Addenda and Contrato come back as text whatever the column type; a NULL
                    // becomes an empty string.
                    this.Addenda = vSQLReader["Addenda"].ToString();
                    this.Contrato = vSQLReader["Contrato"].ToString();
                }
                else
                {
                    // The fields keep their previous values when no row matches.
                    this.Error = "Error.No se encontró el Cliente: " + Cliente;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        public bool LeeCodigoModeloCliente(string Cliente, SqlConnection Coneccion)
        {
            return LeeIndicador("CodigoModelo", Cliente, Coneccion);
        }

        public bool LeeIEPSDesgloseCliente(string Cliente, SqlConnection Coneccion)
        {
            return LeeIndicador("IEPSDesglose", Cliente, Coneccion);
        }

        /// <summary>
        /// The column name is placed into the SQL text, not bound, so it must be a fixed column
        /// name; the two callers pass CodigoModelo and IEPSDesglose. The result is false when no
        /// row exists or the read fails, and a NULL value makes the cast throw, which sets Error
        /// and returns false.
        /// </summary>
        bool LeeIndicador(string Columna, string Cliente, SqlConnection Coneccion)
        {
            bool Valor = false;
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select " + Columna + " From SAVCliente Where Clave = @Cliente", Coneccion);
                cmdSelect.Parameters.Add("@Cliente", SqlDbType.VarChar).Value = Cliente ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    Valor = (Boolean)vSQLReader[Columna];
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
            return Valor;
        }
    }
}
