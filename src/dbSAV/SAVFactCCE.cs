/*
 * Loads the foreign-trade data of one invoice from SAVFactCCE into public fields. LeeFacturaCE
 * runs one query by series and invoice number, copies the first matching row into the fields and
 * sets ExistenDatos; callers read the fields after the call.
 */
using System;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVFactCCE
    {
        public string Error = "";

        /// <summary>
        /// False on a fresh instance; LeeFacturaCE sets it from whether a row was found, and an
        /// exception keeps whatever value it had reached.
        /// </summary>
        public bool ExistenDatos=false;
        public string TipoOperacion = "";
        public int Subdivision = 0;
        public string Incoterm = "";
        public string ClaveDePedimento = "";
        public int CertificadoOrigen = 0;
        public string EmisorPais = "";
        public string EmisorMunicipio = "";
        public string EmisorLocalidad = "";
        public string EmisorEstado = "";
        public string EmisorCP = "";
        public string EmisorCalle = "";
        public string ReceptorPais = "";
        public string ReceptorMunicipio = "";
        public string ReceptorLocalidad = "";
        public string ReceptorEstado = "";
        public string ReceptorCP = "";
        public string ReceptorCalle = "";
        public string NumRegIdTrib = "";
        public decimal TotalUSD = 0;
        public string NumCertificadoOrigen="";

        /// <summary>
        /// Only the first matching row is read. With no match, the other fields are not cleared and
        /// keep any earlier values.
        /// </summary>
        public void LeeFacturaCE(string Serie, string Factura, SqlConnection Coneccion)
        {
            SqlDataReader dr = null;
            try
            {

                var cmd = new SqlCommand("Select * From SAVFactCCE  Where Serie = @Serie   And NumFac = @Factura", Coneccion);
                cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                cmd.Parameters.AddWithValue("@Factura", Factura ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    dr.Read();
                    ExistenDatos = true;
                    TipoOperacion = dr["TipoOperacion"].ToString();
                    // Subdivision and CertificadoOrigen must be int columns; a null or another
                    // type throws and sends control to the catch, with ExistenDatos already true
                    // and only the earlier fields filled.
                    Subdivision = (Int32)dr["Subdivision"];
                    Incoterm = dr["Incoterm"].ToString();
                    ClaveDePedimento = dr["ClaveDePedimento"].ToString();
                    CertificadoOrigen = (Int32)dr["CertificadoOrigen"];
                    EmisorPais = dr["EmisorPais"].ToString();
                    EmisorMunicipio = dr["EmisorMunicipio"].ToString();
                    EmisorLocalidad = dr["EmisorLocalidad"].ToString();
                    EmisorEstado = dr["EmisorEstado"].ToString();
                    EmisorCP = dr["EmisorCP"].ToString();
                    EmisorCalle = dr["EmisorCalle"].ToString();
                    ReceptorPais = dr["ReceptorPais"].ToString();
                    ReceptorMunicipio = dr["ReceptorMunicipio"].ToString();
                    ReceptorLocalidad = dr["ReceptorLocalidad"].ToString();
                    ReceptorEstado = dr["ReceptorEstado"].ToString();
                    ReceptorCP = dr["ReceptorCP"].ToString();
                    ReceptorCalle = dr["ReceptorCalle"].ToString();
                    NumRegIdTrib = dr["NumRegIdTrib"].ToString();
                    // Rounded to 2 places with halves away from zero, so 10.125 becomes 10.13.
                    TotalUSD =Math.Round((decimal)dr["TotalUSD"],2,MidpointRounding.AwayFromZero);
                    NumCertificadoOrigen = dr["NumCertificadoOrigen"].ToString();
                }
                else
                {
                    ExistenDatos = false;
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                // Error is not cleared at the start, so a message from an earlier failed call
                // stays after a later success.
                if (dr != null) dr.Close();
                Error = "Error."+ex.Message;
            }
        }

    }
}
