/*
 * Reads and updates the per-series settings row in SAVFactSerie: issuer RFC, two address sets,
 * certificate and key paths, PAC credentials and the CFDI folio counter. Each Lee method queries
 * by Serie, reads only the first row and copies its own subset of columns into public fields.
 * Failures set Error instead of throwing. LeeSerieRegistroCobroFolio proposes the next series and
 * folio according to the CFDIFoliador mode, and ActualizaFactSerie advances or overwrites the
 * stored counter with the same mode split. ValidaRFCReceptor checks whether an RFC belongs to any
 * series.
 */
using System;

using System.Xml.Serialization;

using System.Data;
using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace ZalreDex.dbSAV {
    class SAVFactSerie {
        public string Error = "";

        /// <summary>
        /// LeeFactSerie fills RFCEmisor with the RFC exactly as stored. The RFC field below is
        /// filled by LeeSerieRegistroCobro with hyphens and spaces removed.
        /// </summary>
        public string RFCEmisor = "";
        public string SerieC = "";
        public string SerieL = "";

        public decimal ValidaXMLTolerancia = 0;
        
        public string RFC = "";
        public string Emisor = "";
        public string Calle = "";
        public string NumExterior = "";
        public string NumInterior = "";
        public string Colonia = "";
        public string Municipio = "";
        public string Ciudad = "";
        public string Estado = "";
        public string Pais = "";
        public string CP = "";
        public string Telefono = "";
        public string NombreExpedidoEn = "";
        public string Calle1 = "";
        public string NumExterior1 = "";
        public string NumInterior1 = "";
        public string Colonia1 = "";
        public string Municipio1 = "";
        public string Ciudad1 = "";
        public string Estado1 = "";
        public string Pais1 = "";
        public string CP1 = "";
        public string Telefono1 = "";
        public string RF1 = "";
        public string RF2 = "";
        public string RF3 = "";
        public string LugarExpedicion = "";
        /// <summary>
        /// After LeeSerieRegistroCobroFolio, FolioC and FolioB are both the stored counter plus
        /// one. In modes 1 and 2, FolioC is then replaced by the caller's folio, while FolioB keeps
        /// the counter value.
        /// </summary>
        public int FolioC = 0;
        public string RegimenFiscal = "";
        /// <summary>
        /// Holds 1 until LeeSerieRegistroCobro reads the column.
        /// </summary>
        public int CFDIFormatoPDF = 1;

        public string CFDDirectorio = "";
        public string CFDCertificado = "";
        public string CFDLlavePrivada = "";

        public string PACUsuario = "";
        public string PACContraseña = "";

        public string CFDDirectorioAPI = "";
        public string ErrorC = "";

        public int FolioB = 0;
        /// <summary>
        /// This is the numbering mode read from the series. In modes 1 and 2 the folio comes from
        /// the caller; any other value uses the stored counter.
        /// </summary>
        public int CFDIFoliador = 0;

        /// <summary>
        /// The CFDIFoliador parameter, not the field of the same name, picks the branch. Modes 1
        /// and 2 add one to the stored counter in SQL and ignore FolioC. Any other mode writes
        /// FolioC as the new counter, converted to int when the command runs, so a non-numeric
        /// value ends in Error. Example with counter 41: mode 0 with "42" stores 42, and mode 1
        /// stores 42 whatever FolioC is.
        /// </summary>
        public void ActualizaFactSerie(string Serie, string FolioC,int CFDIFoliador, SqlConnection Coneccion) {

            SqlCommand Comando = null;

            try {
                Error = "";

                    if (CFDIFoliador == 1 || CFDIFoliador == 2) { 
                        Comando = new SqlCommand("Update SAVFactSerie " +
                                                            " SET FolioFacturaC = FolioFacturaC + 1 " + "Where Serie = @Serie ", Coneccion);
                    }
                    else { 
                        Comando = new SqlCommand("Update SAVFactSerie " +
                                                                " SET FolioFacturaC = @Folio " + "Where Serie = @Serie ", Coneccion);
                        Comando.Parameters.Add("@Folio", SqlDbType.Int); Comando.Parameters["@Folio"].Value = FolioC;
                    }
                // @Serie is added after the branch because both statements filter on it.
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;

                Comando.ExecuteNonQuery();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }

        }
        /// <summary>
        /// Error is cleared first, so it reflects only this call. Only RFCEmisor and
        /// ValidaXMLTolerancia are filled.
        /// </summary>
        public void LeeFactSerie(string Serie, SqlConnection Coneccion) {
            Error = "";
            try {
                SqlDataReader SqlReader = null;
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select * From SAVFactSerie " + 
                                         " Where Serie = @Serie ", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    SqlReader.Read();
                    RFCEmisor = SqlReader["RFC"].ToString();

                    // A NULL tolerance makes this cast throw, and the catch reports it in Error.
                    ValidaXMLTolerancia = (decimal)SqlReader["ValidaXMLTolerancia"];
                }
                else {
                    Error = "Error.No se encontró la Serie: " + Serie;
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }
        }

        /// <summary>
        /// Runs the same lookup as LeeFactSerie but copies no columns. It only reports a missing
        /// series, and it does not clear Error first.
        /// </summary>
        public void LeeFactSerie2(string Serie, SqlConnection Coneccion) {
            
            try {
                SqlDataReader SqlReader = null;
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select * From SAVFactSerie " + 
                                         " Where Serie = @Serie ", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    SqlReader.Read();
                }
                else {
                    Error = "Error.No se encontró la Serie: " + Serie;
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error." + ex.Message; }
        }

        /// <summary>
        /// Loads what a CFDI for the series needs: issuer data, the second address set (suffix 1),
        /// certificate and key paths, the API directory and PAC credentials.
        /// </summary>
        public void LeeSerieRegistroCobro(string Serie, SqlConnection Coneccion) {
            Error = "";
            try { 
                SqlDataReader SqlReader = null;
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select * From SAVFactSerie " +
                                         " Where Serie = @Serie", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    SqlReader.Read();
                    RFC = SqlReader["RFC"].ToString();
                    // Hyphens and spaces are stripped, e.g. "AB-12 34" becomes "AB1234".
                    RFC = RFC.Replace("-", "");
                    RFC = RFC.Replace(" ", "");

                    Emisor = SqlReader["Emisor"].ToString();
                    Calle = SqlReader["Calle"].ToString();
                    NumExterior = SqlReader["NumExterior"].ToString();
                    NumInterior = SqlReader["NumInterior"].ToString();

                    Colonia = SqlReader["Colonia"].ToString();
                    Municipio = SqlReader["Municipio"].ToString();
                    Ciudad = SqlReader["Ciudad"].ToString();
                    Estado = SqlReader["Estado"].ToString();
                    Pais = SqlReader["Pais"].ToString();
                    CP = SqlReader["CP"].ToString();
                    Telefono = SqlReader["Telefono"].ToString();

                    NombreExpedidoEn = SqlReader["Expedido"].ToString();
                    Calle1 = SqlReader["Calle1"].ToString();
                    NumExterior1 = SqlReader["NumExterior1"].ToString();
                    NumInterior1 = SqlReader["NumInterior1"].ToString();
                    Colonia1 = SqlReader["Colonia1"].ToString();
                    Municipio1 = SqlReader["Municipio1"].ToString();
                    Ciudad1 = SqlReader["Ciudad1"].ToString();
                    Estado1 = SqlReader["Estado1"].ToString();
                    Pais1 = SqlReader["Pais1"].ToString();
                    CP1 = SqlReader["CP1"].ToString();
                    Telefono1 = SqlReader["Telefono1"].ToString();

                    CFDDirectorio = SqlReader["CFDDirectorio"].ToString();
                    CFDCertificado = SqlReader["CFDCertificado"].ToString();
                    CFDLlavePrivada = SqlReader["CFDLlavePrivada"].ToString();

                    CFDDirectorioAPI = SqlReader["DirectorioAPI"].ToString();

                    PACUsuario = SqlReader["UsernameWS"].ToString();
                    PACContraseña = SqlReader["PasswordWS2"].ToString();

                    // The cast needs a non-null int column. A NULL throws and is reported through
                    // the catch, leaving the fields below unread.
                    CFDIFormatoPDF = (int)SqlReader["CFDIFormatoPDF"];

                    // LugarExpedicion takes the postal code of the second address (CP1), not the
                    // main CP.
                    LugarExpedicion = SqlReader["CP1"].ToString();

                    RegimenFiscal = SqlReader["RegimenFiscalClave"].ToString();
                }
                else {
                    // Unlike the other messages in this class, this one has no "Error." prefix.
                    Error = "Serie: '" + Serie + "' no encontrada. Verificar";
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error.LeeSeries." + ex.Message + "." + ErrorC; }
        }

        /// <summary>
        /// Proposes the CFDI series and folio for a new document. Example with stored counter 41
        /// and Folio "7": mode 1 gives SerieC = Serie and FolioC = 7; mode 2 gives the SerieC
        /// column and FolioC = 7; any other mode gives the SerieC column and FolioC = 42. FolioB is
        /// 42 in every case.
        /// </summary>
        public void LeeSerieRegistroCobroFolio(string Serie,string Folio,SqlConnection Coneccion) {
            Error = "";
            SqlDataReader SqlReader = null;
            try {
                SqlCommand Comando = null;

                Comando = new SqlCommand("Select * From SAVFactSerie " +
                                         " Where Serie = @Serie", Coneccion);
                Comando.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                SqlReader = Comando.ExecuteReader();

                if (SqlReader.HasRows) {
                    SqlReader.Read();
                    
                    SerieC = SqlReader["SerieC"].ToString();
                    SerieL = SqlReader["SerieC"].ToString();
                    FolioB = (int)SqlReader["FolioFacturaC"] + 1;
                    FolioC = (int)SqlReader["FolioFacturaC"] + 1;

                    CFDIFoliador = (int)SqlReader["CFDIFoliador"];
                    if (CFDIFoliador == 1) {
                        SerieC = Serie;
                        // int.Parse throws on an empty or non-numeric Folio. The catch then
                        // records the message and closes the reader, keeping the fields already
                        // set.
                        FolioC = int.Parse(Folio);
                    }

                    if (CFDIFoliador == 2) {
                        SerieC = SqlReader["SerieC"].ToString();
                        FolioC = int.Parse(Folio);
                    }
                }
                else {
                    Error = "Serie: '" + Serie + "' no encontrada. Verificar";
                }
                SqlReader.Close();
            }
            catch (Exception ex) { Error = "Error.LeeSeries." + ex.Message + "." + ErrorC; if (SqlReader != null) SqlReader.Close(); }
        }
        /// <summary>
        /// Returns true when any series has this RFC. The SQL removes hyphens only from the stored
        /// value, so "AB-1234" stored matches "AB1234" passed in, but not "AB-1234". A failure also
        /// returns false and can only be told apart through Error.
        /// </summary>
        public bool ValidaRFCReceptor(string RFC, SqlConnection Coneccion) {
            SqlDataReader SqlReader = null;
            SqlCommand Comando = null;
            try {
                Comando = new SqlCommand("Select * From SAVFactSerie Where Replace(RFC,'-','') = @RFC ", Coneccion);
                Comando.Parameters.Add("@RFC", SqlDbType.VarChar).Value = RFC;
                SqlReader = Comando.ExecuteReader();
                // The reader is closed before returning so the connection can run its next
                // command.
                if (SqlReader.HasRows) { SqlReader.Close(); return true; }

                SqlReader.Close();
                return false;
            }
            catch (Exception ex) { Error = "Error." + ex.Message; return false; }
        }
    }
}
