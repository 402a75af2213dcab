/*
 * Builds a comma-separated list of "quantity name" entries for the gift rows of one invoice in
 * SAVFactDR, ordered by product. It leaves the list in Regalos and reports errors in Error.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV {
    class SAVFactDR {

        public string Error = "";
        public string Regalos = "";
        public string Error1 = "";

        private decimal Cantidad;

        public void LeeFactDR(string Serie, string Factura, SqlConnection Coneccion) {
            SqlDataReader SqlReader = null;
            SqlCommand Comando = null;

            try {
                Comando = new SqlCommand("Select * From SAVFactDR " + 
                                         " Where Serie = @Serie" + 
                                         "   And NumFac = @NumFac Order by Producto", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    while (SqlReader.Read()) {
                        // Rounding to whole units uses the default round-half-to-even rule, so 2.5
                        // becomes 2 and 3.5 becomes 4.
                        Cantidad = Math.Round((decimal)SqlReader["Cantidad"], 0);
                        Regalos = Regalos + "," + Cantidad.ToString() +
                                            " " + SqlReader["Nombre"].ToString();
                    }
                    // Each row is prefixed with a comma, so the first character is dropped: ",2
                    // A,1 B" becomes "2 A,1 B". This runs only when rows were read.
                    Regalos = Regalos.Remove(0, 1);
                }
                else {
                    Error = "Error.No existen regalos en la factura: " + Serie + "-" + Factura;
                }
                SqlReader.Close();

            }
            catch (Exception ex) { Error = "Error." + ex.Message; }
        }
    }
}
