/*
 * Holds process-wide settings and the issuer data for one document. Static fields are read from
 * AppSettings when the type loads, each with a built-in default. The instance fields are filled
 * from the database by LeeSeries, LeeFolios or LeeFoliosC, and LeeFechaEmision. The readers report
 * failure through Error instead of throwing, so callers check Error after each call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace ZalreDex
{
    class Globales
    {
        // Lo que el usuario edita vive en ZalreDex.exe.config (App.config).
        public static string R = Ajuste("ArchivoLog", "ZalreDex.log");
        public static string RVale = Ajuste("ArchivoLogVale", "ZalreDexVale.log");
        public static string RCorreo = Ajuste("ArchivoLogCorreo", "ZalreDexCorreo.log");
        public static string MiConeccionS = Ajuste("MiConeccionS", "");
        public static string CFDIVersion = "3.3";
        public static string StringKey = Ajuste("StringKey", "");
        /// <summary>
        /// Static, so the version read through any instance is shared by all; it stays empty until
        /// LeeVersionBD runs.
        /// </summary>
        public static string VersionBD = "";
        public static string ArchivoAjusteFecha = Ajuste("ArchivoAjusteFecha", "AjusteFecha.txt");
        public static string ArchivoReemplazoPago10 = Ajuste("ArchivoReemplazoPago10", "ReemplazoPago10.txt");
        public static string ArchivoEnvioFTP = Ajuste("ArchivoEnvioFTP", "EnvioFTP.txt");
        public static string ArchivoDescripcion = Ajuste("ArchivoDescripcion", "Descripcion.txt");

        public string Error = "";
        /// <summary>
        /// Query text chosen by LeeFolios or LeeFoliosC; LeeRangoFolios runs whatever was stored
        /// here last, so it must be set just before that call.
        /// </summary>
        public string sSql = "";

        //Datos de la serie
        public string SerieC = "";
        public string SerieL = "";
        public int FolioFacturaC = 0;
        public int FolioFacturaB = 0;
        public int CFDIFoliador = 0;
        public int CFDIFormatoPDF = 1;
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
        public string LugarExpedicion = "";
        public string RegimenFiscal = "";
        public string CFDDirectorio = "";
        public string CFDDirectorioAPI = "";
        public string CFDCertificado = "";
        public string CFDLlavePrivada = "";
        public string PACUsuario = "";
        public string PACContraseña = "";

        //Folios de la licencia
        public int FolioInicial = 0;
        public int FolioFinal = 0;
        public string Llave = "";

        public DateTime FechaEmision;

        public void LeeVersionBD(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select Max(VersionFecha) As VersionFecha From SAVVersion", Coneccion);
                vSQLReader = cmdSelect.ExecuteReader();
                // Max always returns one row, so on an empty SAVVersion HasRows is still true and
                // the NULL result becomes an empty VersionBD through DBNull.ToString. Error is not
                // cleared in this method, so an earlier message survives a successful read.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    VersionBD = vSQLReader["VersionFecha"].ToString();
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        //Lee la serie del documento con SAVFactSerie: emisor, certificado y el folio que le toca (CFDIFoliador 1: el
        //del documento con la serie del documento; 2: el del documento con la serie CFD; otro: el consecutivo de la serie).
        public void LeeSeries(string Serie, int Tipo, string Factura, string NotaCredito, int OrdenCompra, string CobroMultiple, SqlConnection Coneccion)
        {
            Error = "";
            // Picks the document number by type: for Tipo 104, 104 % 100 is 4 and the credit note
            // number is used; otherwise a non-empty CobroMultiple wins, then Tipo % 100 == 2 uses
            // the purchase order, and anything else uses the invoice.
            string Documento = Tipo % 100 == 4 ? NotaCredito : CobroMultiple != "" ? CobroMultiple : Tipo % 100 == 2 ? OrdenCompra.ToString() : Factura;
            dbSAV.SAVFactSerie Datos = new dbSAV.SAVFactSerie();
            Datos.LeeSerieRegistroCobro(Serie, Coneccion);
            // Only the part after the last dash is passed as the folio: "A-123" gives "123", and a
            // number without a dash is passed whole. The folio lookup runs only when the series
            // lookup left no error.
            if (Datos.Error == "")
                Datos.LeeSerieRegistroCobroFolio(Serie, Documento.Split('-')[Documento.Split('-').Length - 1], Coneccion);
            // On failure nothing below is copied, so the fields keep whatever an earlier call
            // left.
            if (Datos.Error != "")
            {
                Error = Datos.Error;
                return;
            }
            SerieC = Datos.SerieC;
            SerieL = Datos.SerieL;
            FolioFacturaC = Datos.FolioC;
            FolioFacturaB = Datos.FolioB;
            CFDIFoliador = Datos.CFDIFoliador;
            CFDIFormatoPDF = Datos.CFDIFormatoPDF;
            RFC = Datos.RFC;
            Emisor = Datos.Emisor;
            Calle = Datos.Calle;
            NumExterior = Datos.NumExterior;
            NumInterior = Datos.NumInterior;
            Colonia = Datos.Colonia;
            Municipio = Datos.Municipio;
            Ciudad = Datos.Ciudad;
            Estado = Datos.Estado;
            Pais = Datos.Pais;
            CP = Datos.CP;
            Telefono = Datos.Telefono;
            Calle1 = Datos.Calle1;
            NumExterior1 = Datos.NumExterior1;
            NumInterior1 = Datos.NumInterior1;
            Colonia1 = Datos.Colonia1;
            Municipio1 = Datos.Municipio1;
            Ciudad1 = Datos.Ciudad1;
            Estado1 = Datos.Estado1;
            Pais1 = Datos.Pais1;
            CP1 = Datos.CP1;
            Telefono1 = Datos.Telefono1;
            LugarExpedicion = Datos.LugarExpedicion;
            RegimenFiscal = Datos.RegimenFiscal;
            CFDDirectorio = Datos.CFDDirectorio;
            CFDDirectorioAPI = Datos.CFDDirectorioAPI;
            CFDCertificado = Datos.CFDCertificado;
            CFDLlavePrivada = Datos.CFDLlavePrivada;
            PACUsuario = Datos.PACUsuario;
            PACContraseña = Datos.PACContraseña;
        }

        //Lee el rango de folios de la licencia que contiene el folio.
        public void LeeFolios(string Serie, string Folio, SqlConnection Coneccion)
        {
            // Between is inclusive, so a folio equal to FolioInicial or FolioFinal matches; when
            // several ranges qualify, only the first row returned is used.
            sSql = "Select * From SAVFactSerieFolios Where Serie = @Serie And @Folio Between FolioInicial And FolioFinal";
            LeeRangoFolios(Serie, Folio, Coneccion);
        }

        //Lee el rango de folios de la licencia de la serie, para los folios del documento.
        public void LeeFoliosC(string Serie, SqlConnection Coneccion)
        {
            // Sorting by FolioFinal descending makes the first row read the range that reaches
            // highest.
            sSql = "Select * From SAVFactSerieFolios Where Serie = @Serie Order By FolioFinal Desc";
            // This query has no @Folio placeholder, so the empty folio only fills the shared
            // parameter list.
            LeeRangoFolios(Serie, "", Coneccion);
        }

        void LeeRangoFolios(string Serie, string Folio, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand(sSql, Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio;
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first row is read; with no rows the range fields keep their previous
                // values and Error names the series and folio. A column of another type makes the
                // int cast throw, which the catch turns into Error.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    FolioInicial = (int)vSQLReader["FolioInicial"];
                    FolioFinal = (int)vSQLReader["FolioFinal"];
                    Llave = vSQLReader["Llave"].ToString();
                }
                else
                {
                    Error = "Error.No existen folios de la Serie: " + Serie + " para el folio: " + Folio;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }

        public void LeeFechaEmision(SqlConnection Coneccion)
        {
            try
            {
                // GetDate gives the database server's clock, so the emission date does not depend
                // on this machine's time.
                SqlCommand cmdSelect = new SqlCommand("Select GetDate() As FechaEmision", Coneccion);
                FechaEmision = (DateTime)cmdSelect.ExecuteScalar();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        //Reemplaza en el archivo un texto por otro.
        public void ReemplazaCaracter(string Buscar, string Archivo, string Reemplazo)
        {
            try
            {
                // The whole file is read into memory and every occurrence of Buscar is replaced
                // before the file is rewritten. Error is set on failure but never cleared here.
                File.WriteAllText(Archivo, File.ReadAllText(Archivo).Replace(Buscar, Reemplazo));
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        static string Ajuste(string Nombre, string PorOmision)
        {
            // The default applies only when the key is absent; a key present with an empty value
            // yields the empty string.
            return ConfigurationManager.AppSettings[Nombre] ?? PorOmision;
        }
    }
}
