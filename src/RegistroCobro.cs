/*
 * Builds, signs, stamps and stores the electronic payment receipt for one multiple-payment record
 * (cobro múltiple). GeneraCobro reads its settings from the argument array and opens three SQL
 * connections. It then loads the series, folio range, certificate, cobro header, client and the
 * individual cobros, and assembles a payment-type Comprobante with one Pagos complement. The
 * comprobante is signed and stamped through the SDK, the XML is written to disk, and the result is
 * recorded through SAVFactCobMCFD, SAVFactCobM and SAVFactSerie before an optional FTP send. Every
 * failure path closes the connections, stores a message in the public Error field and returns
 * false.
 */
using System;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using System.Drawing;

using Scisa.eFact.SDK3;
using Scisa.eFact.SDK3.CFDI;
using Scisa.eFact.SDK.Comun;
using ZalreDex.dbSAV;
using ZalreDex.Global;



namespace ZalreDex
{
    /// <summary>
    /// Holds no state between runs except Error, which GeneraCobro resets at the start of every
    /// call.
    /// </summary>
    class RegistroCobro
    {
        /// <summary>
        /// Empty string means the last GeneraCobro call finished without a recorded problem. Every
        /// early return sets it, and the final results are computed as Error == "", so a caller
        /// should read it whenever false comes back.
        /// </summary>
        public string Error = "";

        /// <summary>
        /// Expects at least six entries: ODBC base name (optionally "base|licenseSerie"), series,
        /// cobro múltiple number, user, certificate password and an integer type. The sequence of
        /// reads and the early returns fixes the order of work: connections, parameters, series,
        /// folios and certificate, cobro header, client, detail rows, compensation node, signing
        /// and stamping, database updates, FTP. A failure at any stage ends the call before later
        /// stages run.
        /// </summary>
        public bool GeneraCobro(string[] args)
        {

            StrWrite MiStr = new StrWrite();
            string xArchivoLog = Globales.R;

            // Captured once here; at signing time it switches the SDK into test mode and changes
            // the version string saved with the cobro to "3300".
            bool PACModoPrueba = ControlVersion.TestMode;
            Globales MyGlobales = new Globales();
            // Default version string written by ActualizaCobroM. It is only overridden when
            // PACModoPrueba is true.
            string xVersionCFDI = Globales.CFDIVersion;

            Error = "";

            string xBaseOdbc = "";
            string xSerie = "";
            string xCobroMultiple = "";
            string xUsuario = "";
            string xRutaPDF = "";
            string xCFDICertificadoPass = "";

            string xDireccionRFC1 = "";
            string xDireccionRFC2 = "";

            string xDirectorio = "";
            string xCertificado = "";
            string xLlavePrivada = "";

            string xAnio = "";
            string xMes = "";
            string xDia = "";

            string xCliente = "";
            string xFormaDePago = "";
            string xMetodoDePago = "";
            string xCapturo = "";

            string xFacturaCliente = "";

            string xUUIDD = "";
            string XmlC = "";
            string xCadenaOriginalTimbreFiscalDigital = "";

            string xSelloCFD = "";
            string xNoCertificado = "";
            string xFechaTimbrado = "";
            string xNoCertificadoSAT = "";
            string xSelloSAT = "";
            string xCadenaOriginal = "";
            // Default license series passed to LeeBaseDeDatos. It is replaced only when the base
            // argument carries a "|" part.
            string xSerieLicencia = "BDSAV7-1";

            int xFolioInterno = 0;
            int xTipo = 0;
            int xFolioB = 0;


            decimal xMonto = 0;
            decimal xMontoTotal = 0;
            decimal xMonto2 = 0;
            decimal xCompensacion = 0;

            string xUUID = "";
            string xRFC2 = "";
            string xRFC2Nombre = "";

            string xCobroPadre = "";
            string xCobroNuevo = "";
            decimal xImpPagado = 0;
            decimal xImpSaldoAnt = 0;


            // Assigned from the stamped XML's FechaEmision on both the normal and the recovery
            // paths. The year, month and day strings are then rebuilt from it for the database
            // insert and the FTP folder.
            DateTime xFechaTimbradoDateTime;

            byte[] xImagenBMP = null;
            Image ImagenQR;
            // Stays 0 throughout and is passed as-is to ActualizaFactSerie.
            int RegistroModificado = 0;

            // Scratch value used only for the ceiling-to-five-decimals rate calculation in the
            // related-documents loop.
            double xNumero = 0;


            try
            {

                // Parameter parsing has its own catch. A short array (IndexOutOfRange) or a
                // non-numeric sixth entry (FormatException from Convert.ToInt32) becomes a
                // "parameter read" error before any connection is opened.
                try
                {
                    xBaseOdbc = args[0].ToString();
                    xSerie = args[1].ToString();
                    xCobroMultiple = args[2].ToString();
                    xUsuario = args[3].ToString();
                    xCFDICertificadoPass = args[4].ToString();
                    

                    xTipo = Convert.ToInt32(args[5]);

                    // A base value such as "base|serie" is split into the ODBC base name and the
                    // license series. Anything after a second "|" is ignored, and with no "|" the
                    // default license series above is kept.
                    if (xBaseOdbc.Contains("|"))
                    {
                        string[] MyArrBase = xBaseOdbc.Split('|');
                        xBaseOdbc = MyArrBase[0];
                        xSerieLicencia = MyArrBase[1];
                    }

                    // The log line records every argument except the certificate password, which
                    // is written as the literal "Ok".
                    MiStr.WriteStr("CM:" + xCobroMultiple + ",CobroMultiple:" + xCobroMultiple + " Base:" + xBaseOdbc + " Serie:" + xSerie + " CobroMultiple:" + xCobroMultiple + " UserId:" + xUsuario + " CFDICertificadoPass: Ok Tipo: " + xTipo.ToString(), xArchivoLog);

                }
                catch (Exception xError)
                {
                    Error = "Error al leer los parámetros." + xError.Message;
                    return false;
                }



                // C10081215 Se obtienen las cadenas de Conexión a la base de datos - Inicio

                Conexion MyConexion = new Conexion();
                // Resolves the ODBC base into the connection string MiConeccionS2 and reports
                // problems only through MyConexion.Error, which is checked right after.
                MyConexion.LeeBaseDeDatos(Globales.MiConeccionS, xBaseOdbc, xSerieLicencia);

                // Created with empty connection strings and replaced by real connections before
                // first use. Close and Dispose therefore always have an instance to act on.
                SqlConnection Coneccion = new System.Data.SqlClient.SqlConnection("");
                SqlConnection ConeccionDatos = new System.Data.SqlClient.SqlConnection("");
                SqlConnection ConeccionTr= new System.Data.SqlClient.SqlConnection("");


                if (MyConexion.Error != "")
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".No se ha podido establecer el ODBC de la Base." + MyConexion.Error, xArchivoLog);
                    Error = "CobroMultiple:" + xCobroMultiple + ".No se ha podido establecer el ODBC de la Base." + MyConexion.Error;
                    return false;
                }

                MiStr.WriteStr("CM:" + xCobroMultiple + "." + MyConexion.BaseValor, xArchivoLog);

                // Three separate connections are needed because ConeccionTr keeps a SqlDataReader
                // open during the detail loop. A connection without multiple active result sets
                // cannot run another command while a reader is open. For that reason the currency
                // lookup inside the loop runs on ConeccionDatos, and the helper classes use
                // Coneccion.
                Coneccion = new System.Data.SqlClient.SqlConnection(MyConexion.MiConeccionS2);
                ConeccionDatos = new System.Data.SqlClient.SqlConnection(MyConexion.MiConeccionS2);
                ConeccionTr = new System.Data.SqlClient.SqlConnection(MyConexion.MiConeccionS2);

                try
                {
                    Coneccion.ConnectionString = MyConexion.MiConeccionS2;
                    Coneccion.Open();

                    ConeccionDatos.ConnectionString = MyConexion.MiConeccionS2;
                    ConeccionDatos.Open();

                    ConeccionTr.ConnectionString = MyConexion.MiConeccionS2;
                    ConeccionTr.Open();

                }
                catch (Exception xError)
                {
                    // If any of the three Open calls throws, all three are closed and disposed,
                    // including ones that were never opened. Close on an unopened SqlConnection
                    // does not throw.
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".No se ha podido establecer la conexión con el servidor." + xError.Message, xArchivoLog);

                    Coneccion.Close();
                    Coneccion.Dispose();

                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();

                    ConeccionTr.Close();
                    ConeccionTr.Dispose();

                    Error = "CobroMultiple:" + xCobroMultiple + ".No se ha podido establecer la conexión con el servidor." + xError.Message;
                    return false;
                }

                // C10081215 Se obtienen las cadenas de Conexión a la base de datos - Fin



                // C10081215 Se declaran las variables - Inicio

                Licencia miLicencia = new Licencia();
                Comprobante MiComprobante = new Comprobante();
                CertificadoSelloDigital MiCertificado = new CertificadoSelloDigital();
                ComprobanteEmisor MiEmisor = new ComprobanteEmisor();
                ComprobanteReceptor MiReceptor = new ComprobanteReceptor();
                ComprobanteConcepto MiConcepto = new ComprobanteConcepto();
                Pagos MiNodoPagos = new Pagos();
                PagosPago MiNodoPago = new PagosPago();

                Comprobante MiComprobanteHSM = null;

                SAVParam MyParametro = new SAVParam();
                SAVFactCobM MyCobroM = new SAVFactCobM();
                SAVFactCob MyCobro = new SAVFactCob();
                SAVCliente MyCliente = new SAVCliente();
                SAVFactSerie MySerie = new SAVFactSerie();
                SAVFactCobMCFD MyFacturaCFD = new SAVFactCobMCFD();

                Xml xml = new Xml();
                PrintPdf xPrintPdf = new PrintPdf();
                EspecialesPdf myEspecialesPdf = new EspecialesPdf();
                EspaciosBlanco MyEspacio = new EspaciosBlanco();

                System.Collections.Generic.List<FacturasCompensacion> xListaFacturas = new System.Collections.Generic.List<FacturasCompensacion>();


                // Loads the database version into Globales.VersionBD. It is read only for the log
                // line that follows.
                MyGlobales.LeeVersionBD(Coneccion);
                MiStr.WriteStr("CM:" + xCobroMultiple + ".VersionAPI:" + ControlVersion.VersionFecha + " DBVersionFecha:" + Globales.VersionBD + ", CFDI 3.3", xArchivoLog);


                // Loads the global parameters. RutaArchivosCobro and
                // DirectorioCobroElectronicoAgeM decide where the XML and QR image are written.
                MyParametro.LeeParametros(Coneccion);
                if (MyParametro.Error != "") 
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + "." + MyParametro.Error, xArchivoLog); 
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    Error = MyParametro.Error;
                    return false;
                }



                // The trailing backslash lets file names be appended directly. The month subfolder
                // may be added later.
                xRutaPDF = MyParametro.RutaArchivosCobro + "\\";

                // C10081215 Se declaran las variables - Fin



                // C10081215 Serie correspondiente el comprobante e Información del Emisor - Inicio

                try
                {
                    // Reads the issuer data for the series: RFC, name, place of issue, tax regime,
                    // two addresses, the certificate directory and files, and the PAC credentials
                    // later placed on the license.
                    MySerie.LeeSerieRegistroCobro(xSerie, Coneccion);

                    if (MySerie.Error == "")
                    {

                        // This value is overwritten later by the RFC-based file name, so the PDF
                        // format read here does not reach the saved file name.
                        xFacturaCliente = MySerie.CFDIFormatoPDF.ToString();
                        MiEmisor.Rfc = MySerie.RFC;
                        // QuitaEspaciosBlanco is applied to each text field taken from the series
                        // before it goes into the comprobante or the address strings.
                        MiEmisor.Nombre = MyEspacio.QuitaEspaciosBlanco(MySerie.Emisor);
                        MiComprobante.LugarExpedicion = MyEspacio.QuitaEspaciosBlanco(MySerie.LugarExpedicion);
                        MiEmisor.RegimenFiscal = MySerie.RegimenFiscal;


                        // Address layout built here: street, then optional exterior and interior
                        // numbers separated by spaces. A colonia, when present, starts a new line.
                        // The postal code always follows after a space, on the colonia line or on
                        // the street line when the colonia is empty. A final line holds municipio,
                        // city, state and country joined with commas.
                        xDireccionRFC1 = MyEspacio.QuitaEspaciosBlanco(MySerie.Calle);
                        if (MySerie.NumExterior != "") { xDireccionRFC1 = xDireccionRFC1 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.NumExterior); }
                        if (MySerie.NumInterior != "") { xDireccionRFC1 = xDireccionRFC1 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.NumInterior); }
                        if (MySerie.Colonia != "") { xDireccionRFC1 = xDireccionRFC1 + "\r\n" + MyEspacio.QuitaEspaciosBlanco(MySerie.Colonia); }
                        xDireccionRFC1 = xDireccionRFC1 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.CP);
                        xDireccionRFC1 = xDireccionRFC1 + "\r\n" + MyEspacio.QuitaEspaciosBlanco(MySerie.Municipio);
                        xDireccionRFC1 = xDireccionRFC1 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Ciudad);
                        xDireccionRFC1 = xDireccionRFC1 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Estado);
                        xDireccionRFC1 = xDireccionRFC1 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Pais);
                        string RFC1Telefono = MyEspacio.QuitaEspaciosBlanco(MySerie.Telefono);

                        // Same layout as the first address, built from the series fields that end
                        // in 1.
                        xDireccionRFC2 = MyEspacio.QuitaEspaciosBlanco(MySerie.Calle1);
                        if (MySerie.NumExterior1 != "") { xDireccionRFC2 = xDireccionRFC2 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.NumExterior1); }
                        if (MySerie.NumInterior1 != "") { xDireccionRFC2 = xDireccionRFC2 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.NumInterior1); }
                        if (MySerie.Colonia1 != "") { xDireccionRFC2 = xDireccionRFC2 + "\r\n" + MyEspacio.QuitaEspaciosBlanco(MySerie.Colonia1); }
                        xDireccionRFC2 = xDireccionRFC2 + " " + MyEspacio.QuitaEspaciosBlanco(MySerie.CP1);
                        xDireccionRFC2 = xDireccionRFC2 + "\r\n" + MyEspacio.QuitaEspaciosBlanco(MySerie.Municipio1);
                        xDireccionRFC2 = xDireccionRFC2 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Ciudad1);
                        xDireccionRFC2 = xDireccionRFC2 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Estado1);
                        xDireccionRFC2 = xDireccionRFC2 + "," + MyEspacio.QuitaEspaciosBlanco(MySerie.Pais1);
                        string RFC2Telefono = MyEspacio.QuitaEspaciosBlanco(MySerie.Telefono1);

                        // Certificate and key file names are later joined directly onto this
                        // directory, so the trailing backslash is required.
                        xDirectorio = MySerie.CFDDirectorio + "\\";
                        string xDirectorioAPI = MySerie.CFDDirectorioAPI + "\\";
                        xCertificado = MySerie.CFDCertificado;
                        xLlavePrivada = MySerie.CFDLlavePrivada;

                        MiStr.WriteStr("CM:" + xCobroMultiple + ".RFC: " + MiEmisor.Rfc, xArchivoLog);

                    }
                    else
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + "." + MySerie.Error, xArchivoLog);
                        Coneccion.Close();
                        Coneccion.Dispose();
                        ConeccionDatos.Close();
                        ConeccionDatos.Dispose();
                        ConeccionTr.Close();
                        ConeccionTr.Dispose();
                        Error = MySerie.Error;
                        return false;
                    }


                }
                catch (Exception xError)
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + "." + xError.Message, xArchivoLog);
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    Error = xError.Message;
                    return false;
                }




                // Reads the printable series (SerieC), the folio for this cobro (FolioC) and the
                // block number (FolioB) used both to look up the license range and to update the
                // series afterwards.
                MySerie.LeeSerieRegistroCobroFolio(xSerie, xCobroMultiple, Coneccion);

                string xSerieCobroM = MySerie.SerieC;

                xFolioInterno = MySerie.FolioC;
                xFolioB = MySerie.FolioB;

                // Loads the licensed folio range and key for block FolioB. The license fields
                // below are filled only when this succeeds.
                MyGlobales.LeeFolios(xSerie, xFolioB.ToString(), Coneccion);


                if (MyGlobales.Error == "")
                {
                    miLicencia.RFC = MiEmisor.Rfc;
                    miLicencia.Serie = MySerie.SerieL;
                    // FolioInicial and FolioFinal are cast to long because the license object
                    // stores them as long.
                    miLicencia.FolioInicial = (long)MyGlobales.FolioInicial;
                    miLicencia.FolioFinal = (long)MyGlobales.FolioFinal;
                    miLicencia.ClaveLicenciaSDK = MyGlobales.Llave.Trim();
                    miLicencia.PACUsuario = MySerie.PACUsuario;
                    miLicencia.PACContraseña = MySerie.PACContraseña;

                    // A missing directory is logged here with its path, and then the else branch
                    // below returns the generic "no certificate data" error.
                    bool ExisteRuta = System.IO.Directory.Exists(xDirectorio);
                    if (!ExisteRuta) { MiStr.WriteStr("CM:" + xCobroMultiple + ".No existen la Ruta:" + xDirectorio, xArchivoLog); }

                    if (xDirectorio != "" & ExisteRuta)
                    {
                        try
                        {
                            // Loads the certificate and private key from the series directory
                            // using the password from the arguments. On failure the log records
                            // both file paths but writes asterisks in place of the password.
                            MiCertificado = CertificadoSelloDigital.CargarDesdeArchivo(xDirectorio + xCertificado, xDirectorio + xLlavePrivada, xCFDICertificadoPass);
                        }
                        catch (Exception xError)
                        {
                            MiStr.WriteStr("CM:" + xCobroMultiple + ".Error al Leer el Certificado." + xError.Message, xArchivoLog);
                            MiStr.WriteStr("CM:" + xCobroMultiple + "::" + xDirectorio + xCertificado, xArchivoLog);
                            MiStr.WriteStr("CM:" + xCobroMultiple + "::" + xDirectorio + xLlavePrivada, xArchivoLog);
                            MiStr.WriteStr("CM:" + xCobroMultiple + "::********", xArchivoLog);

                            Coneccion.Close();
                            Coneccion.Dispose();
                            ConeccionDatos.Close();
                            ConeccionDatos.Dispose();
                            ConeccionTr.Close();
                            ConeccionTr.Dispose();
                            Error = "Error al Leer el Certificado." + xError.Message;
                            return false;
                        }
                    }
                    else
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".No existen los datos del Certificado para generar El Sello Digital", xArchivoLog);
                        Coneccion.Close();
                        Coneccion.Dispose();
                        ConeccionDatos.Close();
                        ConeccionDatos.Dispose();
                        ConeccionTr.Close();
                        ConeccionTr.Dispose();
                        Error = "CobroMultiple:" + xCobroMultiple + ".No existen los datos del Certificado para generar El Sello Digital";
                        return false;
                    }

                }
                else
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Error. Error al Leer Los Folios.", xArchivoLog);
                    MiStr.WriteStr(MyGlobales.Error, xArchivoLog);
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    Error = "CobroMultiple:" + xCobroMultiple + ".Error. Error al Leer Los Folios.";
                    return false;
                }



                // Version, series and folio are set only after the folio block check passes. The
                // folio is the per-series internal number FolioC, not the cobro múltiple number.
                MiComprobante.Version = Globales.CFDIVersion;

                MiComprobante.Serie = xSerieCobroM;
                MiComprobante.Folio = xFolioInterno.ToString();



                

                // C10081215 Parámetros del CobroMultiple - Inicio

                try
                {
                    // LeeCobroM takes two connections. It fills the header fields used below and
                    // also CobroMultipleSustituye for the replacement lookup.
                    MyCobroM.LeeCobroM(xCobroMultiple, Coneccion, ConeccionDatos);

                    if (MyCobroM.Error == "")
                    {
                        // TipoDeComprobante is assigned "I" here and then reassigned to "P" a few
                        // lines down, so "P" is the value that reaches the comprobante.
                        MiComprobante.TipoDeComprobante = "I";
                        MiComprobante.Fecha = MyCobroM.Fecha.Subtract(new System.TimeSpan(0,0,0));

                        // Month and day are zero-padded to two digits, for example month 3 becomes
                        // "03". The file name then sorts by year, month and day.
                        xAnio = MyCobroM.Fecha.Year.ToString();
                        xMes = MyCobroM.Fecha.Month.ToString();
                        if (xMes.Length == 1) { xMes = "0" + xMes; }

                        xDia = MyCobroM.Fecha.Day.ToString();
                        if (xDia.Length == 1) { xDia = "0" + xDia; }


                        // The comprobante carries zero amounts and the placeholder currency "XXX".
                        // TipoCambio gets a value, but its Specified flag is false, so the XML
                        // serializer omits the attribute.
                        MiComprobante.SubTotal = 0;
                        MiComprobante.Descuento = 0;
                        MiComprobante.DescuentoSpecified = false;
                        MiComprobante.Total = 0;

                        MiComprobante.TipoDeComprobante = "P";
                        MiComprobante.Moneda = "XXX";
                        MiComprobante.TipoCambio = 0.0001m;
                        MiComprobante.TipoCambioSpecified = false;

                        xCliente = MyCobroM.Cliente;

                        xFormaDePago = MyCobroM.FormaDePago;
                        xMonto = MyCobroM.Monto;
                        // Both variables start from the same compensation amount. xMonto2 keeps
                        // the original for the second payment node and the Monto subtraction,
                        // while xCompensacion is consumed row by row in the detail loop.
                        xMonto2 = MyCobroM.Compensacion;
                        xCompensacion = MyCobroM.Compensacion;

                        MiNodoPago.FechaPago = MyCobroM.FechaPago.Subtract(new System.TimeSpan(0, 0, 0));
                        MiNodoPago.FormaDePagoP = xFormaDePago;
                        MiNodoPago.MonedaP = MyCobroM.Moneda;
                        MiNodoPago.TipoCambioP = MyCobroM.TipoCambio;
                        // An MXN payment always gets rate 1. Because the Specified flag requires a
                        // rate above 1, the attribute is emitted only for other currencies whose
                        // rate exceeds 1.
                        if (MiNodoPago.MonedaP == "MXN") { MiNodoPago.TipoCambioP = 1; }
                        MiNodoPago.TipoCambioPSpecified = (MiNodoPago.TipoCambioP > 1) ? true : false;
                        // The first payment node carries only the cash portion: for example a
                        // cobro of 1000 with 100 of compensation gives Monto 900. The compensation
                        // becomes its own payment node later.
                        MiNodoPago.Monto = xMonto - xMonto2;

                        // The optional bank fields are assigned only when the cobro has a
                        // non-empty value. Otherwise the node properties keep their defaults.
                        if (MyCobroM.RfcEmisorCtaOrd != "") { MiNodoPago.RfcEmisorCtaOrd = MyCobroM.RfcEmisorCtaOrd; }
                        if (MyCobroM.NomBancoOrdExt != "") { MiNodoPago.NomBancoOrdExt = MyCobroM.NomBancoOrdExt; }
                        if (MyCobroM.RfcEmisorCtaBen != "") { MiNodoPago.RfcEmisorCtaBen = MyCobroM.RfcEmisorCtaBen; }
                        if (MyCobroM.CtaBeneficiario != "") { MiNodoPago.CtaBeneficiario = MyCobroM.CtaBeneficiario; }
                        if (MyCobroM.NumOperacion != "") { MiNodoPago.NumOperacion = MyCobroM.NumOperacion; }

                        xCapturo = MyCobroM.Capturo;

                        // When the cobro carries an RFC2 value, it later replaces the client's RFC
                        // and name as the receiver.
                        xRFC2 = MyCobroM.RFC2;
                        xRFC2Nombre = MyCobroM.RFC2Nombre;

                    }
                    else
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".savfactcobm.LeeCobroM." + MyCobroM.Error, xArchivoLog);
                        Coneccion.Close();
                        Coneccion.Dispose();
                        ConeccionDatos.Close();
                        ConeccionDatos.Dispose();
                        ConeccionTr.Close();
                        ConeccionTr.Dispose();
                        Error = MyCobroM.Error;
                        return false;
                    }

                }
                catch (Exception xError)
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".savfactcobm.LeeCobroM." + xError.Message, xArchivoLog);
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    Error = xError.Message;
                    return false;
                }


                // Generar nombre de archivo
                xFacturaCliente = MiEmisor.Rfc + "_COB_" + xSerieCobroM + xCobroMultiple.PadLeft(6, '0') + "_" + xAnio + xMes + xDia;
                
                // With monthly folders enabled, files go under a subfolder named year, hyphen,
                // two-digit month. The folder is created on demand so GuardarArchivo can write
                // there.
                if (MyParametro.DirectorioCobroElectronicoAgeM == true) {
                    xRutaPDF = xRutaPDF + xAnio.ToString() + "-" + xMes.ToString() + "\\";
                    if (!System.IO.Directory.Exists(xRutaPDF )) { System.IO.Directory.CreateDirectory(xRutaPDF); }
                }





                // C10081215 Parámetros del CobroMultiple - Fin

                


                // C10081215 Parámetros del Cliente - Inicio

                MyCliente.LeeCliente(xCliente, Coneccion);
                // The client is read by the code stored on the cobro. If it cannot be read, the
                // whole run stops before any XML is built.
                if (MyCliente.Error == "")
                {
                    MiReceptor.Rfc = MyEspacio.QuitaEspaciosBlanco(MyCliente.RFC);
                    MiReceptor.Nombre = MyEspacio.QuitaEspaciosBlanco(MyCliente.Nombre);
                    // The receiver's CFDI use is fixed regardless of client data. Only Rfc and
                    // Nombre can be overridden by RFC2.
                    MiReceptor.UsoCFDI = "P01";

                    if (xRFC2 != "")
                    {
                        MiReceptor.Rfc = xRFC2;
                        MiReceptor.Nombre = xRFC2Nombre;
                    }


                    // These client address values are computed into locals.
                    string RFC2Direccion = MyEspacio.QuitaEspaciosBlanco(MyCliente.Calle);
                    if (MyCliente.NumExterior != "") { RFC2Direccion = RFC2Direccion + " " + MyEspacio.QuitaEspaciosBlanco(MyCliente.NumExterior); }
                    if (MyCliente.NumInterior != "") { RFC2Direccion = RFC2Direccion + ", " + MyEspacio.QuitaEspaciosBlanco(MyCliente.NumInterior); }
                    if (MyCliente.Colonia != "") { string MiColonia = MyEspacio.QuitaEspaciosBlanco(MyCliente.Colonia); }
                    string RFC2CP = MyEspacio.QuitaEspaciosBlanco(MyCliente.CP);
                    string RFC2Ciudad = MyEspacio.QuitaEspaciosBlanco(MyCliente.Ciudad);
                    string RFC2Estado = MyEspacio.QuitaEspaciosBlanco(MyCliente.Estado);
                    string RFC2Pais = MyEspacio.QuitaEspaciosBlanco(MyCliente.Pais);

                    string RFC2TipoCliente = MyCliente.TipoCliente;
                    string RFC2ClasificacionCliente = MyCliente.ClasificacionCliente;

                }
                else
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".savcliente.LeeCliente:" + MyCliente.Error, xArchivoLog);
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    Error = MyCliente.Error;
                    return false;
                }



                // C10081215 Parámetros del Cliente - Fin



                // C10081215 PArámetros de los Cobros Relacionados - Inicio

                MiConcepto.ClaveProdServ = "84111506";
                // The payment receipt carries one fixed concept with quantity 1 and zero unit
                // value, amount and discount. All the money lives in the Pagos complement.
                MiConcepto.Cantidad = 1;
                MiConcepto.ClaveUnidad = "ACT";
                MiConcepto.Descripcion = "Pago";
                MiConcepto.ValorUnitario = 0;
                MiConcepto.Importe = 0;
                MiConcepto.Descuento = 0;
                MiConcepto.DescuentoSpecified = false;

                MiComprobante.Conceptos.Add(MiConcepto);

                // When the cobro replaces an earlier one, its stamped UUID is looked up. A
                // relationship node of type "04" is attached only when that UUID is non-empty.
                if (MyCobroM.CobroMultipleSustituye != "") 
                {
                    MyCobroM.LeeCobroMSustituye(MyCobroM.CobroMultipleSustituye, Coneccion, ConeccionDatos);

                    if (MyCobroM.UUIDSustituye != "")
                    {
                        MiComprobante.CfdiRelacionados = new ComprobanteCfdiRelacionados
                        {
                            TipoRelacion = "04",
                            CfdiRelacionado = new System.Collections.Generic.List<ComprobanteCfdiRelacionadosCfdiRelacionado>
                                {
                                    new ComprobanteCfdiRelacionadosCfdiRelacionado { UUID = MyCobroM.UUIDSustituye }
                                }
                        };

                    }

                }


                try
                {
                    PagosPagoDoctoRelacionado MiNodoPagosPagoDoctoRelacionado = new PagosPagoDoctoRelacionado();
                    // DoctoRelacionado must be a fresh list before the loop adds one entry per
                    // detail row.
                    MiNodoPago.DoctoRelacionado = new System.Collections.Generic.List<PagosPagoDoctoRelacionado>();

                    SqlDataReader PRCobroM = null;
                    // Sums the amounts of all individual cobros in this cobro múltiple for this
                    // client, joined to their invoices. IsNull makes the sum 0 when nothing
                    // matches. The total is rounded away from zero (10.005 becomes 10.01) and the
                    // compensation is subtracted. The result is used only as the numerator of the
                    // document exchange rate.
                    SqlCommand cmd = new SqlCommand("Select IsNull(Sum(A.Monto),0) As MontoTotal From SAVFactCob A , SAVFactC B    Where A.Serie = B.Serie      And A.NumFac = B.NumFac      And A.CobroMultiple = @CobroMultiple      And A.Cliente = @Cliente", ConeccionTr);
                    cmd.Parameters.AddWithValue("@CobroMultiple", xCobroMultiple);
                    cmd.Parameters.AddWithValue("@Cliente", xCliente ?? "");
                    PRCobroM = cmd.ExecuteReader();

                    if (PRCobroM.HasRows)
                    {
                        PRCobroM.Read();
                        xMontoTotal = Math.Round((decimal)PRCobroM["MontoTotal"], 2, MidpointRounding.AwayFromZero);
                        xMontoTotal = xMontoTotal - xCompensacion;
                    }

                    // The first reader must be closed before cmd2 can execute on the same
                    // ConeccionTr.
                    PRCobroM.Close();
                    PRCobroM = null;

                    // Each row is one individual cobro with its invoice UUID, CFD series and
                    // folio, currency, installment number and saved balances. Each row produces
                    // one related-document entry on the first payment node.
                    SqlCommand cmd2 = new SqlCommand("Select B.Serie, A.Cobro, A.Fecha, A.Monto, A.Parcialidad, A.Moneda, A.Paridad, B.Total, B.Saldo,    B.MetodoDePago, B.UUID As UUID, IsNull(A.SaldoAnterior,0) As SaldoAnterior, IsNull(A.SaldoPendiente,0) As SaldoPendiente,    B.SerieCFD, B.FacturaCFD    From SAVFactCob A , SAVFactC B    Where A.Serie = B.Serie      And A.NumFac = B.NumFac      And A.CobroMultiple = @CobroMultiple      And A.Cliente = @Cliente ", ConeccionTr);
                    cmd2.Parameters.AddWithValue("@CobroMultiple", xCobroMultiple);
                    cmd2.Parameters.AddWithValue("@Cliente", xCliente ?? "");
                    PRCobroM = cmd2.ExecuteReader();


                    // A cobro múltiple with no matching detail rows is treated as an error, since
                    // a payment node needs at least one related document.
                    if (PRCobroM.HasRows)
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".Ciclo Cobros", xArchivoLog);

                        while (PRCobroM.Read())
                        {
                            xUUIDD = PRCobroM["UUID"].ToString();
                            string xCobro = PRCobroM["Cobro"].ToString();
                            // xMonto is reused here. From this point it holds the per-row paid
                            // amount, no longer the header amount read earlier.
                            xMonto = Math.Round((decimal)PRCobroM["Monto"], 2, MidpointRounding.AwayFromZero);


                            // Remaining compensation is taken out of the row amount. When
                            // compensation covers the whole row, the paid amount becomes 1. For
                            // example, row 300 with compensation 100 pays 200, while row 80 with
                            // compensation 100 pays 1.
                            if (xMonto > xCompensacion)
                            {
                                xMonto = xMonto - xCompensacion;

                            }
                            else
                            {
                                xMonto = 1;
                            }


                            try
                            {

                                // A new node is created for every row so that each list entry is a
                                // separate object. The instance created before the loop is
                                // replaced here.
                                MiNodoPagosPagoDoctoRelacionado = new PagosPagoDoctoRelacionado();
                                MiNodoPagosPagoDoctoRelacionado.IdDocumento = xUUIDD;
                                MiNodoPagosPagoDoctoRelacionado.Serie = PRCobroM["SerieCFD"].ToString();
                                MiNodoPagosPagoDoctoRelacionado.Folio = PRCobroM["FacturaCFD"].ToString();
                                // The currency name stored on the cobro is translated to its SAT
                                // code through SAVMoneda on ConeccionDatos. An unknown name yields
                                // "" and so differs from MonedaP.
                                MiNodoPagosPagoDoctoRelacionado.MonedaDR = ObtieneClaveMoneda(PRCobroM["Moneda"].ToString(), ConeccionDatos);

                                if (MiNodoPago.MonedaP != MiNodoPagosPagoDoctoRelacionado.MonedaDR)
                                {
                                    // Document rate is total over payment amount, rounded to six
                                    // decimals. For example, a total of 2000 after compensation
                                    // over a payment Monto of 900 gives 2.222222. A zero payment
                                    // Monto would throw DivideByZeroException and end the run
                                    // through the loop's catch.
                                    MiNodoPagosPagoDoctoRelacionado.TipoCambioDR = Math.Round(xMontoTotal / MiNodoPago.Monto, 6, MidpointRounding.AwayFromZero);
                                    MiNodoPagosPagoDoctoRelacionado.TipoCambioDRSpecified = true;

                                    // For this one literal issuer and receiver RFC pair, the rate
                                    // is rounded to nine decimals and then raised to the next
                                    // fifth decimal. For example, 2.222222222 becomes 2.22223. The
                                    // double round trip can shift the last digit in rare cases.
                                    if (MiEmisor.Rfc == "AAA010101AAA" && MiReceptor.Rfc == "BBB010101BB1")
                                    {
                                        MiNodoPagosPagoDoctoRelacionado.TipoCambioDR = Math.Round(xMontoTotal / MiNodoPago.Monto, 9, MidpointRounding.AwayFromZero);
                                        xNumero = Math.Ceiling(Convert.ToDouble(MiNodoPagosPagoDoctoRelacionado.TipoCambioDR) * Math.Pow(10, 5)) / Math.Pow(10, 5);
                                        MiNodoPagosPagoDoctoRelacionado.TipoCambioDR = Convert.ToDecimal(xNumero);
                                    }
                                }

                                // The method is set to "PPD" on every row, so the installment
                                // block below always runs.
                                MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR = "PPD";

                                MiNodoPagosPagoDoctoRelacionado.ImpPagado = xMonto;
                                MiNodoPagosPagoDoctoRelacionado.ImpPagadoSpecified = true;

                                if (MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR == "PPD")
                                {
                                    MiNodoPagosPagoDoctoRelacionado.NumParcialidad = PRCobroM["Parcialidad"].ToString();
                                    // The previous balance is always assigned but emitted only
                                    // when the stored SaldoAnterior is above zero. The remaining
                                    // balance is always emitted.
                                    MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt = Math.Round((decimal)PRCobroM["SaldoAnterior"], 2, MidpointRounding.AwayFromZero);
                                    MiNodoPagosPagoDoctoRelacionado.ImpSaldoAntSpecified = ((decimal)PRCobroM["SaldoAnterior"] > 0) ? true : false;
                                    MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto = Math.Round((decimal)PRCobroM["SaldoPendiente"], 2, MidpointRounding.AwayFromZero);

                                    // When compensation exceeds the whole row, the remaining
                                    // balance is reset to the previous balance, minus 1 when the
                                    // row was reduced to 1. Otherwise the compensation taken from
                                    // this row is added back. For example, SaldoPendiente 200 with
                                    // compensation 100 gives 300.
                                    if (xCompensacion > (decimal)PRCobroM["Monto"])
                                    {
                                        MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto = MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt;
                                        if (xMonto == 1) { MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto = MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto - 1; }
                                    }
                                    else
                                    {
                                        MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto = MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto + xCompensacion;
                                    }
                                    MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsolutoSpecified = true;
                                }



                                // If the balances now show a negative remainder and the paid
                                // amount exceeds the previous balance, the payment is capped to
                                // the previous balance and the remainder set to 0.
                                if (MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto < 0 && MiNodoPagosPagoDoctoRelacionado.ImpPagado > MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt)
                                {
                                    MiNodoPagosPagoDoctoRelacionado.ImpPagado = MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt;
                                    MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto = 0;
                                }

                                // A paid amount larger than the previous balance is also capped
                                // when the remainder is already 0.
                                if (MiNodoPagosPagoDoctoRelacionado.ImpPagado > MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt && MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto == 0)
                                {
                                    MiNodoPagosPagoDoctoRelacionado.ImpPagado = MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt;
                                }


                                // Rows touched by compensation are queued for the second payment
                                // node. The branch picks which balance and paid amount that node
                                // shows. For example, compensation 100 on a row of 300 with
                                // previous balance 500 and a remainder of 300 takes the second
                                // branch: balance 300, paid 100.
                                if (xCompensacion > 0)
                                {
                                    if (xCompensacion > MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt)
                                    {
                                        // Compensation larger than the previous balance records
                                        // the balance and the row amount each reduced by 1.
                                        xListaFacturas.Add(new FacturasCompensacion
                                        {
                                            IdDocumento = MiNodoPagosPagoDoctoRelacionado.IdDocumento,
                                            Serie = MiNodoPagosPagoDoctoRelacionado.Serie,
                                            Folio = MiNodoPagosPagoDoctoRelacionado.Folio,
                                            MonedaDR = MiNodoPagosPagoDoctoRelacionado.MonedaDR,
                                            MetodoDePagoDR = MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR,
                                            ImpSaldoAnt = MiNodoPagosPagoDoctoRelacionado.ImpSaldoAnt - 1,
                                            ImpPagado = (Math.Round((decimal)PRCobroM["Monto"] - 1, 2, MidpointRounding.AwayFromZero))
                                        });
                                    }
                                    else if (xCompensacion <= MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto && xCompensacion < (decimal)PRCobroM["Monto"])
                                    {
                                        // Compensation that fits within the remainder and below
                                        // the row amount is paid in full against the remaining
                                        // balance.
                                        xListaFacturas.Add(new FacturasCompensacion
                                        {
                                            IdDocumento = MiNodoPagosPagoDoctoRelacionado.IdDocumento,
                                            Serie = MiNodoPagosPagoDoctoRelacionado.Serie,
                                            Folio = MiNodoPagosPagoDoctoRelacionado.Folio,
                                            MonedaDR = MiNodoPagosPagoDoctoRelacionado.MonedaDR,
                                            MetodoDePagoDR = MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR,
                                            ImpSaldoAnt = MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto,
                                            ImpPagado = Math.Round(xCompensacion, 2, MidpointRounding.AwayFromZero)
                                        });
                                    }
                                    else if (xCompensacion > (decimal)PRCobroM["Monto"])
                                    {
                                        // Compensation above the row amount but not above the
                                        // previous balance pays the row amount minus 1 against the
                                        // remaining balance.
                                        xListaFacturas.Add(new FacturasCompensacion
                                        {
                                            IdDocumento = MiNodoPagosPagoDoctoRelacionado.IdDocumento,
                                            Serie = MiNodoPagosPagoDoctoRelacionado.Serie,
                                            Folio = MiNodoPagosPagoDoctoRelacionado.Folio,
                                            MonedaDR = MiNodoPagosPagoDoctoRelacionado.MonedaDR,
                                            MetodoDePagoDR = MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR,
                                            ImpSaldoAnt = MiNodoPagosPagoDoctoRelacionado.ImpSaldoInsoluto,
                                            ImpPagado = Math.Round((decimal)PRCobroM["Monto"] - 1, 2, MidpointRounding.AwayFromZero)
                                        });
                                    }
                                    else
                                    {
                                        // Every other case, such as compensation exactly equal to
                                        // the row amount, uses the compensation as balance and the
                                        // full row amount as paid.
                                        xListaFacturas.Add(new FacturasCompensacion
                                        {
                                            IdDocumento = MiNodoPagosPagoDoctoRelacionado.IdDocumento,
                                            Serie = MiNodoPagosPagoDoctoRelacionado.Serie,
                                            Folio = MiNodoPagosPagoDoctoRelacionado.Folio,
                                            MonedaDR = MiNodoPagosPagoDoctoRelacionado.MonedaDR,
                                            MetodoDePagoDR = MiNodoPagosPagoDoctoRelacionado.MetodoDePagoDR,
                                            ImpSaldoAnt = xCompensacion,
                                            ImpPagado = Math.Round((decimal)PRCobroM["Monto"], 2, MidpointRounding.AwayFromZero)
                                        });
                                    }


                                }


                                // Compensation is consumed by the full row amount and floored at
                                // 0. The 1 reserved on rows reduced to 1 is added back. For
                                // example, 100 against a row of 80 leaves 20, then 21.
                                xCompensacion = xCompensacion - Math.Round((decimal)PRCobroM["Monto"], 2, MidpointRounding.AwayFromZero);
                                if (xCompensacion < 0) { xCompensacion = 0; }
                                if (xMonto == 1) { xCompensacion = xCompensacion + 1; }

                                // The node is added only after all its fields are set, so a row
                                // that throws is never half-added.
                                MiNodoPago.DoctoRelacionado.Add(MiNodoPagosPagoDoctoRelacionado);

                            }
                            catch (Exception xError)
                            {
                                // Any failure on a row ends the whole run. No partial payment node
                                // is kept.
                                Error = xError.Message;
                                
                                MiStr.WriteStr("CM:" + xCobroMultiple + ".Ciclo Cobros Relacionados." + Error, xArchivoLog);
                                Coneccion.Close();
                                Coneccion.Dispose();
                                ConeccionDatos.Close();
                                ConeccionDatos.Dispose();
                                ConeccionTr.Close();
                                ConeccionTr.Dispose();

                                return false;
                                
                            }

                        }

                        // The first payment node is added once, after every row has been attached
                        // to it.
                        MiNodoPagos.Pago.Add(MiNodoPago);

                    }
                    else
                    {

                        PRCobroM.Close();
                        Error = "Error. No existen Cobros relacionados en el Cobro Múltiple." + xCobroMultiple;
                        Coneccion.Close();
                        Coneccion.Dispose();
                        ConeccionDatos.Close();
                        ConeccionDatos.Dispose();
                        ConeccionTr.Close();
                        ConeccionTr.Dispose();

                        return false;
                    }




                    PRCobroM.Close();

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Fin Ciclo Cobros", xArchivoLog);

                }
                catch (Exception xError)
                {

                    Error = xError.Message;

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Cobros Relacionados." + Error, xArchivoLog);
                    Coneccion.Close();
                    Coneccion.Dispose();
                    ConeccionDatos.Close();
                    ConeccionDatos.Dispose();
                    ConeccionTr.Close();
                    ConeccionTr.Dispose();
                    return false;
                }
                
                

                // A second payment node is built only when the cobro had compensation. It holds
                // the entries queued in the loop and carries the full compensation amount as
                // Monto.
                if (xMonto2 > 0)
                {

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Compensación.", xArchivoLog);

                    PagosPago xCompen = new PagosPago();
                    // Reassigns the same date already set from the cobro header.
                    MiComprobante.Fecha = MyCobroM.Fecha.Subtract(new System.TimeSpan(0, 0, 0));

                    xCompen.FechaPago = MyCobroM.FechaPago;
                    xCompen.FormaDePagoP = "17";
                    xCompen.MonedaP = MyCobroM.Moneda;
                    xCompen.TipoCambioP = MyCobroM.TipoCambio;
                    // The Specified flag follows the first node's rate, which was normalized to 1
                    // for MXN, while this node's rate is the raw value from the cobro.
                    xCompen.TipoCambioPSpecified = (MiNodoPago.TipoCambioP > 1) ? true : false;
                    xCompen.Monto = xMonto2;

                    if (MyCobroM.RfcEmisorCtaOrd != "") { xCompen.RfcEmisorCtaOrd = MyCobroM.RfcEmisorCtaOrd; }
                    if (MyCobroM.NomBancoOrdExt != "") { xCompen.NomBancoOrdExt = MyCobroM.NomBancoOrdExt; }
                    if (MyCobroM.RfcEmisorCtaBen != "") { xCompen.RfcEmisorCtaBen = MyCobroM.RfcEmisorCtaBen; }
                    if (MyCobroM.CtaBeneficiario != "") { xCompen.CtaBeneficiario = MyCobroM.CtaBeneficiario; }
                    if (MyCobroM.NumOperacion != "") { xCompen.NumOperacion = MyCobroM.NumOperacion; }

                    PagosPagoDoctoRelacionado MiNodoCompen = new PagosPagoDoctoRelacionado();

                    xCompen.DoctoRelacionado = new System.Collections.Generic.List<PagosPagoDoctoRelacionado>();

                    // One related document per queued entry, in the order the rows were read. An
                    // empty queue leaves this node with an empty document list.
                    foreach (var DatosLista in xListaFacturas)
                    {

                        xUUID = DatosLista.IdDocumento;
                        xCobroPadre = DatosLista.Serie;
                        xCobroNuevo = DatosLista.Folio;
                        string xMoneda = DatosLista.MonedaDR;
                        xMetodoDePago = DatosLista.MetodoDePagoDR;
                        xImpSaldoAnt = DatosLista.ImpSaldoAnt;
                        xImpPagado = DatosLista.ImpPagado;


                        MiNodoCompen = new PagosPagoDoctoRelacionado();
                        MiNodoCompen.IdDocumento = xUUID;
                        MiNodoCompen.Serie = xCobroPadre;
                        MiNodoCompen.Folio = xCobroNuevo;
                        MiNodoCompen.MonedaDR = xMoneda;

                        if (MiNodoPago.MonedaP != MiNodoCompen.MonedaDR)
                        {
                            // Payment Monto divided by itself rounds to 1, and 0.000001 is added,
                            // so any currency mismatch produces a rate of 1.000001.
                            MiNodoCompen.TipoCambioDR = (Math.Round(MiNodoPago.Monto / MiNodoPago.Monto, 6, MidpointRounding.AwayFromZero) + 0.000001m);
                            MiNodoCompen.TipoCambioDRSpecified = true;
                        }

                        MiNodoCompen.MetodoDePagoDR = xMetodoDePago;
                        MiNodoCompen.ImpPagado = xImpPagado;
                        MiNodoCompen.ImpPagadoSpecified = true;

                        if (MiNodoCompen.MetodoDePagoDR == "PPD")
                        {
                            // Compensation entries are always installment "2". The remainder is
                            // balance minus paid, for example 300 - 100 = 200.
                            MiNodoCompen.NumParcialidad = "2";
                            MiNodoCompen.ImpSaldoAnt = xImpSaldoAnt;
                            MiNodoCompen.ImpSaldoAntSpecified = true;
                            MiNodoCompen.ImpSaldoInsoluto = (xImpSaldoAnt - xImpPagado);
                            MiNodoCompen.ImpSaldoInsolutoSpecified = true;
                        }
                        xCompen.DoctoRelacionado.Add(MiNodoCompen);
                    }

                    MiNodoPagos.Pago.Add(xCompen);

                }

                // The complement is attached only after both payment nodes exist, and the issuer
                // and receiver are set before signing reads them.
                MiComprobante.AgregarComplementoPagos(MiNodoPagos);
                MiComprobante.Emisor = MiEmisor;
                MiComprobante.Receptor = MiReceptor;

                // C10081215 PArámetros de los Cobros Relacionados - Fin


                // C10081215 Emisión del CFD y CBB

                try
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Firmado del Comprobante", xArchivoLog);

                    // Sets the SDK's global test flag on every run, so a run in normal mode also
                    // clears a test flag left from an earlier call in the same process.
                    if (PACModoPrueba == true)
                    {
                        Scisa.eFact.SDK3.eFact.TestMode = true; //Parámetro solo visible para la versión 3.3 el API   
                        xVersionCFDI = "3300";
                    }
                    else
                    {
                        Scisa.eFact.SDK3.eFact.TestMode = false; //Parámetro solo visible para la versión 3.3 el API   
                    }

                    // Signing comes first; stamping needs the signed comprobante. The signed XML
                    // is saved under the final file name, and the stamped XML below overwrites the
                    // same file.
                    MiComprobanteHSM = eFact.FirmarComprobante(miLicencia, MiCertificado, MiComprobante);
                    XmlC = MiComprobanteHSM.Serialize(false);
                    MiComprobanteHSM.GuardarArchivo(xRutaPDF + xFacturaCliente + ".xml", false);

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Timbrado del Comprobante", xArchivoLog);
                    // XmlC is replaced by the stamped XML, so the value stored in the database is
                    // the stamped version.
                    Comprobante MiComprobanteTimbre = eFact.TimbrarComprobante(miLicencia, MiComprobanteHSM);
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Resultado Timbre del Comprobante", xArchivoLog);
                    XmlC = MiComprobanteTimbre.Serialize(false);
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Guarda Comprobante Timbre", xArchivoLog);
                    MiComprobanteTimbre.GuardarArchivo(xRutaPDF + xFacturaCliente + ".xml", false);
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Fin Guarda Comprobante Timbre", xArchivoLog);

                    // When the flag file exists, the pago10 namespace declaration is removed from
                    // the stored string and from the saved file. This runs before LeeXml reads
                    // that file back.
                    if (ExisteReemplazo()) 
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".Reemplaza Nodo Pago10", xArchivoLog);
                        XmlC = XmlC.Replace("<pago10:Pagos Version=\"1.0\" xmlns:pago10=\"http://www.sat.gob.mx/Pagos\">", "<pago10:Pagos Version=\"1.0\">");
                        string Xml = System.IO.File.ReadAllText(xRutaPDF + xFacturaCliente + ".xml");
                        Xml = Xml.Replace("<pago10:Pagos Version=\"1.0\" xmlns:pago10=\"http://www.sat.gob.mx/Pagos\">", "<pago10:Pagos Version=\"1.0\">");
                        System.IO.File.WriteAllText(xRutaPDF + xFacturaCliente + ".xml", Xml);
                    }

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Genera QR", xArchivoLog);
                    // Se valida que el comprobante fue Timbrado
                    TimbreFiscalDigital MiTimbre = TimbreFiscalDigital.Deserialize(MiComprobanteTimbre);
                    xCadenaOriginalTimbreFiscalDigital = MiTimbre.CadenaOriginalTimbreFiscalDigital;
                    xUUID = MiTimbre.UUID;
                    xml.LeeXml(xRutaPDF + xFacturaCliente + ".xml");

                    xFechaTimbradoDateTime = DateTime.Parse(xml.FechaEmision);
                    xSelloCFD = xml.Sello;
                    xNoCertificado = xml.noCertificado;
                    xFechaTimbrado = xml.FechaTimbrado;
                    xNoCertificadoSAT = xml.noCertificadoSAT;
                    xSelloSAT = xml.selloSAT;
                    xCadenaOriginal = xml.CadenaOriginal;

                    // Date parts are rebuilt from the XML's FechaEmision and replace the
                    // cobro-date values used earlier in the file name. They feed the insert and
                    // the FTP folder.
                    xAnio = xFechaTimbradoDateTime.Year.ToString();
                    xMes = xFechaTimbradoDateTime.Month.ToString();
                    if (xMes.Length == 1) { xMes = "0" + xMes; }
                    xDia = xFechaTimbradoDateTime.Day.ToString();
                    if (xDia.Length == 1) { xDia = "0" + xDia; }


                    // The QR image is written under the UUID's name. It uses the comprobante
                    // total, which is 0 here, and the last eight characters of the seal; a seal
                    // shorter than eight characters would make Substring throw.
                    ImagenQR = myEspecialesPdf.GeneraCBBJPEGv3(MiEmisor.Rfc, MiReceptor.Rfc, (double)MiComprobante.Total, xUUID, System.IO.Path.Combine(xRutaPDF, xUUID + ".jpg"), xSelloCFD.Substring(xSelloCFD.Length - 8, 8));
                    xImagenBMP = myEspecialesPdf.imageToByteArrayjpeg(ImagenQR);

                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Cobro Multiple generado: " + xSerieCobroM + "-" + xCobroMultiple, xArchivoLog);


                    // The three database writes each record their own error but do not stop the
                    // next one, so a later success does not clear an earlier failure. Only the
                    // last message survives in Error.
                    MyFacturaCFD.InsertaCfdi(xSerie, xCobroMultiple, xSerieCobroM, xFolioInterno.ToString(), xSelloCFD, XmlC, xCadenaOriginal, xNoCertificado, xCapturo, MiComprobante.Fecha, MiComprobante.Total, MyCobroM.IVA, xUUID, xFechaTimbrado, xNoCertificadoSAT, xSelloSAT, "", xAnio, xMes, xDia, xFacturaCliente, xImagenBMP,0, Coneccion);
                    if (MyFacturaCFD.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al insertar información en SAVFactCobMCFD." + MyFacturaCFD.Error; MiStr.WriteStr(Error, xArchivoLog); }

                    MyCobroM.ActualizaCobroM(xCobroMultiple, xSerieCobroM, xFolioInterno.ToString(), xVersionCFDI, xUUID, Coneccion);
                    if (MyCobroM.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al actualizar el Cobro Múltiple." + MyCobroM.Error; MiStr.WriteStr(Error, xArchivoLog); }

                    MySerie.ActualizaFactSerie(xSerie, xFolioB.ToString(), RegistroModificado, Coneccion);
                    if (MySerie.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al actualizar las Series." + MySerie.Error; MiStr.WriteStr(Error, xArchivoLog); }




                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Se ha generado el Sello de forma correcta", xArchivoLog);
                    MiStr.WriteStr("CM:" + xCobroMultiple + " ", xArchivoLog);


                }
                catch (Exception xError)
                {
                    // An exception message containing "Codigo=003" is handled, per its log line,
                    // as a document already stamped. The stamped result is recovered from the
                    // signed comprobante and recorded the same way. Any other exception ends the
                    // run with the full exception text.
                    if (xError.Message.Contains("Codigo=003"))
                    {

                        try
                        {
                            // Coneccion and ConeccionDatos are closed and reopened before the
                            // recovery writes. ConeccionTr is left as it is because nothing here
                            // uses it.
                            Coneccion.Close();
                            ConeccionDatos.Close();

                            Coneccion.Open();
                            ConeccionDatos.Open();


                            MiStr.WriteStr("CM:" + xCobroMultiple + ".Documento repetido ya timbrado.", xArchivoLog);

                            // Unlike the normal path, the recovered XML gets no namespace
                            // replacement, and the UUID is read from the saved file rather than
                            // from a TimbreFiscalDigital object.
                            Comprobante MiComprobanteTimbre = eFact.CFDIRecoveryComprobante(miLicencia, MiComprobanteHSM);
                            MiComprobanteTimbre.GuardarArchivo(xRutaPDF + xFacturaCliente + ".xml", false);
                            XmlC = MiComprobanteTimbre.Serialize(false);

                            // Se Valida que el comprobante fue Timbrado
                            xml.LeeXml(xRutaPDF + xFacturaCliente + ".xml");

                            xFechaTimbradoDateTime = DateTime.Parse(xml.FechaEmision);
                            xSelloCFD = xml.Sello;
                            xNoCertificado = xml.noCertificado;
                            xFechaTimbrado = xml.FechaTimbrado;
                            xUUID = xml.UUID;
                            xNoCertificadoSAT = xml.noCertificadoSAT;
                            xSelloSAT = xml.selloSAT;
                            xCadenaOriginal = xml.CadenaOriginal;

                            xAnio = xFechaTimbradoDateTime.Year.ToString();
                            xMes = xFechaTimbradoDateTime.Month.ToString();
                            if (xMes.Length == 1) { xMes = "0" + xMes; }
                            xDia = xFechaTimbradoDateTime.Day.ToString();
                            if (xDia.Length == 1) { xDia = "0" + xDia; }


                            ImagenQR = myEspecialesPdf.GeneraCBBJPEGv3(MiEmisor.Rfc, MiReceptor.Rfc, (double)MiComprobante.Total, xUUID, System.IO.Path.Combine(xRutaPDF, xUUID + ".jpg"), xSelloCFD.Substring(xSelloCFD.Length - 8, 8));
                            xImagenBMP = myEspecialesPdf.imageToByteArrayjpeg(ImagenQR);

                            MiStr.WriteStr("CM:" + xCobroMultiple + ".Cobro Multiple generado: " + xSerieCobroM + "-" + xCobroMultiple, xArchivoLog);

                            MyFacturaCFD.InsertaCfdi(xSerie, xCobroMultiple, xSerieCobroM, xFolioInterno.ToString(), xSelloCFD, XmlC, xCadenaOriginal, xNoCertificado, xCapturo, MiComprobante.Fecha, MiComprobante.Total, MyCobroM.IVA, xUUID, xFechaTimbrado, xNoCertificadoSAT, xSelloSAT, "", xAnio, xMes, xDia, xFacturaCliente, xImagenBMP,0, Coneccion);
                            if (MyFacturaCFD.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al insertar información en SAVFactCobMCFD." + MyFacturaCFD.Error; MiStr.WriteStr(Error, xArchivoLog); }

                            MyCobroM.ActualizaCobroM(xCobroMultiple, xSerieCobroM, xFolioInterno.ToString(), xVersionCFDI, xUUID, Coneccion);
                            if (MyCobroM.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al actualizar el Cobro Múltiple." + MyCobroM.Error; MiStr.WriteStr(Error, xArchivoLog); }

                            MySerie.ActualizaFactSerie(xSerie, xFolioB.ToString(), RegistroModificado, Coneccion);
                            if (MySerie.Error != "") { Error = "CM:" + xCobroMultiple + ".Error al actualizar las Series." + MySerie.Error; MiStr.WriteStr(Error, xArchivoLog); }

                            MiStr.WriteStr("CM:" + xCobroMultiple + ".Se ha generado el Sello repetido de forma correcta", xArchivoLog);
                            MiStr.WriteStr("---------------------------------------------------------------------------", xArchivoLog);
                            
                            Coneccion.Close();
                            Coneccion.Dispose();
                            ConeccionDatos.Close();
                            ConeccionDatos.Dispose();
                            ConeccionTr.Close();
                            ConeccionTr.Dispose();
                            
                            // This branch returns directly, so the FTP step below runs only on the
                            // normal path.
                            return Error == "";
                        }
                        catch (Exception xError2)
                        {
                            MiStr.WriteStr("Error:" + xError2.ToString(), xArchivoLog);
                            Coneccion.Close();
                            Coneccion.Dispose();
                            ConeccionDatos.Close();
                            ConeccionDatos.Dispose();
                            ConeccionTr.Close();
                            ConeccionTr.Dispose();

                            return false;
                        }
                    }
                    else
                    {
                        MiStr.WriteStr("Error:" + xError.ToString(), xArchivoLog);
                        Coneccion.Close();
                        Coneccion.Dispose();
                        ConeccionDatos.Close();
                        ConeccionDatos.Dispose();
                        ConeccionTr.Close();
                        ConeccionTr.Dispose();
                        Error = "Error:" + xError.ToString();
                        return false;
                    }
                }



                // Generar Archivo en FTP

                EnvioFTP MyEnvioFTP = new EnvioFTP();

                // The FTP send runs only when configured. Its failure is logged but does not
                // change Error or the returned value.
                if (MyEnvioFTP.ExisteEnvioFTP() == true)
                {
                    MiStr.WriteStr("CM:" + xCobroMultiple + ".Envío FTP", xArchivoLog);
                    // Passes the path without an extension and the year and month of the stamp
                    // date. The literal 2 and Coneccion go to EnvioArchivoFTP as given.
                    MyEnvioFTP.EnvioArchivoFTP(xRutaPDF + xFacturaCliente, xFacturaCliente, xAnio.ToString(), xMes.ToString(), 2, Coneccion);

                    if (MyEnvioFTP.Error == "")
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".Envío FTP exitoso", xArchivoLog);
                    }
                    else
                    {
                        MiStr.WriteStr("CM:" + xCobroMultiple + ".Error Envío FTP." + MyEnvioFTP.Error, xArchivoLog);
                    }
                }


                Coneccion.Close();
                Coneccion.Dispose();

                ConeccionDatos.Close();
                ConeccionDatos.Dispose();
                ConeccionTr.Close();
                ConeccionTr.Dispose();

                // Returns true only when no database write after stamping recorded an error. A
                // false result here can still mean the XML was stamped and saved.
                return Error == "";

            }
            catch (Exception xError)
            {
                // Catches anything not handled by the inner blocks and returns its message only.
                Error = xError.Message;
                return false;
            }
        }


        /// <summary>
        /// Looks up the SAT currency code for a currency name stored on a cobro. It returns "" when
        /// the name has no row or the query throws, and the caller then treats the document
        /// currency as different from the payment currency. A null name is sent as "". It must run
        /// on a connection with no open reader.
        /// </summary>
        private string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion)
        {
            string clave = "";
            try
            {
                SqlDataReader dr = null;
                SqlCommand cmd = new SqlCommand("Select ClaveSAT From SAVMoneda Where Nombre = @Moneda ", Coneccion);
                cmd.Parameters.AddWithValue("@Moneda", Moneda ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows)
                {
                    dr.Read();
                    clave = dr["ClaveSAT"].ToString();
                    dr.Close();
                    return clave;
                }
                dr.Close();
                return clave;
            }
            catch (Exception)
            {

                return "";
            }
        }


        /// <summary>
        /// Returns true only when the file at Globales.ArchivoReemplazoPago10 exists. The file's
        /// contents are never read, so its presence alone switches on the namespace replacement
        /// after stamping.
        /// </summary>
        private bool ExisteReemplazo()
        {
            bool bExiste = false;

            if (File.Exists(Globales.ArchivoReemplazoPago10))
            {
                bExiste = true;
            }

            return bExiste;
        }




    }
}
