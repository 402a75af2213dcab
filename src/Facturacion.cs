/*
 * Builds one CFDI electronic tax document from rows in the SAV database, then signs it, stamps it
 * and records it. The document is an invoice, a counter-sale invoice, a daily invoice, a credit
 * note or a return. GeneraFactura first reads the command-line arguments and opens two SQL
 * connections. It loads company, series, folio, license and certificate data, then copies the
 * chosen document's header, concepts and taxes into an eFact SDK Comprobante. Cent adjustment,
 * receiver data, related CFDIs and local-tax complements are applied next. The document is then
 * signed locally and stamped remotely, saved as XML, optionally rendered to PDF with a QR image,
 * and written back to the database, and the series counter is advanced. Progress and failures go
 * to a log through StrWrite, and a failed run returns false, usually with the public Error field
 * holding the reason.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Scisa.eFact.SDK.Comun;
using Scisa.eFact.SDK3;
using Scisa.eFact.SDK3.CFDI;

using ZalreDex.dbSAV;
using ZalreDex.Global;

namespace ZalreDex
{
    /// <summary>
    /// The only state between calls is the Error text. All the work happens inside GeneraFactura,
    /// and Error is cleared each time that method starts, so one instance can run several documents
    /// one after another.
    /// </summary>
    class Facturacion
    {
        /// <summary>
        /// This is the message the caller reads after GeneraFactura returns false, and it is reset
        /// to empty at the start of every call. A few failure paths return false without assigning
        /// it, so an empty Error after a false result is possible.
        /// </summary>
        public string Error = "";

        /// <summary>
        /// The args are read by position. [0] is the database key, optionally written as key|base
        /// to override the processing base. [1] is the series. [2] is the document key. [3] is the
        /// user id. [4] is the certificate password. [5] is the document type from 1 to 5. The
        /// method returns true once the CFDI is stamped and recorded, or when an already-stamped
        /// document is recovered.
        /// </summary>
        public bool GeneraFactura(string[] args)
        {
            // Every log line goes to the path held in Globales.R. Most lines are prefixed with
            // Base (series-documentKey), so entries from different documents in the same log can
            // be told apart.
            StrWrite wr = new StrWrite();

            string MiRuta = Globales.R;
            // When this flag is set, the SDK is switched to test mode just before signing.
            // VersionCFDI is also replaced by a fixed test value, and that value is what the
            // Actualiza methods store on the document rows.
            bool PACModoPrueba = ControlVersion.TestMode;
            string VersionCFDI = Globales.CFDIVersion;
            Globales gg = new Globales();

            // Error is cleared here so that a message from an earlier call on the same instance
            // cannot leak into this run's result.
            Error = "";
            string CadenaArgs = "";
            string Serie = "";
            string TipFac = "";
            string TipNC = "";
            string TipDev = "";
            string userid = "";
            string CFDCertificadoPass = "";
            string CFDDirectorio = "";
            string CFDDirectorioAPI = "";
            int p = 0;
            int iFolioFactura = 0;
            int iFolio = 0;
            // The PDF format defaults to 1 but is overwritten from the series data read by
            // LeeSeries. Only the value 1 produces a PDF; any other value deletes the temporary
            // XML instead.
            int iCFDIFormatoPDF = 1;
            int iRecordsVtaC = 0;
            int iOrdenCompra = 0;

            string cCliente = "";
            string ccFolioFactura = "";
            string cSucursal = "";
            string cCaja = "";
            string cCorteD = "";
            string cCorteT = "";
            string cVenta = "";
            string cDevolucion = "";
            string cvcFechaFactura = "";
            string cvcFechaMes = "";
            string cvcFechaDia = "";
            string cExtra = "";
            string ccSerieFac = "";
            string ccSerieTmp = "";
            string CFDCertificado = "";
            string cCapturo = "";
            string CFDLlavePrivada = "";
            string cSello = "";
            string cCadenaOriginal = "";
            string cXml = "";
            string cNoCertificado = "";
            string cUUID = "";
            string cNoCertificadoSAT = "";
            string cSelloSAT = "";
            string cFechaTimbrado = "";
            string cDocumento = "";
            string DirectorioFactElectronica = "";
            string cNombreArchivo = "";
            string cArchivoXsl = "";
            string cTipoDoc = "";
            string cTotalLetra = "";
            string cVendedor = "";
            string cReferencia = "";
            string cComentario = "";
            string cTelefono = "";
            string cTelefono1 = "";
            string Base = "";
            string cTotalDescuento = "";
            string cRegalos = "";
            string cOrdCompra = "";
            string cTipoCliente = "";
            string cClasificacionCliente = "";
            string cDomicilioEmisor = "";
            string cDomicilioEmisor1 = "";
            string cDomicilioReceptor = "";
            string cUsoCFDI = "";

            decimal dNFTotImpTras = 0;
            decimal dNFTotImpTras02 = 0;
            decimal dNFTotImpTras04 = 0;
            decimal dNFTotImpTras08 = 0;

            string sFacturaSerieAnterior = "";
            string sFacturaNoAnterior = "";
            string sFacturaSerieAnterior2 = "";
            string sFacturaNoAnterior2 = "";
            string sNotaNoAnterior = "";

            // This is the default processing base passed to LeeBaseDeDatos. It is replaced only
            // when args[0] carries a pipe-separated second part.
            string cBaseProcesa = "BDSAV7-1";

            DateTime FecToGen;
            byte[] byte_imgCodigo = null;
            Image imgCodigo;

            // This is the next free slot in myExtra. It is incremented after each entry, so after
            // the seven extra-data blocks it equals 7.
            int ExtraSt = 0;
            int iCFDIFoliador = 0;
            bool lExisteClienteCodigoModelo = false;
            bool lIVAP08 = false;

            decimal dFirmasDoctoImpRet = 0;
            decimal dFirmasDoctoImpVol = 0;

            string cResidenciaFiscal = "";
            string cNumRegIdTrib = "";
            string UUIDTipoDoc = "";

            decimal UUIDIvaTrasladado = 0;
            decimal UUIDIEPSTrasladado = 0;
            decimal UUIDIvaRetenido = 0;
            decimal UUIDISRRetenido = 0;
            decimal dImpMillar = 0;

            bool IEPSDesgloce = false;

            try
            {
                try
                {
                    // Base is assembled before the other reads so the catch below can still prefix
                    // its log line. If args has fewer than three items, the exception comes from
                    // this line and Base stays empty.
                    Base = args[1].ToString() + "-" + args[2].ToString();

                    CadenaArgs = args[0].ToString();
                    Serie = args[1].ToString();
                    userid = args[3].ToString();
                    CFDCertificadoPass = args[4].ToString();
                    // Convert.ToInt32 throws on a non-numeric type argument. Fewer than six
                    // arguments throw as well. Either way the catch below logs the exception text
                    // and the run ends with false.
                    p = Convert.ToInt32(args[5]);
                    CFDDirectorio = "";

                    // For example, args[0] = "ABC|XYZ" gives CadenaArgs "ABC" and cBaseProcesa
                    // "XYZ". Without a pipe, the whole argument is the database key and the
                    // default base stays.
                    if (CadenaArgs.Contains("|"))
                    {
                        string[] aCadenaArgs = CadenaArgs.Split('|');
                        CadenaArgs = aCadenaArgs[0];
                        cBaseProcesa = aCadenaArgs[1];
                    }

                    // Types 1 to 3 all take the invoice stylesheet and the key in args[2] as
                    // TipFac. Types 4 and 5 take the credit-note stylesheet. Any other number
                    // leaves TipFac, TipNC and TipDev empty; it gets past the series and
                    // certificate reads and is rejected only by the default branch of the document
                    // switch.
                    switch (p)
                    {
                        case 1: //Facturación
                        case 2:
                        case 3:
                            TipFac = args[2].ToString();
                            cDocumento = " Factura: " + TipFac;
                            cArchivoXsl = "SAV71-CFDI.xsl"; //PrintPDF
                            break;
                        case 4: //Nota de Crédito
                            TipNC = args[2].ToString();
                            cDocumento = " Nota de Crédito: " + TipNC;
                            cArchivoXsl = "SAV71-CFDI-NC.xsl"; //PrintPDF
                            break;
                        case 5: //Devolución
                            TipDev = args[2].ToString();
                            cDocumento = " Devolución: " + TipDev;
                            cArchivoXsl = "SAV71-CFDI-NC.xsl"; //PrintPDF
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    wr.WriteStr(Base + ".No se tienen los parametros necesarios para el proceso." + Ex.Message, MiRuta);
                    Error = "No se tienen los parametros necesarios para el proceso." + Ex.Message;
                    return false;
                }

                //Lee la base a procesar y prepara la cadena de conexión
                dbSAV.Conexion cx = new Conexion();
                // LeeBaseDeDatos resolves the target database from the global connection string,
                // the database key and the processing base. On success it fills MiConeccionS2,
                // which both connections use. On failure its Error text is non-empty and the run
                // stops before any connection is opened.
                cx.LeeBaseDeDatos(Globales.MiConeccionS, CadenaArgs, cBaseProcesa);

                SqlConnection MiConeccion = new SqlConnection("");
                SqlConnection MiConeccion2 = new SqlConnection("");

                if (cx.Error != "")
                {
                    wr.WriteStr(Base + ".No se ha podido establecer el ODBC de la Base." + cx.Error, MiRuta);
                    Error = "No se ha podido establecer el ODBC de la Base." + cx.Error;
                    return false;
                }
                wr.WriteStr(Base + "." + cx.BaseValor, MiRuta);

                // Both connections are opened on the same string. Methods that take two connection
                // arguments receive both; the rest of the method queries through MiConeccion only.
                MiConeccion = new SqlConnection(cx.MiConeccionS2);
                MiConeccion2 = new SqlConnection(cx.MiConeccionS2);

                //--Abre la conexion
                try
                {
                    MiConeccion.ConnectionString = cx.MiConeccionS2;
                    MiConeccion.Open();

                    MiConeccion2.ConnectionString = cx.MiConeccionS2;
                    MiConeccion2.Open();
                }
                catch (Exception Ex)
                {
                    // If either Open fails, both connections are closed and disposed before
                    // returning, including one that may already have opened.
                    wr.WriteStr(Base + ".No se ha podido establecer la conexión con el servidor." + Ex.Message, MiRuta);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    Error = "No se ha podido establecer la conexión con el servidor." + Ex.Message;
                    return false;
                }

                //--Datos de la licencia
                Scisa.eFact.SDK.Comun.Licencia mLicencia = new Scisa.eFact.SDK.Comun.Licencia();

                //--Datos de sellado
                CertificadoSelloDigital mCertificadoSelloDigital = new CertificadoSelloDigital();

                //--eFact
                eFact mTimbrador = new Scisa.eFact.SDK3.eFact();

                //-- ------------
                //--Datos de la factura
                Scisa.eFact.SDK3.CFDI.Comprobante mComprobante = new Scisa.eFact.SDK3.CFDI.Comprobante();
                //--Datos de adenda
                Scisa.eFact.SDK3.CFDI.ComprobanteAddenda mComprobanteAddenda = new ComprobanteAddenda();
                //--Conceptos de la factura
                Scisa.eFact.SDK3.CFDI.ComprobanteConcepto mNuevoConceptoNormal = new Scisa.eFact.SDK3.CFDI.ComprobanteConcepto();
                //--Emisor
                Scisa.eFact.SDK3.CFDI.ComprobanteEmisor mEmisor = new Scisa.eFact.SDK3.CFDI.ComprobanteEmisor();

                //--Datos de la factura
                Scisa.eFact.SDK3.CFDI.ComprobanteComplemento mNuevoComplemento = new Scisa.eFact.SDK3.CFDI.ComprobanteComplemento();

                //--Datos de Impuestos
                Scisa.eFact.SDK3.CFDI.ComprobanteImpuestos mComprobanteImpuestos = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestos();
                Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado mComprobanteImpuestosTraslado = new Scisa.eFact.SDK3.CFDI.ComprobanteImpuestosTraslado();

                //--Cliente
                Scisa.eFact.SDK3.CFDI.ComprobanteReceptor mReceptor = new Scisa.eFact.SDK3.CFDI.ComprobanteReceptor();

                //-- ------------

                //--Comprobante Firmado y Sellado
                Scisa.eFact.SDK3.CFDI.Comprobante mComprobanteFinal = null;


                //--Variables de Parametros
                dbSAV.SAVParam mSAVParam = new dbSAV.SAVParam();

                //--Facturas
                dbSAV.SAVFactC mSAVFactC = new dbSAV.SAVFactC();
                dbSAV.SAVFactD mSAVFactD = new dbSAV.SAVFactD();

                //--Ventas de mostrador
                dbSAV.SAVVtaC mSAVVtaC = new dbSAV.SAVVtaC();
                dbSAV.SAVVtaD mSAVVtaD = new dbSAV.SAVVtaD();

                //--Factura diaria
                dbSAV.SAVFactC1 mSAVFactC1 = new dbSAV.SAVFactC1();
                dbSAV.SAVFactC1D mSAVFactC1D = new dbSAV.SAVFactC1D();

                //--Nota de Crédito
                dbSAV.SAVNCred mSAVNCred = new dbSAV.SAVNCred();
                dbSAV.SAVNCredDet mSAVNCredDet = new dbSAV.SAVNCredDet();

                dbSAV.SAVFactCLF mSAVFactCLF = new dbSAV.SAVFactCLF();

                //--Cliente
                dbSAV.SAVCliente mSAVCliente = new dbSAV.SAVCliente();

                dbSAV.SAVFactCFD mSAVFactCFD = new dbSAV.SAVFactCFD();


                //--Actualiza el consecutivo de las series
                dbSAV.SAVFactSerie mSAVFactSerie = new dbSAV.SAVFactSerie();

                //-- Devoluciones
                dbSAV.SAVDevC mSAVDevC = new dbSAV.SAVDevC();
                dbSAV.SAVDevD mSAVDevD = new dbSAV.SAVDevD();

                dbSAV.SAVFactDR mSAVFactDR = new dbSAV.SAVFactDR();

                //--Lee Datos del usuario
                dbSAV.SAVUsuario mSAVUsuario = new dbSAV.SAVUsuario();

                Xml dXml = new Xml();

                PrintPdf printpdf = new PrintPdf();

                EspecialesPdf especialespdf = new EspecialesPdf();
                AddendaBuzonFiscalType myABFT = new AddendaBuzonFiscalType();


                // The array has room for 99 entries, but only the seven fixed entries built after
                // the cent adjustment are filled, indexed through ExtraSt.
                ExtraType[] myExtra = new ExtraType[99];

                EspaciosBlanco eo = new EspaciosBlanco();
                dbSAV.SAVNCredFac mSAVNCredFac = new SAVNCredFac();
                ImpuestosLocales impLocales = new ImpuestosLocales();
                Addendas Addendas1 = new Addendas();
                Moneda mon = new Moneda();


                #region Lee los datos del registro maestro datos de la empresa para sellado y csd
                //--Lee Datos de la version
                gg.LeeVersionBD(MiConeccion);

                wr.WriteStr(Base + ".VersionAPI: " + ControlVersion.VersionFecha + ", DBVersionFecha: " + Globales.VersionBD + ", CFDI 3.3", MiRuta);

                //--Lee Parametros
                mSAVParam.LeeParametros(MiConeccion);
                // Without the parameter row there is no output directory or ordering and breakdown
                // settings, so the run stops here with SAVParam's own error text.
                if (mSAVParam.Error != "")
                {
                    wr.WriteStr(Base + ".Error savparam: " + mSAVParam.Error, MiRuta);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    Error = mSAVParam.Error; return false;
                }

                // This is the root folder for the XML, the temporary XML, the PDF and the QR
                // image. A year-month subfolder may be appended later when
                // DirectorioFacElectronicaAgeMes is on.
                DirectorioFactElectronica = mSAVParam.RutaArchivos + "\\";

                //--Para ventas se busca el consecutivo de la orden de venta
                if (p == 2)
                    iOrdenCompra = mSAVVtaC.LeeNumFacVtaC(TipFac, MiConeccion);

                try
                {
                    // LeeSeries fills gg with everything the document needs from its series. That
                    // covers the printed series and next folio, the license series and folio
                    // counter, the PDF format and the foliador mode. It also supplies the issuer's
                    // tax data and addresses and the certificate file names. For counter sales
                    // (type 2), iOrdenCompra carries the sale's number read just before.
                    gg.LeeSeries(Serie, p, TipFac, TipNC, iOrdenCompra, "", MiConeccion); // factura 
                    if (gg.Error != "")
                    {
                        wr.WriteStr(Base + ".Error globales: " + gg.Error, MiRuta);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();
                        Error = gg.Error;
                        return false;
                    }

                    if (gg.Error == "")
                    {
                        // All five type branches copy the same SerieC and FolioFacturaC. A type
                        // outside 1 to 5 matches none of them, so ccSerieFac stays empty and
                        // iFolio stays 0 until the document switch rejects the type.
                        switch (p)
                        {
                            case 1: //Factura
                            case 2: //Venta
                            case 3: //Factura diaria
                                ccSerieFac = gg.SerieC;
                                iFolio = gg.FolioFacturaC;
                                break;
                            case 4: //Nota de Crédito
                                ccSerieFac = gg.SerieC;
                                iFolio = gg.FolioFacturaC;
                                break;
                            case 5: //Devolución
                                ccSerieFac = gg.SerieC;
                                iFolio = gg.FolioFacturaC;
                                break;
                        }

                        // FolioFacturaB becomes the key that LeeFolios uses to find the license
                        // folio range. CFDIFoliador is passed on unchanged to ActualizaFactSerie
                        // when the series counter is advanced.
                        iRecordsVtaC = gg.FolioFacturaB;
                        iCFDIFoliador = gg.CFDIFoliador;
                        // SerieL is the series registered in the license. It can differ from the
                        // printed series ccSerieFac, which goes into the Comprobante and the file
                        // name.
                        ccSerieTmp = gg.SerieL;
                        wr.WriteStr(Base + ".Base:" + CadenaArgs + " Serie:" + Serie + " " + cDocumento + " UserId:" + userid + " CFDICertificadoPass: Ok  Tipo: " + p.ToString() + "  CFDIFoliador: " + iCFDIFoliador.ToString(), MiRuta);
                        iCFDIFormatoPDF = gg.CFDIFormatoPDF;
                        mEmisor.Rfc = gg.RFC;
                        mEmisor.Nombre = eo.QuitaEspaciosBlanco(gg.Emisor);

                        // The issuer address is built as a multi-line string. Number fields are
                        // added only when non-empty, and the colonia starts a new line. With all
                        // fields present the layout is "Calle NumExt NumInt\r\nColonia
                        // CP\r\nMunicipio,Ciudad,Estado,Pais". Empty CP, municipio or state parts
                        // still add their separator.
                        cDomicilioEmisor = eo.QuitaEspaciosBlanco(gg.Calle);

                        if (gg.NumExterior != "") cDomicilioEmisor += " " + eo.QuitaEspaciosBlanco(gg.NumExterior);
                        if (gg.NumInterior != "") cDomicilioEmisor += " " + eo.QuitaEspaciosBlanco(gg.NumInterior);
                        if (gg.Colonia != "") cDomicilioEmisor += "\r\n" + eo.QuitaEspaciosBlanco(gg.Colonia);

                        cDomicilioEmisor += " " + eo.QuitaEspaciosBlanco(gg.CP);
                        cDomicilioEmisor += "\r\n" + eo.QuitaEspaciosBlanco(gg.Municipio);
                        cDomicilioEmisor += "," + eo.QuitaEspaciosBlanco(gg.Ciudad);

                        cDomicilioEmisor += "," + eo.QuitaEspaciosBlanco(gg.Estado);
                        cDomicilioEmisor += "," + eo.QuitaEspaciosBlanco(gg.Pais);

                        cTelefono = eo.QuitaEspaciosBlanco(gg.Telefono);

                        // A second issuer address and phone are built the same way from the
                        // 1-suffixed fields. Only the two phone numbers reach the extra-data
                        // entries and the PDF call.
                        cDomicilioEmisor1 = eo.QuitaEspaciosBlanco(gg.Calle1);

                        if (gg.NumExterior1 != "") cDomicilioEmisor1 += " " + eo.QuitaEspaciosBlanco(gg.NumExterior1);
                        if (gg.NumInterior1 != "") cDomicilioEmisor1 += " " + eo.QuitaEspaciosBlanco(gg.NumInterior1);
                        if (gg.Colonia1 != "") cDomicilioEmisor1 += "\r\n" + eo.QuitaEspaciosBlanco(gg.Colonia1);

                        cDomicilioEmisor1 += " " + eo.QuitaEspaciosBlanco(gg.CP1);
                        cDomicilioEmisor1 += "\r\n" + eo.QuitaEspaciosBlanco(gg.Municipio1);
                        cDomicilioEmisor1 += "," + eo.QuitaEspaciosBlanco(gg.Ciudad1);

                        cDomicilioEmisor1 += "," + eo.QuitaEspaciosBlanco(gg.Estado1);
                        cDomicilioEmisor1 += "," + eo.QuitaEspaciosBlanco(gg.Pais1);

                        cTelefono1 = eo.QuitaEspaciosBlanco(gg.Telefono1);

                        // LugarExpedicion and the regimen go straight into the Comprobante and
                        // Emisor. Each value passes through QuitaEspaciosBlanco before being
                        // stored, as the name fields do.
                        mComprobante.LugarExpedicion = eo.QuitaEspaciosBlanco(gg.LugarExpedicion);
                        mEmisor.RegimenFiscal = gg.RegimenFiscal;
                        // A backslash is appended to both directories so file names can be
                        // concatenated directly. The certificate and key are later loaded from
                        // CFDDirectorio plus their file names.
                        CFDDirectorio = gg.CFDDirectorio + "\\"; //Directorio de archivos de los certificados
                        CFDDirectorioAPI = gg.CFDDirectorioAPI + "\\";
                        CFDCertificado = gg.CFDCertificado;
                        CFDLlavePrivada = gg.CFDLlavePrivada;
                        wr.WriteStr(Base + ".RFC Emisor: " + mEmisor.Rfc + " SerieC: " + ccSerieFac, MiRuta);
                    }
                    else
                    {
                        wr.WriteStr(Base + ".Error.globales.LeeSeries." + gg.Error, MiRuta);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();
                        Error = gg.Error;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    wr.WriteStr(Base + ".Error al leer los datos de la serie." + ex.Message, MiRuta);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    Error = "Error al leer los datos de la serie." + ex.Message;
                    return false;
                }

                try
                {
                    // LeeFolios looks up the license folio range and credentials by series and the
                    // FolioFacturaB value. Its SQL text stays in gg.sSql so the failure branch
                    // below can log it.
                    gg.LeeFolios(Serie, iRecordsVtaC.ToString(), MiConeccion);
                    if (gg.Error == "")
                    {
                        //--Asigna la licencia para sellado
                        mLicencia.RFC = mEmisor.Rfc;
                        mLicencia.Serie = ccSerieTmp;
                        // The SDK license combines the issuer RFC, the license series, the folio
                        // range, the SDK key (trimmed of surrounding spaces) and the PAC user and
                        // password. This same object is later passed to signing, stamping and
                        // recovery.
                        mLicencia.FolioInicial = (long)gg.FolioInicial;
                        mLicencia.FolioFinal = (long)gg.FolioFinal;
                        mLicencia.ClaveLicenciaSDK = gg.Llave.Trim();

                        mLicencia.PACUsuario = gg.PACUsuario;
                        mLicencia.PACContraseña = gg.PACContraseña;

                        iFolioFactura = iFolio;

                        // An invalid license is only logged, with the key and passwords masked,
                        // and processing continues. The SDK calls that receive mLicencia decide
                        // what happens next.
                        if (mLicencia.EsValida())
                        {
                            wr.WriteStr(Base + ".Licencia Válida", MiRuta);
                        }
                        else
                        {
                            wr.WriteStr(Base + ".Licencia inválida", MiRuta);
                            wr.WriteStr("RFC: " + mLicencia.RFC, MiRuta);
                            wr.WriteStr("Serie: " + mLicencia.Serie, MiRuta);
                            wr.WriteStr("FolioInicial: " + mLicencia.FolioInicial.ToString(), MiRuta);
                            wr.WriteStr("FolioFinal: " + mLicencia.FolioFinal.ToString(), MiRuta);
                            wr.WriteStr("ClaveLicenciaSDK: ****", MiRuta);
                            wr.WriteStr("PACUsuario: " + mLicencia.PACUsuario, MiRuta);
                            wr.WriteStr("PACContraseña: ****", MiRuta);
                            wr.WriteStr("LlavePrivada: ****", MiRuta);
                        }

                        // CFDDirectorio always has a trailing backslash by now, so it is never
                        // empty here. Whether the certificate gets loaded therefore depends on
                        // Directory.Exists.
                        bool lExisteDirectorio = Directory.Exists(CFDDirectorio);
                        if (!lExisteDirectorio)
                            wr.WriteStr(Base + ".No existen la Ruta:" + CFDDirectorio, MiRuta);

                        if (CFDDirectorio != "" & lExisteDirectorio)
                        {
                            try
                            {
                                // This loads the seal certificate and private key from the
                                // certificate folder, using the password from args[4]. A wrong
                                // password or an unreadable file throws, and the catch logs both
                                // paths but masks the password.
                                mCertificadoSelloDigital = CertificadoSelloDigital.CargarDesdeArchivo(CFDDirectorio + CFDCertificado, CFDDirectorio + CFDLlavePrivada, CFDCertificadoPass);
                            }
                            catch (Exception Ex)
                            {
                                wr.WriteStr(Base + ".Error al Leer el Certificado." + Ex.Message, MiRuta);
                                wr.WriteStr(Base + ".CFDDirectorio + CFDCertificado:" + CFDDirectorio + CFDCertificado, MiRuta);
                                wr.WriteStr(Base + ".CFDDirectorio + CFDLlavePrivada:" + CFDDirectorio + CFDLlavePrivada, MiRuta);
                                wr.WriteStr(Base + ".CFDCertificadoPass:****", MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = "Error al Leer el Certificado." + Ex.Message;
                                return false;
                            }
                        }
                        else
                        {
                            wr.WriteStr(Base + ".No existen los datos del Certificado para generar El Sello Digital", MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "No existen los datos del Certificado para generar El Sello Digital";
                            return false;
                        }
                    }
                    else
                    {
                        // When LeeFolios reports an error, the series, the FolioB key and the SQL
                        // that ran are all logged to help find the missing range. The caller gets
                        // a fixed message.
                        wr.WriteStr(Base + ".Error. Error al Leer Los Folios. Serie:" + Serie + ". FolioB:" + iRecordsVtaC.ToString(), MiRuta);
                        wr.WriteStr(Base + ".Error. Error al Leer Los Folios. Sql:" + gg.sSql, MiRuta);
                        wr.WriteStr(Base + ".Error globales: " + gg.Error, MiRuta);

                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();
                        Error = "Error. Error al Leer Los Folios."; return false;
                    }
                }
                catch (Exception ex)
                {
                    // This exception path logs the license fields gathered so far, with secrets
                    // masked. It returns false without assigning Error, so Error stays empty.
                    wr.WriteStr(Base + ".Error. Error al Leer Los Folios." + ex.Message, MiRuta);
                    wr.WriteStr("RFC: " + mLicencia.RFC, MiRuta);
                    wr.WriteStr("Serie: " + mLicencia.Serie, MiRuta);
                    wr.WriteStr("FolioInicial: " + mLicencia.FolioInicial.ToString(), MiRuta);
                    wr.WriteStr("FolioFinal: " + mLicencia.FolioFinal.ToString(), MiRuta);
                    wr.WriteStr("ClaveLicenciaSDK: ****", MiRuta);
                    wr.WriteStr("PACUsuario: " + mLicencia.PACUsuario, MiRuta);
                    wr.WriteStr("PACContraseña: ****", MiRuta);

                    wr.WriteStr("LlavePrivada: ****", MiRuta);

                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    return false;
                }

                // The version comes from Globales.CFDIVersion. The series and folio come from
                // LeeSeries; the folio is the unpadded number, for example 123.
                mComprobante.Version = Globales.CFDIVersion;
                mComprobante.Serie = ccSerieFac;
                mComprobante.Folio = iFolio.ToString();
                #endregion

                #region Documentos
                // Each branch loads the header into the Comprobante and fills the concepts and tax
                // lists. It also stores the detail totals used for cent adjustment and the tax
                // totals stored with the CFD row. Inside each branch, a read failure closes both
                // connections and returns false.
                switch (p)
                {
                    case 1: //Lee los datos generales de Factura
                        try
                        {
                            mSAVFactC.LeeFactura(Serie, TipFac, MiConeccion, MiConeccion2);
                            if (mSAVFactC.Error == "")
                            {
                                // This client flag decides whether IEPS stays broken out in the
                                // concepts or is folded into the subtotal. The same flag is passed
                                // to LeeConceptos.
                                IEPSDesgloce = mSAVCliente.LeeIEPSDesgloseCliente(mSAVFactC.Cliente, MiConeccion);

                                mComprobante.TipoDeComprobante = "I";
                                // Subtracting a zero TimeSpan leaves the invoice date and time
                                // unchanged. An hour offset from the adjustment file may still be
                                // added after the switch.
                                mComprobante.Fecha = mSAVFactC.FechaFactura.Subtract(new TimeSpan(0, 0, 0));    //--Datetime con fecha y hora de factura
                                cvcFechaFactura = mSAVFactC.FechaFactura.Year.ToString();

                                // Month and day are zero-padded to two digits for the file name
                                // and folder; month 3 becomes "03" and month 11 stays "11".
                                cvcFechaMes = mSAVFactC.FechaFactura.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = mSAVFactC.FechaFactura.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                mComprobante.MetodoPago = mSAVFactC.MetododePago;
                                mComprobante.FormaPago = mSAVFactC.FormaDePago;
                                mComprobante.CondicionesDePago = mSAVFactC.CondicionesDePago;

                                mComprobante.SubTotal = mSAVFactC.SubTotal;
                                // When the client does not break IEPS out, it is added to the
                                // subtotal. For example, a subtotal of 100.00 with IEPS 8.00 is
                                // reported as 108.00.
                                if (!IEPSDesgloce)
                                {
                                    mComprobante.SubTotal += mSAVFactC.IEPS;
                                }

                                // A discount is set, and flagged as specified, only when it is
                                // greater than zero, so a zero discount is left out of the XML.
                                if (mSAVFactC.Descuento > 0)
                                    mComprobante.Descuento = mSAVFactC.Descuento;
                                if (mSAVFactC.Descuento > 0)
                                    mComprobante.DescuentoSpecified = true;

                                // The transferred-tax total is copied only when positive, but its
                                // Specified flag is copied from the header as is. The retention
                                // total and its flag are both set only when the header retention
                                // is greater than zero.
                                if (mSAVFactC.TotalImpuestosTrasladados > 0)
                                    mComprobante.Impuestos.TotalImpuestosTrasladados = mSAVFactC.TotalImpuestosTrasladados;
                                mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = mSAVFactC.TotalImpuestosTrasladadosSpecified;
                                if (mSAVFactC.TotalImpuestosRetencion > 0)
                                    mComprobante.Impuestos.TotalImpuestosRetenidos = mSAVFactC.TotalImpuestosRetencion;

                                mComprobante.Impuestos.TotalImpuestosRetenidosSpecified = mSAVFactC.TotalImpuestosRetencion > 0;

                                mComprobante.Total = mSAVFactC.Total;
                                mComprobante.Moneda = mSAVFactC.Moneda;
                                mComprobante.TipoCambio = mSAVFactC.TipoCambio;
                                // TipoCambio is marked present only when it exceeds 1. An exchange
                                // rate of exactly 1 is still assigned but flagged as not
                                // specified.
                                mComprobante.TipoCambioSpecified = mComprobante.TipoCambio > 1;

                                cTipoDoc = "FACTURA";
                                cTotalLetra = mSAVFactC.TotalLetra;
                                cVendedor = mSAVFactC.Vendedor;
                                cReferencia = mSAVFactC.Referencia;
                                // The doctor name is appended to the reference, and the patient
                                // name to the comment, each on a new line and only when non-empty.
                                // Both texts later go into the extra data and the PDF.
                                if (mSAVFactC.Doctor != "")
                                    cReferencia += "\n Doctor: " + mSAVFactC.Doctor;
                                cComentario = mSAVFactC.Comentario;
                                if (mSAVFactC.Paciente != "")
                                    cComentario += "\n Paciente: " + mSAVFactC.Paciente;

                                cOrdCompra = mSAVFactC.OrdCompra;

                                cCliente = mSAVFactC.Cliente;

                                //usocfdi contado o credito
                                cUsoCFDI = mSAVFactC.UsoCFDI;

                                // The client flag returned here is passed to LeeConceptos. A true
                                // result is logged with the client key.
                                lExisteClienteCodigoModelo = mSAVCliente.LeeCodigoModeloCliente(cCliente, MiConeccion);
                                if (lExisteClienteCodigoModelo)
                                    wr.WriteStr(Base + ".CodigoModelo: 1. Cliente: " + cCliente, MiRuta);

                                //--Lee los conceptos de Facturas
                                mComprobante.Conceptos = mSAVFactD.LeeConceptos(Serie, TipFac, lExisteClienteCodigoModelo, mSAVParam.ComercialOrdenPartidas, mSAVFactC.TipoFactura, IEPSDesgloce, MiConeccion, MiConeccion2);

                                // ExisteIvaCero records whether any line has a zero rate. It feeds
                                // LeeImpuestos and, after the switch, the rule that marks a zero
                                // transferred-tax total as present.
                                lIVAP08 = mSAVFactD.ExisteIvaCero;

                                //--Lee los Impuestos de Facturas
                                mComprobante.Impuestos.Traslados = mSAVFactD.LeeImpuestos(Serie, TipFac, mSAVFactD.PorcIEPS01, mSAVFactD.PorcIEPS02, mSAVFactD.PorcIEPS03, mSAVFactD.PorcIEPS04, mSAVFactD.PorcIEPS05, mSAVFactD.SubTotalIva16, mSAVFactD.SubTotalIEPS01, mSAVFactD.SubTotalIEPS02, mSAVFactD.SubTotalIEPS03, mSAVFactD.SubTotalIEPS04, mSAVFactD.SubTotalIEPS05, lIVAP08, mSAVFactD.SubTotalIva8, MiConeccion);

                                // Retention lines are read only when the header reports a positive
                                // retention total, so no Retenciones node is built otherwise.
                                if (mSAVFactC.TotalImpuestosRetencion > 0)
                                    mComprobante.Impuestos.Retenciones = mSAVFactD.LeeImpuestosRet(Serie, TipFac, MiConeccion);

                                //--Datos para el ajuste de centavos
                                dNFTotImpTras = mSAVFactD.TotalSubtotal;
                                // The detail subtotal, discount, transferred tax and retention
                                // kept here, together with the millar amount, are later compared
                                // against the header amounts. If they differ, the Comprobante
                                // totals are rebuilt from these detail values.
                                dNFTotImpTras02 = mSAVFactD.TotalDescuento;
                                dNFTotImpTras04 = mSAVFactD.TotalImpuestoTrasladado;
                                dNFTotImpTras08 = mSAVFactD.TotalImpuestoRetencion;
                                dImpMillar = mSAVFactC.ImpMillar;

                                // LeeConceptos and LeeImpuestos report errors separately; both are
                                // checked only after both reads. The caller gets the two texts
                                // joined by a comma.
                                if (mSAVFactD.ErrorC != "" || mSAVFactD.ErrorI != "")
                                {
                                    wr.WriteStr(Base + ".Error. savfactd.LeeConceptos." + mSAVFactD.ErrorC, MiRuta);
                                    wr.WriteStr(Base + ".Error. savfactd.LeeImpuestos." + mSAVFactD.ErrorI, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVFactD.ErrorC + "," + mSAVFactD.ErrorI; return false;
                                }

                                // Free items read here are later printed as "Productos Sin Costo:
                                // ..." when the list is non-empty.
                                mSAVFactDR.LeeFactDR(Serie, TipFac, MiConeccion);
                                cRegalos = mSAVFactDR.Regalos;

                                // The IVA and ISR retentions are kept for the credit-note CFD row;
                                // in this branch only the recovery path's invoice insert passes
                                // them.
                                dFirmasDoctoImpRet = mSAVFactC.RetencionIva;
                                dFirmasDoctoImpVol = mSAVFactC.RetencionISR;

                                //Agregar el complemento de Comercio Exterior
                                dbSAV.SAVFactCCE mSAVFactCCE = new SAVFactCCE();
                                dbSAV.SAVFactDCE mSAVFactDCE = new SAVFactDCE();
                                try
                                {
                                    //lee el registro de Complemento de Datos
                                    mSAVFactCCE.LeeFacturaCE(Serie, TipFac, MiConeccion);
                                    // A read error aborts the run. Missing foreign-trade data
                                    // (ExistenDatos false) simply skips the complement.
                                    if (mSAVFactCCE.Error == "")
                                    {
                                        if (mSAVFactCCE.ExistenDatos)
                                        {
                                            // The complement is fixed at version 1.1. Origin
                                            // certificate, pedimento, incoterm, subdivision, USD
                                            // rate and USD total are always flagged as present.
                                            // The USD rate comes from the invoice header rather
                                            // than the complement row.
                                            Scisa.eFact.SDK3.CFDI.ComercioExterior mComercioExterior = new Scisa.eFact.SDK3.CFDI.ComercioExterior();
                                            mComercioExterior.Version = "1.1";
                                            mComercioExterior.CertificadoOrigen = mSAVFactCCE.CertificadoOrigen;
                                            mComercioExterior.CertificadoOrigenSpecified = true;
                                            mComercioExterior.ClaveDePedimento = mSAVFactCCE.ClaveDePedimento;
                                            mComercioExterior.ClaveDePedimentoSpecified = true;
                                            mComercioExterior.Incoterm = mSAVFactCCE.Incoterm;
                                            mComercioExterior.IncotermSpecified = true;
                                            mComercioExterior.Subdivision = mSAVFactCCE.Subdivision;
                                            mComercioExterior.SubdivisionSpecified = true;
                                            mComercioExterior.TipoCambioUSD = mSAVFactC.TipoCambioComercioExterior;
                                            mComercioExterior.TipoCambioUSDSpecified = true;
                                            mComercioExterior.TipoOperacion = mSAVFactCCE.TipoOperacion;
                                            mComercioExterior.TotalUSD = mSAVFactCCE.TotalUSD;
                                            mComercioExterior.TotalUSDSpecified = true;
                                            if (mSAVFactCCE.NumCertificadoOrigen != "")
                                                mComercioExterior.NumCertificadoOrigen = mSAVFactCCE.NumCertificadoOrigen;

                                            Scisa.eFact.SDK3.CFDI.ComercioExteriorEmisor mComercioExteriorEmisor = new Scisa.eFact.SDK3.CFDI.ComercioExteriorEmisor();
                                            Scisa.eFact.SDK3.CFDI.ComercioExteriorEmisorDomicilio mComercioExteriorEmisorDomicilio = new Scisa.eFact.SDK3.CFDI.ComercioExteriorEmisorDomicilio();
                                            mComercioExteriorEmisorDomicilio.Pais = mSAVFactCCE.EmisorPais;

                                            mComercioExteriorEmisorDomicilio.Municipio = mSAVFactCCE.EmisorMunicipio;
                                            // Municipio and localidad are flagged only when
                                            // non-empty, so blank values are left out of the
                                            // issuer address.
                                            mComercioExteriorEmisorDomicilio.MunicipioSpecified = mComercioExteriorEmisorDomicilio.Municipio != "" ? true : false;
                                            mComercioExteriorEmisorDomicilio.Localidad = mSAVFactCCE.EmisorLocalidad;
                                            mComercioExteriorEmisorDomicilio.LocalidadSpecified = mComercioExteriorEmisorDomicilio.Localidad != "" ? true : false;
                                            mComercioExteriorEmisorDomicilio.Estado = mSAVFactCCE.EmisorEstado;
                                            mComercioExteriorEmisorDomicilio.CodigoPostal = mSAVFactCCE.EmisorCP;
                                            mComercioExteriorEmisorDomicilio.Calle = mSAVFactCCE.EmisorCalle;
                                            mComercioExteriorEmisor.Domicilio = mComercioExteriorEmisorDomicilio;
                                            mComercioExterior.Emisor = mComercioExteriorEmisor;

                                            Scisa.eFact.SDK3.CFDI.ComercioExteriorReceptor mComercioExteriorReceptor = new Scisa.eFact.SDK3.CFDI.ComercioExteriorReceptor();
                                            Scisa.eFact.SDK3.CFDI.ComercioExteriorReceptorDomicilio mComercioExteriorReceptorDomicilio = new Scisa.eFact.SDK3.CFDI.ComercioExteriorReceptorDomicilio();
                                            //Si es vacio no se inserta el elemento NumRegIdTrib
                                            if (mSAVFactCCE.NumRegIdTrib != "")
                                                cNumRegIdTrib = mSAVFactCCE.NumRegIdTrib;
                                            // The receiver's country also becomes
                                            // cResidenciaFiscal. When that value is non-empty, the
                                            // receiver block after the switch sets
                                            // ResidenciaFiscal, NumRegIdTrib and UsoCFDI P01.
                                            mComercioExteriorReceptorDomicilio.Pais = mSAVFactCCE.ReceptorPais;
                                            cResidenciaFiscal = mSAVFactCCE.ReceptorPais;

                                            mComercioExteriorReceptorDomicilio.Municipio = mSAVFactCCE.ReceptorMunicipio;
                                            mComercioExteriorReceptorDomicilio.Localidad = mSAVFactCCE.ReceptorLocalidad;
                                            mComercioExteriorReceptorDomicilio.Estado = mSAVFactCCE.ReceptorEstado;
                                            mComercioExteriorReceptorDomicilio.CodigoPostal = mSAVFactCCE.ReceptorCP;
                                            mComercioExteriorReceptorDomicilio.Calle = mSAVFactCCE.ReceptorCalle;
                                            mComercioExteriorReceptor.Domicilio = mComercioExteriorReceptorDomicilio;
                                            mComercioExterior.Receptor = mComercioExteriorReceptor;

                                            // The goods lines come from the detail table for the
                                            // same series and invoice key, and are turned into the
                                            // array the complement expects.
                                            mComercioExterior.Mercancias = mSAVFactDCE.LeeMercancias(Serie, TipFac, MiConeccion).ToArray();

                                            mComprobante.AgregarComplementoComercioExterior(mComercioExterior);
                                        }
                                    }
                                    else
                                    {
                                        wr.WriteStr("Error.savfacce.LeeFacturaCE." + mSAVFactCCE.Error, MiRuta);
                                        MiConeccion.Close();
                                        MiConeccion.Dispose();
                                        MiConeccion2.Close();
                                        MiConeccion2.Dispose();
                                        Error = mSAVFactCCE.Error; return false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    wr.WriteStr("Error al leer los datos de Complemento Comercio." + ex.Message, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = "Error al leer los datos de Complemento Comercio" + ex.Message; return false;
                                }

                                try
                                {
                                    // LeeLeyenda only tells whether legend rows exist; the
                                    // complement is built from LeeLeyendas when they do. An
                                    // exception here returns false without assigning Error.
                                    if (mSAVFactCLF.LeeLeyenda(Serie, TipFac, MiConeccion))
                                    {
                                        mComprobante.AgregarComplementoleyendas(mSAVFactCLF.LeeLeyendas(Serie, TipFac, MiConeccion));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    wr.WriteStr("Error al leer los datos de Complemento Leyendas Fiscales." + ex.Message, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    return false;
                                }

                                // The substituted and advance-payment references are kept for the
                                // relations block after the switch. There, each non-empty pair is
                                // looked up to find the UUID it relates to.
                                sFacturaSerieAnterior = mSAVFactC.SerieSustituye;
                                sFacturaNoAnterior = mSAVFactC.NumFacSustituye;
                                sFacturaSerieAnterior2 = mSAVFactC.SerieAnticipo;
                                sFacturaNoAnterior2 = mSAVFactC.NumFacAnticipo;

                                // These IVA, IEPS and retention totals from the detail reader go
                                // into the CFD row inserted after stamping.
                                UUIDIvaTrasladado = mSAVFactD.TotalIVA;
                                UUIDIEPSTrasladado = mSAVFactD.TotalIEPS;
                                UUIDIvaRetenido = mSAVFactD.TotalIvaRetencion;
                                UUIDISRRetenido = mSAVFactD.TotalISRRetencion;
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error.savfactc.LeeFactura." + mSAVFactC.Error, MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = mSAVFactC.Error; return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteStr(Base + ".Error al leer los datos generales de la Factura - SAVFactC." + ex.Message, MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "Error al leer los datos generales de la Factura - SAVFactC." + ex.Message; return false;
                        }

                        break;

                    case 2: //Lee los datos generales de Venta
                        try
                        {
                            // The key holds five dash-separated parts. For example, "1-2-3-4-55"
                            // gives sucursal 1, caja 2, corteD 3, corteT 4 and venta 55. Fewer
                            // parts throw IndexOutOfRangeException, which the catch below turns
                            // into a failed run.
                            string[] Linea = TipFac.Split('-'); //<sucursal>-<caja>-<corteD>-<corteT>-<venta>
                            cSucursal = Linea[0].ToString();
                            cCaja = Linea[1].ToString();
                            cCorteD = Linea[2].ToString();
                            cCorteT = Linea[3].ToString();
                            cVenta = Linea[4].ToString();

                            mSAVVtaC.LeeVtaC(cSucursal, cCaja, cCorteD, cCorteT, cVenta, MiConeccion, MiConeccion2);
                            if (mSAVVtaC.Error == "")
                            {
                                IEPSDesgloce = mSAVCliente.LeeIEPSDesgloseCliente(mSAVVtaC.Cliente, MiConeccion);

                                mComprobante.TipoDeComprobante = "I";

                                // For counter sales the file-name date parts come from
                                // gg.FechaEmision, not from the sale date. The Comprobante date
                                // itself still comes from the sale.
                                gg.LeeFechaEmision(MiConeccion);

                                mComprobante.Fecha = mSAVVtaC.FechaFactura.Subtract(new TimeSpan(0, 0, 0));//--Datetime con fecha y hora de factura
                                cvcFechaFactura = gg.FechaEmision.Year.ToString();

                                cvcFechaMes = gg.FechaEmision.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = gg.FechaEmision.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                mComprobante.CondicionesDePago = mSAVVtaC.CondicionesDePago;
                                mComprobante.MetodoPago = mSAVVtaC.MetododePago;
                                mComprobante.FormaPago = mSAVVtaC.FormaDePago;
                                // IEPS is folded into the subtotal in the same way as for invoices
                                // when the client does not break it out.
                                mComprobante.SubTotal = mSAVVtaC.SubTotal;
                                if (!IEPSDesgloce)
                                {
                                    mComprobante.SubTotal += mSAVVtaC.IEPS;
                                }
                                if (mSAVVtaC.Descuento > 0)
                                    mComprobante.Descuento = mSAVVtaC.Descuento;
                                if (mSAVVtaC.Descuento > 0)
                                    mComprobante.DescuentoSpecified = true;

                                mComprobante.Total = mSAVVtaC.Total;

                                if (mSAVVtaC.TotalImpuestosTrasladados > 0)
                                    mComprobante.Impuestos.TotalImpuestosTrasladados = mSAVVtaC.TotalImpuestosTrasladados;
                                mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = mSAVVtaC.TotalImpuestosTrasladadosSpecified;

                                mComprobante.Moneda = mSAVVtaC.Moneda;
                                mComprobante.TipoCambio = mSAVVtaC.TipoCambio;
                                mComprobante.TipoCambioSpecified = mComprobante.TipoCambio > 1;

                                cTipoDoc = "FACTURA";
                                cTotalLetra = mSAVVtaC.TotalLetra;
                                cVendedor = mSAVVtaC.Vendedor;
                                cReferencia = mSAVVtaC.Referencia;
                                cComentario = mSAVVtaC.Comentario;
                                cCliente = mSAVVtaC.Cliente;

                                //usocfdi contado o credito
                                cUsoCFDI = mSAVVtaC.UsoCFDI;

                                lExisteClienteCodigoModelo = mSAVCliente.LeeCodigoModeloCliente(cCliente, MiConeccion);
                                if (lExisteClienteCodigoModelo)
                                    wr.WriteStr(Base + ".CodigoModelo: 1. Cliente: " + cCliente, MiRuta);

                                // Counter-sale concepts are read by the five-part key. No
                                // retention lines are read for sales, so the retention and millar
                                // values used by the cent adjustment stay 0.
                                mComprobante.Conceptos = mSAVVtaD.LeeConceptos(cSucursal, cCaja, cCorteD, cCorteT, cVenta, lExisteClienteCodigoModelo, MiConeccion, MiConeccion2);

                                lIVAP08 = mSAVVtaD.ExisteIvaCero;

                                mComprobante.Impuestos.Traslados = mSAVVtaD.LeeImpuestos(cSucursal, cCaja, cCorteD, cCorteT, cVenta, mSAVVtaD.PorcIEPS01, mSAVVtaD.PorcIEPS02, mSAVVtaD.PorcIEPS03, mSAVVtaD.PorcIEPS04, mSAVVtaD.PorcIEPS05, mSAVVtaD.SubTotalIva16, mSAVVtaD.SubTotalIEPS01, mSAVVtaD.SubTotalIEPS02, mSAVVtaD.SubTotalIEPS03, mSAVVtaD.SubTotalIEPS04, mSAVVtaD.SubTotalIEPS05, lIVAP08, mSAVVtaD.SubTotalIva8, MiConeccion);

                                //--Datos para el ajuste de centavos
                                dNFTotImpTras = mSAVVtaD.TotalSubtotal;
                                dNFTotImpTras02 = mSAVVtaD.TotalDescuento;
                                dNFTotImpTras04 = mSAVVtaD.TotalImpuestoTrasladado;

                                if (mSAVVtaD.ErrorC != "" || mSAVVtaD.ErrorI != "")
                                {
                                    wr.WriteStr(Base + ".Error savvtad: " + mSAVVtaD.ErrorC, MiRuta);
                                    wr.WriteStr(Base + ".Error savvtad: " + mSAVVtaD.ErrorI, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVVtaD.ErrorC + "," + mSAVVtaD.ErrorI; return false;
                                }

                                // Counter sales carry no retentions, so both retention totals
                                // stored with the CFD row are zero.
                                UUIDIvaTrasladado = mSAVVtaD.TotalIVA;
                                UUIDIEPSTrasladado = mSAVVtaD.TotalIEPS;
                                UUIDIvaRetenido = 0;
                                UUIDISRRetenido = 0;
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error savvtac: " + mSAVVtaC.Error, MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = mSAVVtaC.Error; return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteStr(Base + ".Error al leer los datos generales de la Venta - SAVVtaC." + ex.Message, MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "Error al leer los datos generales de la Venta - SAVVtaC." + ex.Message; return false;
                        }

                        break;

                    case 3: //Lee los datos generales de Factura diaria
                        try
                        {
                            // The daily-invoice header also supplies ready-made concept and tax
                            // lists. Those lists are used unless the detail breakdown is on and
                            // actually has lines.
                            mSAVFactC1.LeeFactC1(TipFac, MiConeccion, MiConeccion2);
                            if (mSAVFactC1.Error == "")
                            {
                                mComprobante.TipoDeComprobante = "I";

                                if (mSAVFactC1.Tipo == "Egreso")
                                {
                                    wr.WriteStr(Base + ".Factura diaria SAVFactC1. Egreso", MiRuta);
                                    mComprobante.TipoDeComprobante = "E";
                                }
                                else
                                {
                                    wr.WriteStr(Base + ".Factura diaria SAVFactC1. Ingreso", MiRuta);
                                }

                                gg.LeeFechaEmision(MiConeccion);

                                mComprobante.Fecha = mSAVFactC1.FechaFactura.Subtract(new TimeSpan(0, 0, 0));//--Datetime con fecha y hora de factura
                                cvcFechaFactura = gg.FechaEmision.Year.ToString();

                                cvcFechaMes = gg.FechaEmision.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = gg.FechaEmision.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                mComprobante.CondicionesDePago = mSAVFactC1.CondicionesDePago;
                                mComprobante.MetodoPago = mSAVFactC1.MetododePago;
                                mComprobante.FormaPago = mSAVFactC1.FormaDePago;
                                mComprobante.SubTotal = mSAVFactC1.SubTotal;
                                if (mSAVFactC1.Descuento > 0)
                                    mComprobante.Descuento = mSAVFactC1.Descuento;
                                if (mSAVFactC1.Descuento > 0)
                                    mComprobante.DescuentoSpecified = true;
                                mComprobante.Total = mSAVFactC1.Total;

                                if (mSAVFactC1.TotalImpuestosTrasladados > 0)
                                    mComprobante.Impuestos.TotalImpuestosTrasladados = mSAVFactC1.TotalImpuestosTrasladados;
                                mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = mSAVFactC1.TotalImpuestosTrasladadosSpecified;

                                mComprobante.Moneda = mSAVFactC1.Moneda;
                                mComprobante.TipoCambio = mSAVFactC1.TipoCambio;
                                mComprobante.TipoCambioSpecified = mComprobante.TipoCambio > 1;

                                cTipoDoc = "FACTURA";
                                cTotalLetra = mSAVFactC1.TotalLetra;
                                cVendedor = mSAVFactC1.Vendedor;
                                cReferencia = mSAVFactC1.Referencia;
                                cComentario = mSAVFactC1.Comentario;
                                cCliente = mSAVFactC1.Cliente;

                                //usocfdi contado o credito
                                cUsoCFDI = mSAVFactC1.UsoCFDI;

                                mComprobante.Conceptos = mSAVFactC1.ListConceptos;
                                mComprobante.Impuestos.Traslados = mSAVFactC1.ListImpuestos;

                                // With FacturaDiariaDesglose on, concepts and taxes come from the
                                // detail table instead of the header lists.
                                if (mSAVParam.FacturaDiariaDesglose == true)
                                {
                                    mComprobante.Conceptos = mSAVFactC1D.LeeConceptos(TipFac, MiConeccion, MiConeccion2);

                                    lIVAP08 = mSAVFactC1D.ExisteIvaCero;

                                    mComprobante.Impuestos.Traslados = mSAVFactC1D.LeeImpuestos(TipFac, mSAVFactC1D.PorcIEPS01, mSAVFactC1D.PorcIEPS02, mSAVFactC1D.PorcIEPS03, mSAVFactC1D.PorcIEPS04, mSAVFactC1D.PorcIEPS05, mSAVFactC1D.SubTotalIva16, mSAVFactC1D.SubTotalIEPS01, mSAVFactC1D.SubTotalIEPS02, mSAVFactC1D.SubTotalIEPS03, mSAVFactC1D.SubTotalIEPS04, mSAVFactC1D.SubTotalIEPS05, lIVAP08, mSAVFactC1D.SubTotalIva8, MiConeccion);

                                    //Si la factura no tiene partidas se factura de modo tradicional
                                    if (!mSAVFactC1D.ExistePartida)
                                    {
                                        // A daily invoice with no detail lines falls back to the
                                        // header lists, so the desglose setting never produces an
                                        // empty concept list.
                                        mComprobante.Conceptos = mSAVFactC1.ListConceptos;
                                        mComprobante.Impuestos.Traslados = mSAVFactC1.ListImpuestos;
                                    }
                                }
                                else
                                {
                                    mComprobante.Conceptos = mSAVFactC1.ListConceptos;
                                    mComprobante.Impuestos.Traslados = mSAVFactC1.ListImpuestos;
                                }

                                // The header error is checked again because reading the header
                                // lists and detail can set it after the first check.
                                if (mSAVFactC1.Error != "")
                                {
                                    wr.WriteStr(Base + ".Error.savfactc1." + mSAVFactC1.Error, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVFactC1.Error; return false;
                                }

                                //--Datos para el ajuste de centavos
                                dNFTotImpTras = mSAVFactC1D.TotalSubtotal;
                                // The cent-adjustment totals always come from the detail reader,
                                // whether or not the breakdown was used; when LeeConceptos was not
                                // called, they hold whatever the reader starts with.
                                dNFTotImpTras02 = mSAVFactC1D.TotalDescuento;
                                dNFTotImpTras04 = mSAVFactC1D.TotalImpuestoTrasladado;

                                if (mSAVFactC1D.ErrorC != "" || mSAVFactC1D.ErrorI != "")
                                {
                                    wr.WriteStr(Base + ".Error Conceptos." + mSAVFactC1D.ErrorC, MiRuta);
                                    wr.WriteStr(Base + ".Error Impuestos." + mSAVFactC1D.ErrorI, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVFactC1D.ErrorC + "," + mSAVFactC1D.ErrorI; return false;
                                }

                                UUIDIvaTrasladado = mSAVFactC1D.TotalIVA;
                                UUIDIEPSTrasladado = mSAVFactC1D.TotalIEPS;
                                UUIDIvaRetenido = 0;
                                UUIDISRRetenido = 0;
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error savfactc1:" + mSAVFactC1.Error, MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = mSAVFactC1.Error; return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteStr(Base + ".Error al leer los datos generales de la Factura - SAVFactC1." + ex.Message, MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "Error al leer los datos generales de la Factura - SAVFactC1." + ex.Message; return false;
                        }

                        break;

                    case 4: //Notas de credito
                        try
                        {
                            // A credit note is emitted as type E. The note date drives both the
                            // Comprobante date and the file-name date parts.
                            mSAVNCred.LeeNCred(Serie, TipNC, MiConeccion, MiConeccion2);
                            if ((mSAVNCred.Error == ""))
                            {
                                mComprobante.TipoDeComprobante = "E";

                                cvcFechaFactura = mSAVNCred.FechaNCred.Year.ToString();

                                cvcFechaMes = mSAVNCred.FechaNCred.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = mSAVNCred.FechaNCred.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                //--Asigna la fecha de emisión
                                mComprobante.Fecha = mSAVNCred.FechaNCred.Subtract(new TimeSpan(0, 0, 0));    //--Datetime con fecha y hora de factura
                                mComprobante.CondicionesDePago = mSAVNCred.CondicionesDePago;
                                mComprobante.MetodoPago = mSAVNCred.MetododePago;
                                mComprobante.FormaPago = mSAVNCred.FormaDePago;
                                mComprobante.SubTotal = mSAVNCred.SubTotal;

                                if (mSAVNCred.Descuento > 0)
                                    mComprobante.Descuento = mSAVNCred.Descuento;
                                if (mSAVNCred.Descuento > 0)
                                    mComprobante.DescuentoSpecified = true;

                                mComprobante.Total = mSAVNCred.Total;

                                if (mSAVNCred.TotalImpuestosTrasladados > 0)
                                    mComprobante.Impuestos.TotalImpuestosTrasladados = mSAVNCred.TotalImpuestosTrasladados;
                                mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = mSAVNCred.TotalImpuestosTrasladadosSpecified;
                                if (mSAVNCred.TotalImpuestosRetencion > 0)
                                    mComprobante.Impuestos.TotalImpuestosRetenidos = mSAVNCred.TotalImpuestosRetencion;
                                mComprobante.Impuestos.TotalImpuestosRetenidosSpecified = mSAVNCred.TotalImpuestosRetencion > 0;

                                mComprobante.Moneda = mSAVNCred.Moneda;
                                mComprobante.TipoCambio = mSAVNCred.TipoCambio;
                                mComprobante.TipoCambioSpecified = mComprobante.TipoCambio > 1;

                                cTipoDoc = "NOTA DE CREDITO";
                                cTotalLetra = mSAVNCred.TotalLetra;
                                cVendedor = mSAVNCred.Vendedor;
                                cReferencia = mSAVNCred.Referencia;
                                cComentario = mSAVNCred.Comentario;
                                cCliente = mSAVNCred.Cliente;

                                //usocfdi 
                                cUsoCFDI = mSAVNCred.UsoCFDI;

                                lExisteClienteCodigoModelo = mSAVCliente.LeeCodigoModeloCliente(cCliente, MiConeccion);
                                if (lExisteClienteCodigoModelo)
                                    wr.WriteStr(Base + ".CodigoModelo: 1. Cliente: " + cCliente, MiRuta);

                                // Credit-note concepts and taxes are read like invoice ones, and
                                // retentions are read only when the note's header retention is
                                // positive.
                                mComprobante.Conceptos = mSAVNCredDet.LeeConceptos(Serie, TipNC, lExisteClienteCodigoModelo, MiConeccion, MiConeccion2);

                                lIVAP08 = mSAVNCredDet.ExisteIvaCero;

                                mComprobante.Impuestos.Traslados = mSAVNCredDet.LeeImpuestos(Serie, TipNC, mSAVNCredDet.PorcIEPS01, mSAVNCredDet.PorcIEPS02, mSAVNCredDet.PorcIEPS03, mSAVNCredDet.PorcIEPS04, mSAVNCredDet.PorcIEPS05, mSAVNCredDet.SubTotalIva16, mSAVNCredDet.SubTotalIEPS01, mSAVNCredDet.SubTotalIEPS02, mSAVNCredDet.SubTotalIEPS03, mSAVNCredDet.SubTotalIEPS04, mSAVNCredDet.SubTotalIEPS05, lIVAP08, mSAVNCredDet.SubTotalIva8, MiConeccion);

                                if (mSAVNCred.TotalImpuestosRetencion > 0)
                                    mComprobante.Impuestos.Retenciones = mSAVNCredDet.LeeImpuestosRet(Serie, TipNC, MiConeccion);

                                //--Datos para el ajuste de centavos
                                dNFTotImpTras = mSAVNCredDet.TotalSubtotal;
                                dNFTotImpTras02 = mSAVNCredDet.TotalDescuento;
                                dNFTotImpTras04 = mSAVNCredDet.TotalImpuestoTrasladado;
                                dNFTotImpTras08 = mSAVNCredDet.TotalImpuestoRetencion;
                                // The millar amount is subtracted in the cent-adjustment total
                                // and, if a millar rate exists, reported in the local-tax
                                // complement built after the switch.
                                dImpMillar = mSAVNCred.ImpMillar;

                                if (mSAVNCredDet.ErrorC != "" || mSAVNCredDet.ErrorI != "")
                                {
                                    wr.WriteStr(Base + ".Error. savncreddet.LeeConceptos." + mSAVNCredDet.ErrorC, MiRuta);
                                    wr.WriteStr(Base + ".Error. savncreddet.LeeImpuestos." + mSAVNCredDet.ErrorI, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVNCredDet.ErrorC + "," + mSAVNCredDet.ErrorI; return false;
                                }

                                // The IVA and ISR retentions of the note are passed to
                                // InsertaNCredCFD after stamping.
                                dFirmasDoctoImpRet = mSAVNCred.RetencionIva;
                                dFirmasDoctoImpVol = mSAVNCred.RetencionISR;

                                //--CFDI relacionados de la Nota de Crédito
                                try
                                {
                                    // When the note lists related invoices, their UUIDs go into
                                    // CfdiRelacionados. The relation type comes from the note's
                                    // TipoNCredito.
                                    if (mSAVNCredFac.ExisteUUIDRelacionado(Serie, TipNC, MiConeccion))
                                    {
                                        SAVNCredTipo mSAVNCredTipo = new SAVNCredTipo();
                                        mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                                        {
                                            TipoRelacion = mSAVNCredTipo.LeeNCredTipo(mSAVNCred.TipoNCredito, MiConeccion),
                                            CfdiRelacionado = mSAVNCredFac.LeeUUIDRelacionado(Serie, TipNC, MiConeccion)
                                        };
                                        // An error from LeeUUIDRelacionado returns false without
                                        // assigning Error. An exception in this block is only
                                        // logged, and the note continues without the relation.
                                        if (mSAVNCredFac.Error != "")
                                        {
                                            wr.WriteStr(Base + ".Error.LeeUUIDRelacionado:" + mSAVNCredFac.Error, MiRuta);
                                            MiConeccion.Close();
                                            MiConeccion.Dispose();
                                            MiConeccion2.Close();
                                            MiConeccion2.Dispose();
                                            return false;
                                        }
                                    }
                                }
                                catch (Exception Ex)
                                {
                                    wr.WriteStr(Base + ".Error.LeeUUIDRelacionado:" + Ex.Message, MiRuta);
                                }

                                // A substituted-note reference replaces any relation set above
                                // when it resolves to a UUID, because the later assignment
                                // overwrites CfdiRelacionados.
                                sFacturaSerieAnterior = mSAVNCred.SerieSustituye;
                                sNotaNoAnterior = mSAVNCred.NotaSustituye;

                                UUIDIvaTrasladado = mSAVNCredDet.TotalIVA;
                                UUIDIEPSTrasladado = mSAVNCredDet.TotalIEPS;
                                UUIDIvaRetenido = mSAVNCredDet.TotalIvaRetencion;
                                UUIDISRRetenido = mSAVNCredDet.TotalISRRetencion;
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error.LeeNCred:" + mSAVNCred.Error, MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = mSAVNCred.Error; return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteStr(Base + ".Error al leer los datos generales de la Nota de Crédito - SAVNCred." + ex.Message, MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "Error al leer los datos generales de la Nota de Crédito - SAVNCred." + ex.Message; return false;
                        }

                        break;

                    case 5: // Lee los datos generales de Devoluciones

                        try
                        {
                            // This key follows the same five-part layout as a counter sale, with
                            // the return number last; fewer parts end the run through the catch
                            // below.
                            string[] Linea = TipDev.Split('-'); //<sucursal>-<caja>-<corteD>-<corteT>-<devolucion>
                            cSucursal = Linea[0].ToString();
                            cCaja = Linea[1].ToString();
                            cCorteD = Linea[2].ToString();
                            cCorteT = Linea[3].ToString();
                            cDevolucion = Linea[4].ToString();

                            mSAVDevC.LeeDevC(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, MiConeccion, MiConeccion2);
                            if (mSAVDevC.Error == "")
                            {
                                mComprobante.TipoDeComprobante = "E";

                                // gg.FechaEmision is read, but the date parts for the file name
                                // come from the return date itself.
                                gg.LeeFechaEmision(MiConeccion);
                                cvcFechaFactura = mSAVDevC.FechaDevC.Year.ToString();

                                mComprobante.Fecha = mSAVDevC.FechaDevC.Subtract(new TimeSpan(0, 0, 0));
                                cvcFechaMes = mSAVDevC.FechaDevC.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = mSAVDevC.FechaDevC.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                mComprobante.CondicionesDePago = mSAVDevC.CondicionesDePago;
                                mComprobante.MetodoPago = mSAVDevC.MetodoDePago;
                                mComprobante.FormaPago = mSAVDevC.FormaDePago;
                                mComprobante.SubTotal = mSAVDevC.SubTotal;
                                // The discount is copied without setting DescuentoSpecified. The
                                // cent adjustment may still set that flag later from the detail
                                // discount.
                                mComprobante.Descuento = mSAVDevC.Descuento;
                                mComprobante.Total = mSAVDevC.Total;

                                if (mSAVDevC.TotalImpuestosTrasladados > 0)
                                    mComprobante.Impuestos.TotalImpuestosTrasladados = mSAVDevC.TotalImpuestosTrasladados;
                                mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = mSAVDevC.TotalImpuestosTrasladadosSpecified;

                                mComprobante.Moneda = mSAVDevC.Moneda;
                                mComprobante.TipoCambio = mSAVDevC.TipoCambio;
                                mComprobante.TipoCambioSpecified = mComprobante.TipoCambio > 1;

                                cTipoDoc = "DEVOLUCION";
                                cTotalLetra = mSAVDevC.TotalLetra;
                                cVendedor = mSAVDevC.Vendedor;
                                cReferencia = mSAVDevC.Referencia;
                                cComentario = mSAVDevC.Comentario;
                                cCliente = mSAVDevC.Cliente;

                                cUsoCFDI = mSAVDevC.UsoCFDI;

                                // The UUID of the original sale is kept so the return can be
                                // related to it with type 04 after the switch.
                                UUIDTipoDoc = mSAVDevC.VentaUUID;

                                lExisteClienteCodigoModelo = mSAVCliente.LeeCodigoModeloCliente(cCliente, MiConeccion);
                                if (lExisteClienteCodigoModelo)
                                    wr.WriteStr(Base + ".CodigoModelo: 1. Cliente: " + cCliente, MiRuta);

                                mComprobante.Conceptos = mSAVDevD.LeeConceptos(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, lExisteClienteCodigoModelo, MiConeccion, MiConeccion2);

                                lIVAP08 = mSAVDevD.ExisteIvaCero;

                                mComprobante.Impuestos.Traslados = mSAVDevD.LeeImpuestos(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, mSAVDevD.PorcIEPS01, mSAVDevD.PorcIEPS02, mSAVDevD.PorcIEPS03, mSAVDevD.PorcIEPS04, mSAVDevD.PorcIEPS05, mSAVDevD.SubTotalIva16, mSAVDevD.SubTotalIEPS01, mSAVDevD.SubTotalIEPS02, mSAVDevD.SubTotalIEPS03, mSAVDevD.SubTotalIEPS04, mSAVDevD.SubTotalIEPS05, lIVAP08, mSAVDevD.SubTotalIva8, MiConeccion);

                                //--Datos para el ajuste de centavos
                                dNFTotImpTras = mSAVDevD.TotalSubtotal;
                                dNFTotImpTras02 = mSAVDevD.TotalDescuento;
                                dNFTotImpTras04 = mSAVDevD.TotalImpuestoTrasladado;

                                if (mSAVDevD.ErrorC != "" || mSAVDevD.ErrorI != "")
                                {
                                    wr.WriteStr(Base + ".Error savdevd: " + mSAVDevD.ErrorC, MiRuta);
                                    wr.WriteStr(Base + ".Error savdevd: " + mSAVDevD.ErrorI, MiRuta);
                                    MiConeccion.Close();
                                    MiConeccion.Dispose();
                                    MiConeccion2.Close();
                                    MiConeccion2.Dispose();
                                    Error = mSAVDevD.ErrorC + "," + mSAVDevD.ErrorI; return false;
                                }

                                UUIDIvaTrasladado = mSAVDevD.TotalIVA;
                                UUIDIEPSTrasladado = mSAVDevD.TotalIEPS;
                                UUIDIvaRetenido = 0;
                                UUIDISRRetenido = 0;
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error savdevc: " + mSAVDevC.Error, MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                Error = mSAVDevC.Error; return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            wr.WriteStr(Base + ".Error al leer los datos generales de la Devolución - SAVDevC." + ex.Message, MiRuta);
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = "Error al leer los datos generales de la Devolución - SAVDevC." + ex.Message; return false;
                        }

                        break;
                    // Any type outside 1 to 5 ends here, after the series, license and certificate
                    // have already been read.
                    default:
                        wr.WriteStr(Base + ".No se capturó un Tipo Válido", MiRuta);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();
                        Error = "No se capturó un Tipo Válido"; return false;
                }
                #endregion

                //Ajuste de horas configurado en archivo
                AjusteFecha ajFecha = new AjusteFecha();
                // An hour offset read from the adjustment file shifts the emission date. int.Parse
                // throws on a non-integer value, and the outer catch then ends the run with that
                // message.
                if (ajFecha.ExisteAjusteFecha())
                {
                    ajFecha.LeeExisteAjusteFecha(Globales.ArchivoAjusteFecha);
                    mComprobante.Fecha = mComprobante.Fecha.AddHours(int.Parse(ajFecha.Horas));
                }

                //--Ajuste de centavos
                if (dNFTotImpTras > 0)
                {
                    wr.WriteStr(Base + ".Ajuste de Centavos.", MiRuta);
                    // The adjustment runs only when the detail subtotal is positive. It rebuilds
                    // the totals when the header subtotal, the header total or the transferred-tax
                    // total disagrees with the detail values, where the expected total is subtotal
                    // − discount + transferred − retained − millar.
                    if (mComprobante.SubTotal != dNFTotImpTras ||
                        mComprobante.Total != (dNFTotImpTras - dNFTotImpTras02 + dNFTotImpTras04 - dNFTotImpTras08 - dImpMillar) ||
                        mComprobante.Impuestos.TotalImpuestosTrasladados != dNFTotImpTras04)
                    {
                        // Each part is rounded to two decimals, away from zero on midpoint. For
                        // example, 100.004 becomes 100.00 and 16.005 becomes 16.01. The discount
                        // and transferred-tax flags are set only for positive amounts.
                        mComprobante.SubTotal = Math.Round(dNFTotImpTras, 2, MidpointRounding.AwayFromZero);
                        mComprobante.Descuento = Math.Round(dNFTotImpTras02, 2, MidpointRounding.AwayFromZero);
                        mComprobante.DescuentoSpecified = dNFTotImpTras02 > 0;
                        mComprobante.Impuestos.TotalImpuestosTrasladados = Math.Round(dNFTotImpTras04, 2, MidpointRounding.AwayFromZero);
                        mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = dNFTotImpTras04 > 0;
                        mComprobante.Total = dNFTotImpTras - dNFTotImpTras02 + dNFTotImpTras04 - dNFTotImpTras08 - dImpMillar;
                        // The final total is rebuilt from the rounded subtotal, discount and
                        // transferred tax, so it agrees with them to the cent. With 100.00, no
                        // discount and 16.01 transferred, the total is 116.01.
                        mComprobante.Total = Math.Round((mComprobante.SubTotal - mComprobante.Descuento) + mComprobante.Impuestos.TotalImpuestosTrasladados - dNFTotImpTras08 - dImpMillar, 2, MidpointRounding.AwayFromZero);
                    }
                }

                // Si existen partidas con tasa 0 se informa el total de impuestos trasladados en 0
                if (lIVAP08 && mComprobante.Impuestos.TotalImpuestosTrasladados == 0)
                {
                    // The value stays zero; what changes is the Specified flag, which marks the
                    // zero total as present whenever a zero-rate line exists.
                    mComprobante.Impuestos.TotalImpuestosTrasladados = 0;
                    mComprobante.Impuestos.TotalImpuestosTrasladadosSpecified = true;
                }

                wr.WriteStr(Base + ".Serie: " + mComprobante.Serie + ", Folio: " + mComprobante.Folio, MiRuta);
                wr.WriteStr(Base + ".Fecha documento: " + mComprobante.Fecha.ToString(), MiRuta);
                wr.WriteStr(Base + ".Monto documento: " + mComprobante.Total.ToString() + ", Moneda: " + mComprobante.Moneda, MiRuta);

                // The discount text uses the current culture's currency format after rounding to
                // four decimals; for example, 12.5 prints as "Total Desc.$12.50" under a peso
                // culture.
                if (mComprobante.Descuento > 0)
                    cTotalDescuento = "Total Desc." + Math.Round(mComprobante.Descuento, 4, MidpointRounding.AwayFromZero).ToString("C");

                // The prefix is added only when free items exist, so an empty list stays an empty
                // string for the PDF.
                if (cRegalos != "")
                    cRegalos = "Productos Sin Costo: " + cRegalos;

                // The amount in words is rebuilt from the final, possibly adjusted, total in
                // pesos. This replaces the text read with the document.
                cTotalLetra = mon.Convertir(mComprobante.Total.ToString(), true, "PESOS");

                #region Datos extra
                // Seven extra-data entries are filled in a fixed order: phones, document type,
                // amount in words, seller, reference and comment. ExtraSt advances after each one.
                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "Telefono";
                myExtra[ExtraSt].valor = cTelefono;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "Telefono1";
                myExtra[ExtraSt].valor = cTelefono1;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "TipoDocumento";
                myExtra[ExtraSt].valor = cTipoDoc;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "TotalLetra";
                myExtra[ExtraSt].valor = cTotalLetra;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "Vendedor";
                myExtra[ExtraSt].valor = cVendedor;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "Referencia";
                myExtra[ExtraSt].valor = cReferencia;
                ExtraSt++;

                myExtra[ExtraSt] = new ExtraType();
                myExtra[ExtraSt].atributo = "Comentario";
                myExtra[ExtraSt].valor = cComentario;
                ExtraSt++;
                #endregion

                #region Datos Receptor

                try
                {
                    // The client row supplies the receiver RFC, name, usage, address fields, type
                    // and classification, and later the addenda kind and contract.
                    mSAVCliente.LeeCliente(cCliente, MiConeccion);
                    if (mSAVCliente.Error == "")
                    {
                        mReceptor.Rfc = eo.QuitaEspaciosBlanco(mSAVCliente.RFC);
                        mReceptor.Nombre = eo.QuitaEspaciosBlanco(mSAVCliente.Nombre);
                        // A usage stored on the document wins; the client's own usage is used only
                        // when the document leaves it empty.
                        if (cUsoCFDI != "")
                            mReceptor.UsoCFDI = cUsoCFDI;
                        else
                            mReceptor.UsoCFDI = eo.QuitaEspaciosBlanco(mSAVCliente.UsoCFDI);

                        // The receiver address string takes the street and the exterior and
                        // interior numbers. The colonia, CP, city, state and country calls below
                        // discard their results.
                        cDomicilioReceptor = eo.QuitaEspaciosBlanco(mSAVCliente.Calle);
                        if (mSAVCliente.NumExterior != "")
                            cDomicilioReceptor += " " + eo.QuitaEspaciosBlanco(mSAVCliente.NumExterior);
                        if (mSAVCliente.NumInterior != "")
                            cDomicilioReceptor += ", " + eo.QuitaEspaciosBlanco(mSAVCliente.NumInterior);
                        if (mSAVCliente.Colonia != "") eo.QuitaEspaciosBlanco(mSAVCliente.Colonia);
                        eo.QuitaEspaciosBlanco(mSAVCliente.CP);
                        eo.QuitaEspaciosBlanco(mSAVCliente.Ciudad);

                        eo.QuitaEspaciosBlanco(mSAVCliente.Estado);
                        eo.QuitaEspaciosBlanco(mSAVCliente.Pais);

                        cTipoCliente = mSAVCliente.TipoCliente;
                        cClasificacionCliente = mSAVCliente.ClasificacionCliente;

                        // A foreign-trade invoice puts the receiver country into ResidenciaFiscal
                        // and its tax id into NumRegIdTrib. It also replaces the usage with P01.
                        if (cResidenciaFiscal != "")
                        {
                            mReceptor.ResidenciaFiscal = cResidenciaFiscal;
                            mReceptor.UsoCFDI = "P01";
                            mReceptor.NumRegIdTrib = cNumRegIdTrib;
                        }

                        wr.WriteStr(Base + ".RFC Réceptor: " + mReceptor.Rfc, MiRuta);
                    }
                    else
                    {
                        wr.WriteStr("Error.savcliente.LeeCliente." + mSAVCliente.Error, MiRuta);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();
                        Error = mSAVCliente.Error; return false;
                    }
                }
                catch (Exception ex)
                {
                    wr.WriteStr(Base + ".Error. Error al Leer Los datos del Receptor." + ex.Message, MiRuta);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    return false;
                }

                #endregion

                #region Capturista
                //--Lee capturista
                mSAVUsuario.LeeUsuario(userid, MiConeccion);
                // The user's capturist name is stored with the CFD row. An unknown user stops the
                // run before anything is signed.
                if (mSAVUsuario.Error == "")
                {
                    cCapturo = mSAVUsuario.Capturo;
                }
                else
                {
                    wr.WriteStr(Base + ".Error. savusuario.LeeUsuario." + mSAVUsuario.Error, MiRuta);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    MiConeccion2.Close();
                    MiConeccion2.Dispose();
                    Error = mSAVUsuario.Error; return false;
                }
                #endregion

                #region Factura sustituta y pago anticipado

                // Each relation found here replaces CfdiRelacionados rather than adding to it.
                // When several apply, the one assigned last survives: substitution, then advance
                // payment, then the advance list from SAVFactCA.
                if (p == 1)
                {
                    if (sFacturaSerieAnterior != "" && sFacturaNoAnterior != "")
                    {
                        // LeeRelacionesFactura looks up the substituted invoice and leaves its
                        // UUID in UUIDRelacionado. An empty result adds no relation.
                        mSAVFactC.LeeRelacionesFactura(mSAVFactC.SerieSustituye, mSAVFactC.NumFacSustituye, MiConeccion, MiConeccion2);
                        if (mSAVFactC.UUIDRelacionado != "")
                        {
                            mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                            {
                                TipoRelacion = "04",
                                CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>() {
                                            new ComprobanteCfdiRelacionadosCfdiRelacionado() {
                                                UUID = mSAVFactC.UUIDRelacionado }
                                        }
                            };
                        }
                    }
                    // The advance-payment lookup reuses UUIDRelacionado, so it overwrites the
                    // value from the substitution lookup.
                    if (sFacturaSerieAnterior2 != "" && sFacturaNoAnterior2 != "")
                    {
                        mSAVFactC.LeeRelacionesFactura(mSAVFactC.SerieAnticipo, mSAVFactC.NumFacAnticipo, MiConeccion, MiConeccion2);
                        if (mSAVFactC.UUIDRelacionado != "")
                        {
                            //--Hay notas relacionadas
                            mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                            {
                                TipoRelacion = "07",
                                CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>() {
                                            new ComprobanteCfdiRelacionadosCfdiRelacionado() {
                                                UUID = mSAVFactC.UUIDRelacionado }
                                        }
                            };
                        }
                    }

                    //--Si la factura tiene anticipos registrados se relaciona con su UUID respectivo
                    dbSAV.SAVFactCA mSAVFactCA = new dbSAV.SAVFactCA();
                    // When advance rows exist for this invoice, all their UUIDs are related with
                    // type 07 in one list.
                    if (mSAVFactCA.LeeFactCA(Serie, TipFac, MiConeccion))
                    {
                        mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                        {
                            TipoRelacion = "07",
                            CfdiRelacionado = mSAVFactCA.LeeUUIDFactCA(Serie, TipFac, MiConeccion)
                        };
                    }

                    #region Asigna el complemento para los impuestos locales
                    // The local-tax complement is added only when both the header millar amount
                    // and the detail millar rate are positive.
                    if (mSAVFactC.ImpMillar > 0 && mSAVFactD.LeeTasaMillar(Serie, TipFac, MiConeccion) > 0)
                    {
                        impLocales.version = "1.0";
                        impLocales.TotaldeRetenciones = Math.Round(mSAVFactC.ImpMillar, 2, MidpointRounding.AwayFromZero);
                        Scisa.eFact.SDK3.CFDI.ImpuestosLocalesRetencionesLocales impLocalesRet = new Scisa.eFact.SDK3.CFDI.ImpuestosLocalesRetencionesLocales();
                        // The rate is formatted with at most two decimals. For example, 5 gives
                        // "Retención 5% millar" and 2.50 gives "Retención 2.5% millar".
                        impLocalesRet.ImpLocRetenido = "Retención " + String.Format("{0:0.##}", mSAVFactD.LeeTasaMillar(Serie, TipFac, MiConeccion)) + "% millar";
                        impLocalesRet.Importe = Math.Round(mSAVFactC.ImpMillar, 2, MidpointRounding.AwayFromZero);
                        impLocalesRet.TasadeRetencion = mSAVFactD.LeeTasaMillar(Serie, TipFac, MiConeccion);

                        impLocales.RetencionesLocales = impLocalesRet;
                        mComprobante.AgregarComplementoImpuestosLocal(impLocales);
                    }
                    #endregion
                }
                #endregion

                #region Nota de crédito sustituta
                // Credit notes get the same substitution relation and local-tax complement as
                // invoices. The relation built here replaces any related-invoice list set while
                // reading the note.
                if (p == 4)
                {
                    if (sFacturaSerieAnterior != "" && sNotaNoAnterior != "")
                    {
                        mSAVNCred.LeeRelacionesNota(mSAVNCred.SerieSustituye, mSAVNCred.NotaSustituye, MiConeccion, MiConeccion2);
                        if (mSAVNCred.UUIDRelacionado != "")
                        {
                            mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                            {
                                TipoRelacion = "04",
                                CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>() {
                                        new ComprobanteCfdiRelacionadosCfdiRelacionado() {
                                            UUID = mSAVNCred.UUIDRelacionado }
                                    }
                            };
                        }
                    }
                    //--Complemento de impuestos locales
                    if (mSAVNCred.ImpMillar > 0 && mSAVNCredDet.LeeTasaMillar(Serie, TipNC, MiConeccion) > 0)
                    {
                        impLocales.version = "1.0";
                        impLocales.TotaldeRetenciones = Math.Round(mSAVNCred.ImpMillar, 2, MidpointRounding.AwayFromZero);
                        Scisa.eFact.SDK3.CFDI.ImpuestosLocalesRetencionesLocales impLocalesRet = new Scisa.eFact.SDK3.CFDI.ImpuestosLocalesRetencionesLocales();
                        impLocalesRet.ImpLocRetenido = "Retención " + String.Format("{0:0.##}", mSAVNCredDet.LeeTasaMillar(Serie, TipNC, MiConeccion)) + "% millar";
                        impLocalesRet.Importe = Math.Round(mSAVNCred.ImpMillar, 2, MidpointRounding.AwayFromZero);
                        impLocalesRet.TasadeRetencion = mSAVNCredDet.LeeTasaMillar(Serie, TipNC, MiConeccion);

                        impLocales.RetencionesLocales = impLocalesRet;
                        mComprobante.AgregarComplementoImpuestosLocal(impLocales);
                    }
                }
                #endregion

                #region Genera el CFDI relacionado para Devoluciones
                // A return is related with type 04 to the UUID of the original sale when that UUID
                // is known.
                if (p == 5)
                {
                    if (UUIDTipoDoc != "")
                    {
                        mComprobante.CfdiRelacionados = new Scisa.eFact.SDK3.CFDI.ComprobanteCfdiRelacionados()
                        {
                            TipoRelacion = "04",
                            CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>() {
                                new ComprobanteCfdiRelacionadosCfdiRelacionado() {
                                    UUID = UUIDTipoDoc }
                            }
                        };
                    }
                }
                #endregion

                // Emisor and Receptor are attached only now, after all the reads that fill them
                // have succeeded.
                mComprobante.Emisor = mEmisor;
                mComprobante.Receptor = mReceptor;

                //Crear la carpeta con periodo Año-Mes
                if (mSAVParam.DirectorioFacElectronicaAgeMes)
                {
                    // The year-month subfolder is added when enabled, for example "...\YYYY-MM\",
                    // and created if missing. All later files for this document go there.
                    DirectorioFactElectronica = DirectorioFactElectronica + cvcFechaFactura.ToString() + "-" + cvcFechaMes.ToString() + "\\";
                    if (!System.IO.Directory.Exists(DirectorioFactElectronica))
                    {
                        System.IO.Directory.CreateDirectory(DirectorioFactElectronica);
                    }
                }

                // The addenda is cleared so that the signed and stamped XML carries none; any
                // client addenda is inserted into the stamped XML afterwards.
                mComprobante.Addenda = null;
                //Lee los datos de la tabla CFD
                switch (p)
                {
                    case 1:
                        mSAVFactCFD.LeeFactCFD(Serie, TipFac, MiConeccion);
                        break;
                    case 2:
                        mSAVFactCFD.LeeVtaCFD(cSucursal, cCaja, cCorteD, cCorteT, cVenta, MiConeccion);
                        break;
                    case 3:
                        mSAVFactCFD.LeeFactC1CFD(TipFac, MiConeccion);
                        break;
                    case 4:
                        mSAVFactCFD.LeeNCredCFD(Serie, TipNC, MiConeccion);
                        break;
                    case 5:
                        mSAVFactCFD.LeeDevCFD(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, MiConeccion);
                        break;
                }

                // A CFD table read error is only logged. The folio then falls back to the series
                // folio below.
                if (mSAVFactCFD.Error != "")
                {
                    wr.WriteStr(Base + ".Error. Leer Tabla CFD" + mSAVFactCFD.Error, MiRuta);
                }

                // A folio already stored in the CFD table takes precedence; otherwise the series
                // folio is used. Either way it is zero-padded to six digits, for example 123
                // becomes "000123".
                if (mSAVFactCFD.ExisteFolio)
                {
                    if (mSAVFactCFD.FolioC != "")
                        ccFolioFactura = mSAVFactCFD.FolioC.PadLeft(6, '0');
                    else
                        ccFolioFactura = iFolio.ToString().PadLeft(6, '0');
                }
                else
                    ccFolioFactura = iFolio.ToString().PadLeft(6, '0');

                // File names follow RFC_PREFIX_SeriesFolio_YYYYMMDD with one prefix per type. For
                // example, series A and folio 000123 give RFC_FAC_A000123_ followed by the date
                // digits.
                switch (p)
                {
                    case 1:
                        cNombreArchivo = mEmisor.Rfc + "_FAC_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        break;
                    case 2:
                        cNombreArchivo = mEmisor.Rfc + "_VTA_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        break;
                    case 3:
                        cNombreArchivo = mEmisor.Rfc + "_FACGV_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        // Daily invoices default to _FACGV_, and Egreso daily invoices switch to
                        // _FACGD_.
                        if (mSAVFactC1.Tipo == "Egreso")
                        {
                            cNombreArchivo = mEmisor.Rfc + "_FACGD_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        }
                        break;
                    case 4:
                        cNombreArchivo = mEmisor.Rfc + "_NCRED_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        break;
                    case 5:
                        cNombreArchivo = mEmisor.Rfc + "_DEV_" + ccSerieFac + ccFolioFactura + "_" + cvcFechaFactura + cvcFechaMes + cvcFechaDia;
                        break;
                }

                #region Genera Sello y timbra el comprobante

                // Signing and stamping run only while the invoice header object holds no UUID.
                // Otherwise the XML already on disk under the computed file name is read instead.
                if (mSAVFactC.UUID == "")
                {
                    try
                    {
                        wr.WriteStr(Base + ".Firmado del Comprobante", MiRuta);

                        // The PAC timeout and the test-mode switch are static SDK settings, so
                        // they are set on eFact itself before each run.
                        eFact.PACTimeout = 99999999;
                        if (PACModoPrueba)
                        {
                            eFact.TestMode = true;
                            VersionCFDI = "3300"; //Modo Prueba
                        }
                        else
                        {
                            eFact.TestMode = false;
                        }

                        //	Realiza el sellado del comprobante en forma local
                        mComprobanteFinal = Scisa.eFact.SDK3.eFact.FirmarComprobante(mLicencia, mCertificadoSelloDigital, mComprobante);

                        // The signed XML text is kept in cXml, and the signed file is written
                        // under the final name before stamping. This gives the file on disk the
                        // signed content even if stamping then throws.
                        cXml = mComprobanteFinal.Serialize(false);

                        wr.WriteStr(Base + ".Guarda Comprobante Firma.", MiRuta);

                        mComprobanteFinal.GuardarArchivo(DirectorioFactElectronica + cNombreArchivo + ".xml", false);

                        wr.WriteStr(Base + ".Timbrado del Comprobante.", MiRuta);
                        //Realiza el timbrado del comprobante en forma remota
                        Comprobante mCfdiTest = Scisa.eFact.SDK3.eFact.TimbrarComprobante(mLicencia, mComprobanteFinal);

                        wr.WriteStr(Base + ".Resultado Timbre del Comprobante.", MiRuta);
                        // The stamped document replaces cXml and the signed file. A Temp copy is
                        // also written for the description replacement and the PDF step.
                        cXml = mCfdiTest.Serialize(false);

                        wr.WriteStr(Base + ".Guarda Comprobante Timbre.", MiRuta);
                        mCfdiTest.GuardarArchivo(DirectorioFactElectronica + cNombreArchivo + ".xml", false);
                        mCfdiTest.GuardarArchivo(DirectorioFactElectronica + cNombreArchivo + "Temp.xml", false);

                        // ReemplazaDescripcion is given only the Temp file path; the main .xml
                        // file is not passed to it.
                        switch (p)
                        {
                            case 1:
                                mSAVFactD.ReemplazaDescripcion(Serie, TipFac, DirectorioFactElectronica + cNombreArchivo + "Temp.xml", MiConeccion, MiConeccion2);
                                break;
                            case 2:
                                mSAVVtaD.ReemplazaDescripcion(cSucursal, cCaja, cCorteD, cCorteT, cVenta, DirectorioFactElectronica + cNombreArchivo + "Temp.xml", MiConeccion);
                                break;
                            case 3:
                                mSAVFactC1.ReemplazaDescripcion(TipFac, DirectorioFactElectronica + cNombreArchivo + "Temp.xml", MiConeccion);
                                break;
                            case 4:
                                mSAVNCredDet.ReemplazaDescripcion(Serie, TipNC, DirectorioFactElectronica + cNombreArchivo + "Temp.xml", MiConeccion);
                                break;
                            case 5:
                                mSAVDevD.ReemplazaDescripcion(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, DirectorioFactElectronica + cNombreArchivo + "Temp.xml", MiConeccion);
                                break;
                        }

                        // Seal, certificate numbers, stamp date, UUID and original chain are read
                        // back from the saved stamped file. The date parts are recomputed from its
                        // emission date, so the stored row matches the XML.
                        dXml.LeeXml(DirectorioFactElectronica + cNombreArchivo + ".xml");

                        // DateTime.Parse uses the current culture. A parse failure falls into the
                        // stamping catch below.
                        FecToGen = DateTime.Parse(dXml.FechaEmision);
                        cSello = dXml.Sello;
                        cNoCertificado = dXml.noCertificado;
                        cFechaTimbrado = dXml.FechaTimbrado;
                        cUUID = dXml.UUID;
                        cNoCertificadoSAT = dXml.noCertificadoSAT;
                        cSelloSAT = dXml.selloSAT;
                        cCadenaOriginal = dXml.CadenaOriginal;
                        cvcFechaFactura = FecToGen.Year.ToString();
                        cvcFechaMes = FecToGen.Month.ToString();
                        if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                        cvcFechaDia = FecToGen.Day.ToString();
                        if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                        if (iCFDIFormatoPDF == 1)
                        {
                            // The last eight characters of the issuer seal go to the PDF and the
                            // QR image. A seal shorter than eight characters would make Substring
                            // throw and fall into the stamping catch.
                            printpdf.ConstruirPdf(Serie + iFolioFactura.ToString(), DirectorioFactElectronica, cNombreArchivo,
                                mEmisor.Rfc, mReceptor.Rfc, mComprobante.Total, p, cArchivoXsl, cUUID, cTipoDoc,
                                cTotalLetra, cVendedor, cReferencia, cComentario, cTelefono, cTelefono1, CFDDirectorioAPI, cRegalos,
                                cCliente, Base, cTotalDescuento, cOrdCompra, cTipoCliente, cClasificacionCliente, cSello.Substring(cSello.Length - 8, 8), false);

                            if (printpdf.Error != "")
                                wr.WriteStr(Base + ".Error printpdf: " + printpdf.Error, MiRuta);
                        }
                        else
                        {
                            // Without a PDF, the Temp file is no longer needed and is deleted.
                            File.Delete(DirectorioFactElectronica + cNombreArchivo + "Temp.xml");
                        }

                        // The QR image is written to UUID.jpg in the output folder and also
                        // converted to JPEG bytes for the CFD row.
                        imgCodigo = especialespdf.GeneraCBBJPEGv3(mEmisor.Rfc, mReceptor.Rfc, (double)mComprobante.Total, cUUID, Path.Combine(DirectorioFactElectronica, cUUID + ".jpg"), cSello.Substring(cSello.Length - 8, 8));
                        byte_imgCodigo = especialespdf.imageToByteArrayjpeg(imgCodigo);

                        if (p == 4)
                        {
                            wr.WriteStr(Base + ".Nota de Crédito generada: " + ccSerieFac + "-" + ccFolioFactura, MiRuta);
                        }
                        else if (p == 5)
                        {
                            wr.WriteStr(Base + ".Devolución generada: " + ccSerieFac + "-" + ccFolioFactura, MiRuta);
                        }
                        else
                        {
                            wr.WriteStr(Base + ".Factura generada: " + ccSerieFac + "-" + ccFolioFactura, MiRuta);
                        }

                        // Each type stores the stamped data in its CFD table and marks its source
                        // document with the series, folio, version and, for types 1, 3 and 4, the
                        // UUID. Errors here are logged but do not change the result.
                        switch (p)
                        {
                            case 1:
                                mSAVFactCFD.InsertaFactCFD(Serie, TipFac, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                    mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                    cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                    UUIDIvaRetenido, UUIDISRRetenido, UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                    cTotalLetra, MiConeccion);
                                if (mSAVFactCFD.Error != "")
                                    wr.WriteStr(Base + ".Error al insertar información en SAVFactCFD." + mSAVFactCFD.Error, MiRuta);
                                mSAVFactC.ActualizaFactura(Serie, TipFac, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, MiConeccion);
                                if (mSAVFactC.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar la Factura." + mSAVFactC.Error, MiRuta);

                                break;
                            case 2:
                                mSAVFactCFD.InsertaVtaCFD(cSucursal, cCaja, cCorteD, cCorteT, cVenta, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                    mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                    cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                    UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                    cTotalLetra, MiConeccion);
                                if (mSAVFactCFD.Error != "")
                                    wr.WriteStr(Base + ".Error al insertar información en SAVVtaC." + mSAVFactCFD.Error, MiRuta);
                                mSAVVtaC.ActualizaVtaC(cSucursal, cCaja, cCorteD, cCorteT, cVenta, ccSerieFac, iFolio.ToString(), VersionCFDI, MiConeccion);
                                if (mSAVVtaC.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar la Factura." + mSAVVtaC.Error, MiRuta);
                                break;
                            case 3:
                                mSAVFactCFD.InsertaFactC1CFD(TipFac, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                    mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                    cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                    UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                    cTotalLetra, MiConeccion);
                                if (mSAVFactCFD.Error != "")
                                    wr.WriteStr(Base + ".Error al insertar información en SAVFactC1." + mSAVFactCFD.Error, MiRuta);
                                // The daily-invoice update also receives the total read back from
                                // the stamped XML.
                                mSAVFactC1.ActualizaFactC1(TipFac, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, dXml.Total, MiConeccion);
                                if (mSAVFactC1.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar la Factura." + mSAVFactC1.Error, MiRuta);

                                break;
                            case 4:
                                mSAVFactCFD.InsertaNCredCFD(Serie, TipNC, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                    mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                    cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                    dFirmasDoctoImpRet, dFirmasDoctoImpVol, UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                    MiConeccion);
                                if (mSAVFactCFD.Error != "")
                                    wr.WriteStr(Base + ".Error al insertar información en SAVNCredCFD." + mSAVFactCFD.Error, MiRuta);

                                mSAVNCred.ActualizaNCred(Serie, TipNC, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, MiConeccion);
                                if (mSAVNCred.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar la Nota de Crédito." + mSAVNCred.Error, MiRuta);

                                break;
                            case 5:
                                mSAVFactCFD.InsertaDevCFD(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                    mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                    cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                    UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                    MiConeccion);
                                if (mSAVFactCFD.Error != "")
                                    wr.WriteStr(Base + ".Error al insertar información en SAVDevCFD." + mSAVFactCFD.Error, MiRuta);

                                mSAVDevC.ActualizaDevC(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, ccSerieFac, iFolio.ToString(), VersionCFDI, MiConeccion);
                                if (mSAVDevC.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar la Devolución." + mSAVDevC.Error, MiRuta);
                                break;
                        }

                        //Actualiza el consecutivo de las series
                        mSAVFactSerie.ActualizaFactSerie(Serie, iFolio.ToString(), iCFDIFoliador, MiConeccion);
                        // The series counter is advanced with the folio just used and the foliador
                        // mode read from the series. A failure is only logged.
                        if (mSAVFactSerie.Error != "")
                            wr.WriteStr(Base + ".Error al actualizar las Series." + mSAVFactSerie.Error, MiRuta);

                        wr.WriteStr(Base + ".Se ha generado el Sello de forma correcta", MiRuta);
                        wr.WriteStr("", MiRuta);
                    }
                    catch (Exception Ex)
                    {
                        wr.WriteStr(Base + ".Error al timbrar:" + Ex.Message, MiRuta);
                        // A message containing "Codigo=003" is handled as a document that was
                        // already stamped. The stamped version is recovered and recorded instead
                        // of failing.
                        if (Ex.Message.Contains("Codigo=003"))
                        {
                            #region Recupera los datos del CFDI
                            try
                            {
                                // Both connections are closed and reopened before the recovery
                                // work runs its database calls.
                                MiConeccion.Close();
                                MiConeccion2.Close();
                                MiConeccion.Open();
                                MiConeccion2.Open();

                                wr.WriteStr(Base + ".Documento repetido ya timbrado.", MiRuta);

                                // Recovery asks the SDK for the stamped version of the signed
                                // Comprobante. That version is then saved and read back exactly as
                                // in the normal path.
                                Comprobante mComprobanteRepetido = eFact.CFDIRecoveryComprobante(mLicencia, mComprobanteFinal);
                                mComprobanteRepetido.GuardarArchivo(DirectorioFactElectronica + cNombreArchivo + ".xml", false);
                                cXml = mComprobanteRepetido.Serialize(false);
                                dXml.LeeXml(DirectorioFactElectronica + cNombreArchivo + ".xml");
                                FecToGen = DateTime.Parse(dXml.FechaEmision);
                                cSello = dXml.Sello;
                                cNoCertificado = dXml.noCertificado;
                                cFechaTimbrado = dXml.FechaTimbrado;
                                cUUID = dXml.UUID;
                                cNoCertificadoSAT = dXml.noCertificadoSAT;
                                cSelloSAT = dXml.selloSAT;
                                cCadenaOriginal = dXml.CadenaOriginal;
                                cvcFechaFactura = FecToGen.Year.ToString();
                                cvcFechaMes = FecToGen.Month.ToString();
                                if (cvcFechaMes.Length == 1) cvcFechaMes = "0" + cvcFechaMes;
                                cvcFechaDia = FecToGen.Day.ToString();
                                if (cvcFechaDia.Length == 1) cvcFechaDia = "0" + cvcFechaDia;

                                imgCodigo = especialespdf.GeneraCBBJPEGv3(mEmisor.Rfc, mReceptor.Rfc, (double)mComprobante.Total, cUUID, Path.Combine(DirectorioFactElectronica, cUUID + ".jpg"), cSello.Substring(cSello.Length - 8, 8));
                                byte_imgCodigo = especialespdf.imageToByteArrayjpeg(imgCodigo);

                                if (p == 4)
                                {
                                    wr.WriteStr(Base + ".Nota de Crédito repetido generada: " + dXml.Serie + "-" + dXml.Factura, MiRuta);
                                }
                                else if (p == 5)
                                {
                                    wr.WriteStr(Base + ".Devolución repetido generada: " + dXml.Serie + "-" + dXml.Factura, MiRuta);
                                }
                                else
                                {
                                    wr.WriteStr(Base + ".Factura repetido generada: " + dXml.Serie + "-" + dXml.Factura, MiRuta);
                                }

                                switch (p)
                                {
                                    case 1:
                                        // For invoices, the recovered row takes its series and
                                        // folio from the recovered XML and passes both retention
                                        // values. The other types keep the series folio.
                                        mSAVFactCFD.InsertaFactCFD(Serie, TipFac, dXml.Serie, dXml.Factura, cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                            mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                            cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                            dFirmasDoctoImpRet, dFirmasDoctoImpVol, UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                            cTotalLetra, MiConeccion);
                                        if (mSAVFactCFD.Error != "")
                                            wr.WriteStr(Base + ".Error al insertar información en repetido SAVFactCFD." + mSAVFactCFD.Error, MiRuta);
                                        mSAVFactC.ActualizaFactura(Serie, TipFac, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, MiConeccion);
                                        if (mSAVFactC.Error != "")
                                            wr.WriteStr(Base + ".Error al actualizar la Factura repetido." + mSAVFactC.Error, MiRuta);
                                        break;
                                    case 2:
                                        mSAVFactCFD.InsertaVtaCFD(cSucursal, cCaja, cCorteD, cCorteT, cVenta, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                            mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                            cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                            UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                            cTotalLetra, MiConeccion);
                                        if (mSAVFactCFD.Error != "")
                                            wr.WriteStr(Base + ".Error al insertar información en repetido SAVVtaCFD." + mSAVFactCFD.Error, MiRuta);
                                        mSAVVtaC.ActualizaVtaC(cSucursal, cCaja, cCorteD, cCorteT, cVenta, ccSerieFac, iFolio.ToString(), VersionCFDI, MiConeccion);
                                        if (mSAVVtaC.Error != "")
                                            wr.WriteStr(Base + ".Error al actualizar la Factura repetido." + mSAVVtaC.Error, MiRuta);
                                        break;
                                    case 3:
                                        mSAVFactCFD.InsertaFactC1CFD(TipFac, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                            mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                            cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                            UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                            cTotalLetra, MiConeccion);
                                        if (mSAVFactCFD.Error != "")
                                            wr.WriteStr(Base + ".Error al insertar información en repetido SAVFactC1CFD." + mSAVFactCFD.Error, MiRuta);
                                        mSAVFactC1.ActualizaFactC1(TipFac, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, dXml.Total, MiConeccion);
                                        if (mSAVFactC1.Error != "")
                                            wr.WriteStr(Base + ".Error al actualizar la Factura repetido." + mSAVFactC1.Error, MiRuta);
                                        break;
                                    case 4:
                                        mSAVFactCFD.InsertaNCredCFD(Serie, TipNC, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                            mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                            cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                            dFirmasDoctoImpRet, dFirmasDoctoImpVol, UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                            MiConeccion);
                                        if (mSAVFactCFD.Error != "")
                                            wr.WriteStr(Base + ".Error al insertar información en repetido SAVNCredCFD." + mSAVFactCFD.Error, MiRuta);

                                        mSAVNCred.ActualizaNCred(Serie, TipNC, ccSerieFac, iFolio.ToString(), VersionCFDI, cUUID, MiConeccion);
                                        if (mSAVNCred.Error != "")
                                            wr.WriteStr(Base + ".Error al actualizar la Nota de Crédito repetido." + mSAVNCred.Error, MiRuta);
                                        break;
                                    case 5:
                                        mSAVFactCFD.InsertaDevCFD(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, ccSerieFac, iFolio.ToString(), cSello, cXml, cCadenaOriginal, cNoCertificado, cCapturo,
                                            mComprobante.Fecha, mComprobante.Total, UUIDIvaTrasladado, cUUID, cFechaTimbrado, cNoCertificadoSAT, cSelloSAT, cExtra,
                                            cvcFechaFactura, cvcFechaMes, cvcFechaDia, cNombreArchivo, byte_imgCodigo, 0,
                                            UUIDIEPSTrasladado, (mComprobante.SubTotal - mComprobante.Descuento),
                                            MiConeccion);
                                        if (mSAVFactCFD.Error != "")
                                            wr.WriteStr(Base + ".Error al insertar información en repetido SAVDevCFD." + mSAVFactCFD.Error, MiRuta);
                                        mSAVDevC.ActualizaDevC(cSucursal, cCaja, cCorteD, cCorteT, cDevolucion, ccSerieFac, iFolio.ToString(), VersionCFDI, MiConeccion);
                                        if (mSAVDevC.Error != "")
                                            wr.WriteStr(Base + ".Error al actualizar la Devolución repetido." + mSAVDevC.Error, MiRuta);
                                        break;
                                }

                                //Actualiza el consecutivo de las series
                                mSAVFactSerie.ActualizaFactSerie(Serie, iFolio.ToString(), iCFDIFoliador, MiConeccion);
                                if (mSAVFactSerie.Error != "")
                                    wr.WriteStr(Base + ".Error al actualizar las Series repetido." + mSAVFactSerie.Error, MiRuta);

                                wr.WriteStr(Base + ".Se ha generado el Sello repetido de forma correcta", MiRuta);
                                wr.WriteStr("", MiRuta);

                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                // A recovered document counts as success, so the method returns
                                // true without running the addenda or FTP steps.
                                return true;
                            }
                            catch (Exception Ex2)
                            {
                                wr.WriteStr(Base + ".Error:" + Ex2.ToString(), MiRuta);
                                MiConeccion.Close();
                                MiConeccion.Dispose();
                                MiConeccion2.Close();
                                MiConeccion2.Dispose();
                                return false;
                            }
                            #endregion
                        }

                        //revisamos la base de datos para ver el error tambien
                        ErroresSAT myERR = new ErroresSAT();
                        // The error text is looked up in the SAT error table together with the XML
                        // path. A readable SAT message, when found, becomes the caller's Error.
                        myERR.LeeError(Base, Ex.Message, DirectorioFactElectronica + cNombreArchivo + ".xml", MiConeccion);
                        if (myERR.Error != "")
                        {
                            wr.WriteStr(Base + ".Error, erroressat.LeeError." + myERR.Error, MiRuta);
                        }

                        if (myERR.ErrorSAT != "")
                        {
                            MiConeccion.Close();
                            MiConeccion.Dispose();
                            MiConeccion2.Close();
                            MiConeccion2.Dispose();
                            Error = Environment.NewLine + "Error:" + myERR.ErrorSAT;

                            // With ErrorOtros set, the verification details starting at
                            // "ErroresVerificacion=" are appended. If that marker is absent,
                            // IndexOf returns -1 and Substring throws, and the outer catch then
                            // sets Error to that exception's message.
                            if (myERR.ErrorOtros)
                                Error = Error + Environment.NewLine + Ex.Message.Substring(Ex.Message.IndexOf("ErroresVerificacion="));

                            return false;
                        }
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        MiConeccion2.Close();
                        MiConeccion2.Dispose();

                        // Unknown stamping errors return the full exception text, stack trace
                        // included, prefixed by a new line.
                        Error = Environment.NewLine + "Error:" + Ex.ToString();

                        return false;
                    }
                }
                else  //Existe información del UUID y solo se carga el archivo
                {
                    // When a UUID already exists, the XML on disk is taken as the document and
                    // only the addenda and FTP steps run.
                    cXml = System.IO.File.ReadAllText(DirectorioFactElectronica + cNombreArchivo + ".xml");
                }

                #endregion

                #region Colocar Addenda

                // int.Parse throws on a non-numeric addenda value, which the outer catch turns
                // into a failed run. Any positive value is logged before the addenda step.
                if ((int.Parse(mSAVCliente.Addenda)) > 0)
                    wr.WriteStr("Crea Addenda - TipoDocumento:" + p.ToString() + ". TipoAddenda:" + mSAVCliente.Addenda, MiRuta);

                GeneraAddendas GenAdd = new GeneraAddendas();
                Addendas1 = new Addendas();

                try
                {
                    // Everything from the last <cfdi:Addenda> up to the closing Comprobante tag is
                    // cut out. For example, "...<cfdi:Addenda>X</cfdi:Addenda></cfdi:Comprobante>"
                    // becomes "...</cfdi:Comprobante>". If the tag is missing, the index is -1,
                    // IndexOf throws, and the empty catch leaves the file unchanged.
                    int posAddenda = cXml.LastIndexOf("<cfdi:Addenda>");
                    int posComprobante = cXml.IndexOf("</cfdi:Comprobante>", posAddenda);

                    cXml = cXml.Remove(posAddenda, posComprobante - posAddenda);

                    // The file is rewritten as UTF-8 without a byte-order mark. Blank lines are
                    // then dropped and cXml is reloaded, so the addenda generator works on the
                    // same text that is on disk.
                    File.WriteAllText(DirectorioFactElectronica + cNombreArchivo + ".xml", cXml, new UTF8Encoding(false));

                    var q = from x in File.ReadAllLines(DirectorioFactElectronica + cNombreArchivo + ".xml")
                            where !string.IsNullOrWhiteSpace(x)
                            select x;
                    File.WriteAllLines(DirectorioFactElectronica + cNombreArchivo + ".xml", q);

                    //Asigna de nuevo el contenido después de quitar las líneas vacías
                    cXml = System.IO.File.ReadAllText(DirectorioFactElectronica + cNombreArchivo + ".xml");
                }
                catch { }


                // Only invoices (type 1) get an addenda, and only for client kinds "1" and "5";
                // other kinds fall to the empty default.
                if (p == 1)
                {
                    switch (mSAVCliente.Addenda)
                    {
                        // Kind 1 uses the client's contract as the provider number and the
                        // receiver RFC. On success the file is replaced with the generated XML and
                        // the CFD row's XML is updated.
                        case "1":
                            Addendas1.Addenda = mSAVCliente.Addenda;
                            Addendas1.NoProveedor = mSAVCliente.Contrato;
                            Addendas1.RFCCliente = mReceptor.Rfc;
                            if (GenAdd.GeneraAddendaStrXml(Addendas1, Serie, TipFac, cXml, cTotalLetra, MiConeccion, MiConeccion2))
                            {
                                //--Se elimina el archivo .xml y se genera uno nuevo que incluye la Addenda
                                File.Delete(DirectorioFactElectronica + cNombreArchivo + ".xml");
                                File.WriteAllText(DirectorioFactElectronica + cNombreArchivo + ".xml", GenAdd.xmlString, new UTF8Encoding(false));

                                mSAVFactCFD.ActualizaXml(Serie, TipFac, GenAdd.xmlString, MiConeccion);
                                if (mSAVFactCFD.Error == "")
                                {
                                    wr.WriteStr("Se ha generado la Addenda de forma correcta.", MiRuta);
                                }
                                else
                                {
                                    wr.WriteStr("No se ha generado la Addenda. Verificar..." + mSAVFactCFD.Error, MiRuta);
                                }
                            }
                            else
                            {
                                wr.WriteStr(Base + ".Error, Error al leer los valores para la addenda:" + GenAdd.Error + ",NivelError:" + GenAdd.NivelError, MiRuta);
                            }
                            break;
                        // Kind 5 uses the purchase order of the invoice. Unlike kind 1, a failed
                        // generation here is not logged.
                        case "5":
                            Addendas1.Addenda = mSAVCliente.Addenda;
                            Addendas1.OrdCompra = cOrdCompra;

                            if (GenAdd.GeneraAddendaStrXml(Addendas1, Serie, TipFac, cXml, cTotalLetra, MiConeccion, MiConeccion2))
                            {
                                //--Se elimina el archivo .xml y se genera uno nuevo que incluye la Addenda
                                File.Delete(DirectorioFactElectronica + cNombreArchivo + ".xml");
                                File.WriteAllText(DirectorioFactElectronica + cNombreArchivo + ".xml", GenAdd.xmlString, new UTF8Encoding(false));

                                mSAVFactCFD.ActualizaXml(Serie, TipFac, GenAdd.xmlString, MiConeccion);
                                if (mSAVFactCFD.Error == "")
                                {
                                    // After a successful database update the file is written again
                                    // with the same content it already received above.
                                    File.WriteAllText(DirectorioFactElectronica + cNombreArchivo + ".xml", GenAdd.xmlString, new UTF8Encoding(false));
                                    wr.WriteStr("Se ha generado la Addenda de forma correcta.", MiRuta);
                                }
                                else
                                {
                                    wr.WriteStr("No se ha generado la Addenda. Verificar..." + mSAVFactCFD.Error, MiRuta);
                                }
                            }
                            break;
                        default:

                            break;
                    }
                }
                #endregion

                //Envio via FTP
                EnvioFTP mFTP = new EnvioFTP();
                // When an FTP configuration exists, its host, user and folder are logged with the
                // password masked, followed by the FTP object's Error text.
                if (mFTP.ExisteEnvioFTP())
                {
                    wr.WriteStr(Base + ".Envío FTP", MiRuta);
                    wr.WriteStr(mFTP.FTPHost, MiRuta);
                    wr.WriteStr(mFTP.FTPUsername, MiRuta);
                    wr.WriteStr("****", MiRuta);
                    wr.WriteStr(mFTP.DirectorioFactElectronica, MiRuta);

                    wr.WriteStr(Base + ".CydaNix-1FTP.Error Envío FTP." + mFTP.Error, MiRuta);
                }
                // On the normal path both connections are closed and disposed just before
                // reporting success.
                MiConeccion.Close();
                MiConeccion.Dispose();
                MiConeccion2.Close();
                MiConeccion2.Dispose();

                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception not handled inside lands here. Error takes only its message, and
                // the method returns false without closing the connections.
                Error = ex.Message;
                return false;
            }
        }
    }
}
