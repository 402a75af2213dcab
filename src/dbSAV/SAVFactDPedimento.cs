/*
 * Looks up the pedimento row of one product on one invoice in SAVFactDPedimento. LeePedimentoD
 * joins that row into the comma-separated PedimentoD string and reports failures in Error instead
 * of throwing.
 */
using System;

using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV {
    class SAVFactDPedimento {

        public string Error = "";
        public string PedimentoD = "";
        public string FechaStr = "";
        public string Pedimento = "";
        public string FechaPedimento = "";
        public string Aduana = "";

        public void LeePedimentoD(string Serie, string Factura, string Producto, SqlConnection Coneccion) {
            SqlDataReader SqlReader = null;
            SqlCommand Comando = null;

            try {
                Comando = new SqlCommand("Select Pedimento,CONVERT(VARCHAR(10),PedimentoFecha,6) As Fecha,AgenciaAduanal,Aduana " + 
                                         " From SAVFactDPedimento " + 
                                         " Where Serie = @Serie " + 
                                         "   And NumFac = @NumFac " + 
                                         "   And Producto = @Producto", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura;
                Comando.Parameters.Add("@Producto", SqlDbType.VarChar).Value = Producto;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    // Only the first matching row is used, even if the product has several.
                    SqlReader.Read();
                    // SQL Server style 6 yields "dd mon yy". The replacements turn the four
                    // English month abbreviations listed into Spanish and the spaces into hyphens,
                    // so "dd Aug yy" becomes "dd-Ago-yy". Other months pass through unchanged.
                    FechaStr = SqlReader["Fecha"].ToString();
                    FechaStr = FechaStr.Replace("Jan", "Ene");
                    FechaStr = FechaStr.Replace("Apr", "Abr");
                    FechaStr = FechaStr.Replace("Aug", "Ago");
                    FechaStr = FechaStr.Replace("Dec", "Dic");
                    FechaStr = FechaStr.Replace(" ", "-");

                    // The order is pedimento, date, AgenciaAduanal, Aduana. The Pedimento,
                    // FechaPedimento and Aduana fields are not filled by this method.
                    PedimentoD = SqlReader["Pedimento"].ToString() + "," +
                                 FechaStr + "," + SqlReader["AgenciaAduanal"].ToString() + "," + SqlReader["Aduana"].ToString();
                }
                else {
                    Error = "Error.No se encontró el Pedimento: " + Serie + "-" + Factura;
                }
                SqlReader.Close();

            }
            catch (Exception ex) { Error = "Error." + ex.Message; }
        }
    }
}
