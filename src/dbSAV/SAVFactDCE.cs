/*
 * Reads the goods lines of one invoice from SAVFactDCE and turns each row into an SDK
 * ComercioExteriorMercancia. LeeMercancias runs one parameterized query on the caller's open
 * connection, maps every row and returns the list. Failures are not thrown: they are written to
 * Error, and the list gathered so far is still returned.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

using System.Data;
using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

using Scisa.eFact.SDK3;

namespace ZalreDex.dbSAV {
    class SAVFactDCE {
        /// <summary>
        /// LeeMercancias only writes this and never clears it, so a message can remain from an
        /// earlier call.
        /// </summary>
        public string Error = "";

        public List<Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia> LeeMercancias(string Serie, string Factura, SqlConnection Coneccion) {

            SqlDataReader SqlReader = null;
            SqlCommand Comando = null;

            Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia Mercancia = new Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia();
            List<Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia> Mercancias = new List<Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia>();

            try {
                Comando = new SqlCommand("Select * From SAVFactDCE " + 
                                         " Where Serie = @Serie" + 
                                         "   And NumFac = @NumFac ", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura;
                SqlReader = Comando.ExecuteReader();

                // With no rows, Error is set but an empty list is still returned, so callers must
                // check Error to tell a missing invoice from a result.
                if (SqlReader.HasRows) {
                    while (SqlReader.Read()) {
                        // A fresh object for each row keeps the list entries from sharing one
                        // reference.
                        Mercancia = new Scisa.eFact.SDK3.CFDI.ComercioExteriorMercancia();

                        // Amounts are rounded to two decimals with ties away from zero, e.g.
                        // 12.345 becomes 12.35 rather than 12.34. The cast needs a non-null
                        // decimal column.
                        Mercancia.CantidadAduana = Math.Round((decimal)SqlReader["CantidadAduana"], 2, MidpointRounding.AwayFromZero);
                        // The Specified flags mark these optional values as present for the SDK.
                        // NoIdentificacion and ValorDolares get no flag here.
                        Mercancia.CantidadAduanaSpecified = true;
                        Mercancia.FraccionArancelaria = SqlReader["FraccionArancelaria"].ToString();
                        Mercancia.FraccionArancelariaSpecified = true;
                        Mercancia.NoIdentificacion = SqlReader["NoIdentificacion"].ToString();
                        Mercancia.UnidadAduana = SqlReader["UnidadAduana"].ToString();
                        Mercancia.UnidadAduanaSpecified = true;
                        Mercancia.ValorDolares = Math.Round((decimal)SqlReader["ValorDolares"], 2, MidpointRounding.AwayFromZero);
                        Mercancia.ValorUnitarioAduana = Math.Round((decimal)SqlReader["ValorUnitarioAduana"], 2, MidpointRounding.AwayFromZero);
                        Mercancia.ValorUnitarioAduanaSpecified = true;

                        Mercancias.Add(Mercancia);
                    }
                }
                else { Error = "Error.Datos de Mercancias vacio"; }
                SqlReader.Close();

                return Mercancias;
            }
            catch (Exception ex) { Error = "Error." + ex.Message; return Mercancias; }
        }


    }
}
