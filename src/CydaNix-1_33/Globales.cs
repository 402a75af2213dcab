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
        public static string VersionBD = "";
        public static string ArchivoAjusteFecha = Ajuste("ArchivoAjusteFecha", "AjusteFecha.txt");
        public static string ArchivoReemplazoPago10 = Ajuste("ArchivoReemplazoPago10", "ReemplazoPago10.txt");
        public static string ArchivoEnvioFTP = Ajuste("ArchivoEnvioFTP", "EnvioFTP.txt");
        public static string ArchivoDescripcion = Ajuste("ArchivoDescripcion", "Descripcion.txt");

        public string Error = "";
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

        //Lee la serie del documento: emisor, certificado y el folio que le toca (CFDIFoliador 1: el del documento con la serie
        //del documento; 2: el del documento con la serie CFD; otro: el consecutivo de la serie).
        public void LeeSeries(string Serie, int Tipo, string Factura, string NotaCredito, int OrdenCompra, string CobroMultiple, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVFactSerie Where Serie = @Serie", Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    SerieC = vSQLReader["SerieC"].ToString();
                    SerieL = vSQLReader["SerieC"].ToString();
                    FolioFacturaB = (int)vSQLReader["FolioFacturaC"] + 1;
                    FolioFacturaC = (int)vSQLReader["FolioFacturaC"] + 1;
                    CFDIFoliador = (int)vSQLReader["CFDIFoliador"];
                    string Documento = Tipo % 100 == 4 ? NotaCredito : CobroMultiple != "" ? CobroMultiple : Tipo % 100 == 2 ? OrdenCompra.ToString() : Factura;
                    if (CFDIFoliador == 1) SerieC = Serie;
                    if (CFDIFoliador == 1 || CFDIFoliador == 2) FolioFacturaC = int.Parse(Documento.Split('-')[Documento.Split('-').Length - 1]);
                    RFC = vSQLReader["RFC"].ToString().Replace("-", "").Replace(" ", "");
                    Emisor = vSQLReader["Emisor"].ToString();
                    Calle = vSQLReader["Calle"].ToString();
                    NumExterior = vSQLReader["NumExterior"].ToString();
                    NumInterior = vSQLReader["NumInterior"].ToString();
                    Colonia = vSQLReader["Colonia"].ToString();
                    Municipio = vSQLReader["Municipio"].ToString();
                    Ciudad = vSQLReader["Ciudad"].ToString();
                    Estado = vSQLReader["Estado"].ToString();
                    Pais = vSQLReader["Pais"].ToString();
                    CP = vSQLReader["CP"].ToString();
                    Telefono = vSQLReader["Telefono"].ToString();
                    Calle1 = vSQLReader["Calle1"].ToString();
                    NumExterior1 = vSQLReader["NumExterior1"].ToString();
                    NumInterior1 = vSQLReader["NumInterior1"].ToString();
                    Colonia1 = vSQLReader["Colonia1"].ToString();
                    Municipio1 = vSQLReader["Municipio1"].ToString();
                    Ciudad1 = vSQLReader["Ciudad1"].ToString();
                    Estado1 = vSQLReader["Estado1"].ToString();
                    Pais1 = vSQLReader["Pais1"].ToString();
                    CP1 = vSQLReader["CP1"].ToString();
                    Telefono1 = vSQLReader["Telefono1"].ToString();
                    LugarExpedicion = vSQLReader["CP1"].ToString();
                    RegimenFiscal = vSQLReader["RegimenFiscalClave"].ToString();
                    CFDDirectorio = vSQLReader["CFDDirectorio"].ToString();
                    CFDDirectorioAPI = vSQLReader["DirectorioAPI"].ToString();
                    CFDCertificado = vSQLReader["CFDCertificado"].ToString();
                    CFDLlavePrivada = vSQLReader["CFDLlavePrivada"].ToString();
                    CFDIFormatoPDF = (int)vSQLReader["CFDIFormatoPDF"];
                    PACUsuario = vSQLReader["UsernameWS"].ToString();
                    PACContraseña = vSQLReader["PasswordWS2"].ToString();
                }
                else
                {
                    Error = "Serie: '" + Serie + "' no encontrada. Verificar";
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                Error = "Error.LeeSeries." + ex.Message;
            }
        }

        //Lee el rango de folios de la licencia que contiene el folio.
        public void LeeFolios(string Serie, string Folio, SqlConnection Coneccion)
        {
            sSql = "Select * From SAVFactSerieFolios Where Serie = @Serie And @Folio Between FolioInicial And FolioFinal";
            LeeRangoFolios(Serie, Folio, Coneccion);
        }

        //Lee el rango de folios de la licencia de la serie, para los folios del documento.
        public void LeeFoliosC(string Serie, SqlConnection Coneccion)
        {
            sSql = "Select * From SAVFactSerieFolios Where Serie = @Serie Order By FolioFinal Desc";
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
                File.WriteAllText(Archivo, File.ReadAllText(Archivo).Replace(Buscar, Reemplazo));
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        static string Ajuste(string Nombre, string PorOmision)
        {
            return ConfigurationManager.AppSettings[Nombre] ?? PorOmision;
        }
    }
}
