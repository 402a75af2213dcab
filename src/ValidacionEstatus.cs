/*
 * Checks the status of an electronic document that has already been issued. From the arguments it
 * identifies the database, series, document number, user and document type (501 to 505, or 204).
 * It then opens connections, reads series and issuer settings through Globales, loads the document
 * record with SAVFactCFD and builds the path of its stored XML file from parameters and the
 * document date. Next it reads folio ranges into a Licencia, loads the file into a Comprobante and
 * logs the text returned by eFact.ConsultaQRSAT. Fields set during one call stay set on the
 * instance. If the database cannot be reached or the document cannot be read, the process ends
 * with Environment.Exit(1); other failures return false.
 */
namespace ZalreDex
{
    using ZalreDex.dbSAV;
    using QRCoder;
    using Scisa.eFact.SDK.Comun;
    using Scisa.eFact.SDK3;
    using Scisa.eFact.SDK3.CFDI;
    using System;
    using System.Data.SqlClient;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Keeps per-document values in instance fields that ValidaEstatusDocumento fills step by step.
    /// </summary>
    class ValidacionEstatus
    {
        private StrWrite Str = new StrWrite();
        /// <summary>
        /// Log path that receives every progress and error line from this class.
        /// </summary>
        private String R = Globales.R;
        private Globales globales = new Globales();
        bool TestMode = ControlVersion.TestMode;
        
        private string Base = "";
        private string Serie = "";
        private string Factura = "";
        private string NotaCredito = "";
        private string Devolucion = "";
        private string UserId = "";
        private string CFDCertificadoPass = "";
        private string CFDDirectorio = "";
        private string CFDDirectorioAPI = "";
        private string FacturaC = "";
        private string ClienteC = "";
        private string FolioFacturaArchivo = "";
        private string Sucursal = "";
        private string Caja = "";
        private string CorteD = "";
        private string CorteT = "";
        private string Venta = "";
        private string FolioDevolucion = "";

        /// <summary>
        /// Date pieces taken from FechaAlta, with month and day padded to two digits; year and
        /// month name the optional monthly subfolder.
        /// </summary>
        string y = "";
        string m = "";
        string d = "";

        private string RFC = "";
        private string SerieC = "";
        private string CFDCertificado = "";
        private string Capturo = "";
        string CFDLlavePrivada = "";
        string SelloDigital = "";
        string CadenaOriginal = "";
        string Xml = "";
        string Certificado = "";
        string FolioXml = "";
        string UUID = "";
        string NoCertificadoSAT = "";
        string SelloSAT = "";
        string FechaTimbrado = "";
        string LeyendaProceso = "";
        string RutaArchivo = "";
        string NombreArchivo = "";
        string NombreXsl = "";
        string TipoDocumento = "";
        string TotalLetra = "";
        string Vendedor = "";
        string Referencia = "";
        string Comentario = "";
        string Telefono = "";
        string Telefono1 = "";
        string FolioDocumento = "";
        string Descuento = "";
        string Regalos = "";
        string OrdCompra = "";
        string Tabla = "";
        string Where = "";
        string TipoCliente = "";
        string RequestXml = "";
        string CobroMultiple = "";
        /// <summary>
        /// A value of 1 makes folio reading depend on the series only.
        /// </summary>
        int CFDIFoliador;
        int CFDIFormatoPDF = 1;
        int TipoFactura;
        int Tipo;
        int Folio;
        int FolioFacturaC;
        int Z;
        /// <summary>
        /// Copied from the document record; it decides whether the status query runs.
        /// </summary>
        bool ExisteFolio;
        
        public string Error = "";
        String ODBC = "BDSAV7-1";

        /// <summary>
        /// Expects args as [0] database, optionally "name|odbc", [1] series, [2] document
        /// identifier, [3] user, [4] certificate password and [5] type. Returns true only when the
        /// record reports an existing folio and the status query completes.
        /// </summary>
        public bool ValidaEstatusDocumento(String[] args)
        {
            Error = "";
            try
            {
                //Lee argumentos
                try
                {
                    // Series and number joined by a dash; for example "A" and "125" give "A-125",
                    // which is used in the request file name.
                    FolioDocumento = args[1].ToString() + "-" + args[2].ToString();
                    Base = args[0].ToString();
                    Serie = args[1].ToString();
                    UserId = args[3].ToString();
                    CFDCertificadoPass = args[4].ToString();
                    Tipo = Convert.ToInt32(args[5]);
                    CFDDirectorio = "";
                    if (Base.Contains("|")) { String[] SplitBase = Base.Split('|'); Base = SplitBase[0]; ODBC = SplitBase[1]; }

                    // A type not listed here leaves the document fields, LeyendaProceso and
                    // RequestXml empty.
                    switch (Tipo)
                    {
                        case 501:
                        case 502:
                        case 503:
                            Factura = args[2].ToString();
                            LeyendaProceso = " Factura: " + Factura;
                            RequestXml = "FAC_" + FolioDocumento + "requestC.xml";
                            break;
                        case 504:
                            NotaCredito = args[2].ToString();
                            LeyendaProceso = " Nota de Crédito: " + NotaCredito;
                            RequestXml = "NCred_" + FolioDocumento + "requestC.xml";
                            break;
                        case 505:
                            Devolucion = args[2].ToString();
                            LeyendaProceso = " Devolución: " + Devolucion;
                            RequestXml = "Dev_ " + FolioDocumento + "requestC.xml";
                            break;
                        case 204:
                            CobroMultiple = args[2].ToString();
                            LeyendaProceso = " Cobro Múltiple: " + Serie + " " + CobroMultiple;
                            RequestXml = "CM_" + FolioDocumento + "requestC.xml";
                            break;
                    }
                }
                catch (Exception Exc)
                {
                    this.Error = "No se tienen los parametros necesarios para el proceso." + Exc.Message;
                    return false;
                }

                //Establece Conexión con la BD
                Conexion con = new Conexion();
                con.LeeBaseDeDatos(Globales.MiConeccionS, Base, ODBC);
                SqlConnection Cnn = new SqlConnection("");
                SqlConnection Cnn1 = new SqlConnection("");

                if (con.Error != "")
                {
                    Str.WriteStr("Valida Estatus CFDI. Tipo:" + Tipo.ToString() + ".No se ha podido establecer el ODBC de la Base." + con.Error, R);
                    // Exit ends the whole process with code 1, so no return value reaches the
                    // caller.
                    System.Environment.Exit(1);
                }
                else
                {
                    Str.WriteStr("Valida Estatus CFDI. Tipo:" + Tipo.ToString() + "." + con.BaseValor, R);
                    Cnn = new SqlConnection(con.MiConeccionS2);
                    Cnn1 = new SqlConnection(con.MiConeccionS2);
                    try
                    {
                        Cnn.ConnectionString = con.MiConeccionS2;
                        Cnn.Open();
                        Cnn1.ConnectionString = con.MiConeccionS2;
                        Cnn1.Open();
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr("Valida Estatus CFDI. Tipo:" + Tipo.ToString() + ".No se ha podido establecer la conexión con el servidor." + ex.Message, R);
                        // Both connections were created before opening, so either can be closed
                        // here even if its Open failed.
                        Cnn.Close();
                        Cnn.Dispose();
                        Cnn1.Close();
                        Cnn1.Dispose();
                        System.Environment.Exit(1);
                    }
                }

                //Declaracion de Dlls
                Licencia licencia = new Licencia();
                CertificadoSelloDigital certificado = new CertificadoSelloDigital();
                eFact fact = new eFact();
                Comprobante comprobante = new Comprobante();
                ComprobanteEmisor emisor = new ComprobanteEmisor();
                SAVParam l_Param = new SAVParam();
                SAVFactCFD FactC = new SAVFactCFD();
                SAVFactC l_FactC = new SAVFactC();
                SAVFactC1 l_FactC1 = new SAVFactC1();
                SAVNCred l_NCredC = new SAVNCred();
                SAVDevC l_DevC = new SAVDevC();
                SAVVtaC l_VtaC = new SAVVtaC();
                SAVFactCobM l_FactCobM = new SAVFactCobM();
                SAVFactCobMCFD l_FactCobMCFD = new SAVFactCobMCFD();
                Xml MiXml = new Xml();

                //Lee Versión de la BD para el Api de CFDI
                globales.LeeVersionBD(Cnn);
                // LeeVersionBD has already stored the database version in Globales.VersionBD,
                // which this line logs.
                Str.WriteStr("Valida Estatus CFDI. Tipo:" + Tipo.ToString() + ".VersionAPI:" + ControlVersion.VersionFecha +" DBVersionFecha:" + Globales.VersionBD, R);
                                
                Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Lee Series de SCISA/ Emisor / Expedido en", R);
                // Errors come back through globales.Error; on success the call fills the series,
                // issuer RFC, directory, certificate, private key and foliador mode copied below.
                globales.LeeSeries(Serie, Tipo, Factura, NotaCredito, 0, CobroMultiple, Cnn);
                if (globales.Error == "")
                {
                    SerieC = globales.SerieC;
                    emisor.Rfc = globales.RFC;
                    // A backslash is appended so that file names can be joined to the directory
                    // directly.
                    CFDDirectorio = globales.CFDDirectorio + "\\";
                    CFDCertificado = globales.CFDCertificado;
                    CFDLlavePrivada = globales.CFDLlavePrivada;
                    CFDIFoliador = globales.CFDIFoliador;
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() +".RFC: " + globales.RFC + " Serie:" + SerieC, R);
                }
                else
                {
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Error al Leer la serie." + globales.Error, R);
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    return false;
                }

                // The certificate password itself is never written; the log only shows "Ok".
                Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() +". Base:" + Base + " .TipoComprobante:" + Serie + " ." + LeyendaProceso + " .UserId:" + UserId + " .CFDICertificadoPass: Ok  .Tipo: " + Tipo.ToString() + "  .CFDIFoliador: " + CFDIFoliador.ToString(), R);
                l_Param.LeeParametros(Cnn);
                // Default folder for stored XML; type 204 replaces it with RutaArchivosCobro.
                RutaArchivo = l_Param.RutaArchivos + "\\";

                //Lee Documento
                try
                {
                    switch (Tipo)
                    {
                        case 501:
                            FactC.LeeFactCFD(Serie, Factura, Cnn);
                            break;
                        case 502:
                            // Type 502 expects the identifier as five dash-separated parts:
                            // Sucursal, Caja, CorteD, CorteT and Venta, for example "1-2-3-4-5".
                            // With fewer parts an IndexOutOfRangeException is thrown, which ends
                            // the process through the catch below.
                            String[] id = Factura.Split('-');
                            Sucursal = id[0].ToString();
                            Caja = id[1].ToString();
                            CorteD = id[2].ToString();
                            CorteT = id[3].ToString();
                            Venta = id[4].ToString();
                            FactC.LeeVtaCFD(Sucursal, Caja, CorteD, CorteT, Venta, Cnn);
                            break;
                        case 503:
                            FactC.LeeFactC1CFD(Factura, Cnn);
                            break;
                        case 504:
                            FactC.LeeNCredCFD(Serie, NotaCredito, Cnn);
                            break;
                        case 505:
                            String[] dev = Devolucion.Split('-');
                            // Same five-part layout, with the last part overwriting Devolucion
                            // before the lookup.
                            Sucursal = dev[0]; Caja = dev[1]; CorteD = dev[2]; CorteT = dev[3]; Devolucion = dev[4];
                            FactC.LeeDevCFD(Sucursal, Caja, CorteD, CorteT, Devolucion, Cnn);
                            break;
                        case 204:
                            FactC.LeeCobroCFD(Serie, CobroMultiple, Cnn);
                            RutaArchivo = l_Param.RutaArchivosCobro + "\\";
                            break;
                    }

                    ExisteFolio = FactC.ExisteFolio;
                    // FolioC goes through its string form into int.Parse, so a value that is not
                    // an integer throws and ends the process.
                    FolioFacturaC = int.Parse(FactC.FolioC.ToString());
                    y = FactC.FechaAlta.Year.ToString();
                    m = FactC.FechaAlta.Month.ToString();
                    // Pads to two digits; for example month 7 becomes "07".
                    if (m.Length == 1) { m = "0" + m; }
                    d = FactC.FechaAlta.Day.ToString();
                    if (d.Length == 1) { d = "0" + d; }

                    // When the matching monthly-folder flag is set, the name gets a "year-month\"
                    // prefix, for example "<year>-07\" for July; otherwise the name is NombreCFD
                    // with ".pdf" replaced by ".xml".
                    switch (Tipo)
                    {
                        case 204:
                            if (l_Param.DirectorioCobroElectronicoAgeM)
                            {
                                NombreArchivo = y.ToString() + "-" + m.ToString() + "\\" + FactC.NombreCFD.Replace(".pdf", ".xml");
                            }
                            else
                            {
                                NombreArchivo = FactC.NombreCFD.Replace(".pdf", ".xml");
                            }
                            break;
                        case 501:
                        case 502:
                        case 503:
                        case 504:
                        case 505:
                            if (l_Param.DirectorioFacElectronicaAgeMes)
                            {
                                NombreArchivo = y.ToString() + "-" + m.ToString() + "\\" + FactC.NombreCFD.Replace(".pdf", ".xml");
                            }
                            else
                            {
                                NombreArchivo = FactC.NombreCFD.Replace(".pdf", ".xml");
                            }
                            break;
                    }


                    //Lee Xml
                    MiXml.LeeXml(RutaArchivo + NombreArchivo);
                }
                catch (Exception Exc)
                {
                    // Logs the file name and any error the record reader set, then ends the
                    // process.
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Error al Buscar el Folio a cancelar." + Exc.Message, R);
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".NombreArchivo:" + NombreArchivo, R);
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + "." + FactC.Error, R);
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    System.Environment.Exit(1);
                }

                //Lee Folios
                Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".CFDIFoliador:" + CFDIFoliador.ToString() + ",Serie:" + Serie + ",FolioFacturaC:" + FolioFacturaC.ToString(), R);
                // Foliador mode 1 reads folios by series alone; any other value also passes this
                // document's folio.
                if (CFDIFoliador == 1)
                {
                    globales.LeeFoliosC(Serie, Cnn);
                }
                else
                {
                    globales.LeeFolios(Serie, FolioFacturaC.ToString(), Cnn);
                }
                if (globales.Error == "")
                {
                    licencia.RFC = globales.RFC;
                    licencia.Serie = SerieC;
                    // The folio range from Globales is cast to long for Licencia.
                    licencia.FolioInicial = (long)globales.FolioInicial;
                    licencia.FolioFinal = (long)globales.FolioFinal;
                    licencia.ClaveLicenciaSDK = globales.Llave.Trim();
                    licencia.PACUsuario = globales.PACUsuario;
                    licencia.PACContraseña = globales.PACContraseña;

                    // The result is only logged; execution continues whether or not the licence is
                    // valid.
                    if (!licencia.EsValida())
                    {
                        Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Licencia inválida.", R);
                    }
                    else
                    {
                        Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Licencia válida.", R);
                    }
                }
                else
                {
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Error. Error al Leer Los Folios.", R);
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + "." + globales.Error, R);
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    return false;
                }

                // When the record reports no folio, the method returns false without querying
                // status.
                if (ExisteFolio)
                {
                    // Path.Combine joins the folder, which already ends in a backslash, with the
                    // name, which may include the monthly subfolder.
                    Comprobante CFDComprobante = Comprobante.CargarArchivo(Path.Combine(RutaArchivo, NombreArchivo));

                    //Consulta de Estatus SAT
                    Str.WriteStr("Valida CFDI. Tipo:" + Tipo.ToString() + ".Estatus SAT: " + eFact.ConsultaQRSAT(licencia, CFDComprobante, (System.Net.WebProxy)null), R);
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    return true;
                    
                }
                else
                {
                    // A missing folio closes both connections and returns false without setting
                    // Error.
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    return false;
                }
            }
            catch (Exception e)
            {
                // Errors that escape the inner handlers are prefixed with the method name before
                // being stored in Error.
                Error = "Error:ValidaEstatusDocumento:" + e.Message;
                return false;
            }

        }
    }
}
