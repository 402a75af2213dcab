/*
 * Stores, reads and marks as cancelled stamped CFD records held in SQL Server tables, one table
 * for each kind of source document, each with its own key (series and number, number alone, or a
 * five-part branch/till/cut key). Every method works on a SqlConnection the caller has already
 * opened, and none of them opens or closes it. The Inserta* methods bind each value as a parameter
 * and write fixed literals for the approval and version columns. The Lee* methods copy the first
 * matching row into the public fields Xml, FolioC, FechaAlta and NombreCFD and set ExisteFolio.
 * The Actualiza* methods set CFDCancelado, the stored XML or the cancellation status. Each method
 * clears Error on entry, catches every exception and writes its message into Error, so callers
 * must check Error after each call before trusting the fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Results of the latest call live in public fields rather than return values. An instance
    /// reused across calls keeps a read's values until a later read that finds a row overwrites
    /// them.
    /// </summary>
    class SAVFactCFD
    {
        /// <summary>
        /// Empty after a call that raised nothing. Otherwise it holds text starting with "Error.":
        /// the cancellation and status methods add a description and the key, and every method ends
        /// with the exception message. Each method resets it at the start, so it only ever
        /// describes the most recent call.
        /// </summary>
        public string Error = "";
        /// <summary>
        /// Set to true by each Lee* method when its query returns a row. No method here assigns
        /// false, so once true it stays true for later calls on the same instance.
        /// </summary>
        public bool ExisteFolio = false;
        /// <summary>
        /// Filled from the CFDXML column by the Lee* methods. ActualizaXml and the Inserta* methods
        /// take a parameter with the same name that hides this field, so they write the argument to
        /// the database and leave the field as it was.
        /// </summary>
        public string Xml = "";
        /// <summary>
        /// Filled from FacturaCFD, NCreditoCFD or CobroCFD, depending on the table read. Like Xml,
        /// it is hidden by the FolioC parameter in the Inserta* methods.
        /// </summary>
        public string FolioC = "";
        /// <summary>
        /// Cast directly from the FechaAlta column. A NULL in that column makes the cast throw, and
        /// the caller only sees this through Error.
        /// </summary>
        public DateTime FechaAlta;
        /// <summary>
        /// Holds SQL text only in ActualizaXml and InsertaFactCFD. The other methods pass their
        /// statement straight to the SqlCommand constructor.
        /// </summary>
        string sSQL = "";

        /// <summary>
        /// Overwrites CFDXml on the SAVFactCFD rows matching the series and invoice number. Null
        /// keys are sent as empty strings, not as SQL NULL. The affected-row count is not read, so
        /// a key with no matching row still finishes with Error empty.
        /// </summary>
        public void ActualizaXml(string Serie, string Factura, string Xml, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                sSQL = "Update SAVFactCFD Set CFDXml = @Xml "
                     + " Where Serie = @Serie And NumFac = @NumFac";
                // Keeps the statement for inspection after the call. Only the @ placeholders
                // appear in it, never the bound values.
                FactCUpdateStr = sSQL;
                SqlCommand QryFactC = new SqlCommand(sSQL, Coneccion);
                // The XML is bound as Text here and in InsertaFactCFD, while the other inserts
                // bind it as VarChar.
                QryFactC.Parameters.Add("@Xml", SqlDbType.Text);
                QryFactC.Parameters["@Xml"].Value = Xml;
                QryFactC.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryFactC.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                // Needs an open connection. A closed one makes ExecuteNonQuery throw
                // InvalidOperationException, which the catch below turns into an Error message.
                QryFactC.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        /// <summary>
        /// Last statement built by ActualizaXml or InsertaFactCFD. The other methods do not touch
        /// it, so after them it still shows the earlier statement.
        /// </summary>
        public string FactCUpdateStr = "";
        /// <summary>
        /// Adds one SAVFactCFD row for the invoice identified by Serie and Factura, holding the
        /// signature, certificate, original string, XML, stamping data, amounts, amount in words
        /// and QR image. Some string arguments are bound to Int parameters, and SqlClient converts
        /// them only when the command runs. A non-numeric Factura or FolioC therefore fails at
        /// execution, no row is written, and Error reports it.
        /// </summary>
        public void InsertaFactCFD(string Serie, string Factura, string SerieC, string FolioC, string SelloDigital,
                                string Xml, string CadenaOriginal, string Certificado, string Capturo, DateTime FechaEmision, Decimal Total,
                                Decimal FacturaIva, string UUID, string FechaTimbrado, string NoCertificadoSAT, string SelloSAT, string RFC,
                                string Anio, string Mes, string Dia, string NombreArchivoPdf, byte[] CodigoQR, int UUIDCancelado,
                                decimal FacturaIvaRetencion, decimal FacturaISRRetencion, decimal FacturaIEPS, decimal FacturaSubTotal, string TotalLetra,
                                 SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                // In the VALUES list, AprobacionNumero and AprobacionAge receive the literal 0 and
                // CFDIVersion the literal 33, so callers cannot set them. Every other placeholder
                // matches the column in the same position in the list before VALUES, so adding a
                // column means editing both lists at the same position.
                sSQL = "Insert Into SAVFactCFD (Serie, NumFac, SerieCFD, FacturaCFD, NombreCFD, CFDCancelado, CFDSelloDigital," +
                    "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,FacturaTotal, FacturaIva, " +
                    "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion, " +
                    "FacturaIvaRetencion,FacturaISRRetencion,  FacturaIEPS,FacturaSubTotal,TotalLetra)Values(@Serie, @NumFac, @CFDSerie, " +
                    " @CFDFactura,  @NombreCFD,  @CFDCancelado, @CFDSelloDigital,  @Xml,  @CFDCadenaOriginal, " +
                    " @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, " +
                    " @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33, @FacturaIvaRetencion,@FacturaISRRetencion, @FacturaIEPS,@FacturaSubTotal,@TotalLetra)";

                FactCUpdateStr = sSQL;
                SqlCommand QryFactCFD = new SqlCommand(sSQL, Coneccion);
                QryFactCFD.Parameters.Add("@Serie", SqlDbType.VarChar);
                QryFactCFD.Parameters["@Serie"].Value = Serie;
                QryFactCFD.Parameters.Add("@NumFac", SqlDbType.Int);
                // A string bound as Int: "1025" is stored as 1025, while "A1" throws at
                // ExecuteNonQuery.
                QryFactCFD.Parameters["@NumFac"].Value = Factura;

                QryFactCFD.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                // Because the folio is converted to an integer, leading zeros are dropped:
                // "000042" is sent as 42.
                QryFactCFD.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                // The file name is stored with ".pdf" appended, e.g. "F-100" becomes "F-100.pdf".
                // A null name stores just ".pdf", because C# concatenation treats null as empty.
                QryFactCFD.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                // Fills CFDCancelado, the same column that the Actualiza*Cancelacion methods later
                // set to 1.
                QryFactCFD.Parameters.Add("@CFDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactCFD.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactCFD.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactCFD.Parameters.Add("@Xml", SqlDbType.Text);
                QryFactCFD.Parameters["@Xml"].Value = Xml;

                QryFactCFD.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactCFD.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactCFD.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactCFD.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactCFD.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactCFD.Parameters["@Capturo"].Value = Capturo;
                // The emission date-time is used for both @Fecha and @Hora, so FechaAlta and
                // FechaAltaHora receive the same value.
                QryFactCFD.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactCFD.Parameters["@Fecha"].Value = FechaEmision;
                QryFactCFD.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactCFD.Parameters["@Hora"].Value = FechaEmision;
                QryFactCFD.Parameters.Add("@FacturaTotal", SqlDbType.Decimal).Value = Total;

                QryFactCFD.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;
                QryFactCFD.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactCFD.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                // The stamping time arrives as a string and is bound as VarChar, so it is sent
                // exactly as the caller formatted it.
                QryFactCFD.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactCFD.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactCFD.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactCFD.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactCFD.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactCFD.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                // The parameter size comes from CodigoQR.Length, so a null QR array throws here,
                // before any SQL runs, and the insert is skipped.
                QryFactCFD.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactCFD.Parameters.Add("@FacturaIvaRetencion", SqlDbType.Decimal).Value = FacturaIvaRetencion;
                QryFactCFD.Parameters.Add("@FacturaISRRetencion", SqlDbType.Decimal).Value = FacturaISRRetencion;
                QryFactCFD.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryFactCFD.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                // The amount in words is stored as given. Nothing here checks that it matches
                // Total.
                QryFactCFD.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                // A duplicate key or other constraint failure comes back as a SqlException and is
                // caught below. The method has no other way to report that no row was added.
                QryFactCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Follows the same pattern as InsertaFactCFD, but for a sale keyed by Sucursal, Caja,
        /// CorteD, CorteT and Venta in SAVVtaCFD, and without the two retention columns. All five
        /// key strings are bound as Int, so each must parse as an integer when the command runs;
        /// for example, "3" converts and "03A" fails.
        /// </summary>
        public void InsertaVtaCFD(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, string SerieC,
                                  string FolioC, string SelloDigital, string Xml, string CadenaOriginal, string Certificado, string Capturo,
                                  DateTime FechaEmision, Decimal Total, Decimal FacturaIva, string UUID, string FechaTimbrado, string NoCertificadoSAT,
                                  string SelloSAT, string RFC, string Anio, string Mes, string Dia, string NombreArchivoPdf, byte[] CodigoQR,
                                  int UUIDCancelado, decimal FacturaIEPS, decimal FacturaSubTotal, string TotalLetra,SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                // Here CFDCancelado is fed through the @UUIDCancelado placeholder. The literals 0,
                // 0 and 33 occupy the same columns as in InsertaFactCFD.
                SqlCommand QryVtaCFD = new SqlCommand("Insert Into SAVVtaCFD (Sucursal, Caja, CorteD, CorteT, Venta, SerieCFD, FacturaCFD, NombreCFD,"
                + " CFDCancelado, CFDSelloDigital,CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,"
                + "FacturaTotal, FacturaIva, TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion,"
                + " FacturaIEPS, FacturaSubTotal, TotalLetra)Values(@Sucursal, @Caja, @CorteD, @CorteT, @Venta, @CFDSerie,  @CFDFactura,  @NombreCFD,  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,"
                + "  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT,"
                + "@TimbradoCodigoQR,33,@FacturaIEPS, @FacturaSubTotal,@TotalLetra)", Coneccion);
                QryVtaCFD.Parameters.Add("@Sucursal", SqlDbType.Int);
                // The string is converted to an integer only at ExecuteNonQuery, so a bad value is
                // not noticed at this assignment.
                QryVtaCFD.Parameters["@Sucursal"].Value = Sucursal;
                QryVtaCFD.Parameters.Add("@Caja", SqlDbType.Int);
                QryVtaCFD.Parameters["@Caja"].Value = Caja;
                QryVtaCFD.Parameters.Add("@CorteD", SqlDbType.Int);
                QryVtaCFD.Parameters["@CorteD"].Value = CorteD;
                QryVtaCFD.Parameters.Add("@CorteT", SqlDbType.Int);
                QryVtaCFD.Parameters["@CorteT"].Value = CorteT;
                QryVtaCFD.Parameters.Add("@Venta", SqlDbType.Int);
                QryVtaCFD.Parameters["@Venta"].Value = Venta;

                QryVtaCFD.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryVtaCFD.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                QryVtaCFD.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryVtaCFD.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryVtaCFD.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                // The XML is bound as VarChar here, whereas InsertaFactCFD uses Text for the same
                // column name.
                QryVtaCFD.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDXml"].Value = Xml;
                QryVtaCFD.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;

                QryVtaCFD.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDCertificado"].Value = Certificado;
                QryVtaCFD.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@Capturo"].Value = Capturo;

                QryVtaCFD.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryVtaCFD.Parameters["@Fecha"].Value = FechaEmision;

                QryVtaCFD.Parameters.Add("@Hora", SqlDbType.DateTime);
                // As in the other inserts, the same DateTime fills both FechaAlta and
                // FechaAltaHora.
                QryVtaCFD.Parameters["@Hora"].Value = FechaEmision;
                QryVtaCFD.Parameters.Add("@FacturaTotal", SqlDbType.Decimal);
                QryVtaCFD.Parameters["@FacturaTotal"].Value = Total;

                QryVtaCFD.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;

                QryVtaCFD.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryVtaCFD.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryVtaCFD.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryVtaCFD.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryVtaCFD.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                // A null QR array throws on .Length, so no row is inserted and Error is set.
                QryVtaCFD.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryVtaCFD.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryVtaCFD.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                QryVtaCFD.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                // A sale can only be stamped into this table once per key if the table enforces
                // uniqueness. Otherwise a repeated call adds another row, which the Lee* lookup
                // would not tell apart.
                QryVtaCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Writes to SAVFactC1CFD, which is keyed by NumFac alone with no series. Apart from that
        /// it uses the same columns and literals as InsertaVtaCFD.
        /// </summary>
        public void InsertaFactC1CFD(string Factura, string SerieC, string FolioC, string SelloDigital, string Xml, string CadenaOriginal,
                                string Certificado, string Capturo, DateTime FechaEmision, Decimal Total, Decimal FacturaIva, string UUID,
                                string FechaTimbrado, string NoCertificadoSAT, string SelloSAT, string RFC, string Anio, string Mes, string Dia,
                                string NombreArchivoPdf, byte[] CodigoQR, int UUIDCancelado, decimal FacturaIEPS, decimal FacturaSubTotal,
                                 string TotalLetra, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryFactC1CFD = new SqlCommand("Insert Into SAVFactC1CFD (NumFac, SerieCFD, FacturaCFD, NombreCFD, CFDCancelado, CFDSelloDigital," +
                        "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,FacturaTotal, FacturaIva, " +
                        "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion," +
                        "  FacturaIEPS, FacturaSubTotal, TotalLetra)Values(@NumFac, @CFDSerie,  @CFDFactura,  @NombreCFD,  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,  " +
                        "@CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, " +
                        "@CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33,@FacturaIEPS, @FacturaSubTotal,@TotalLetra)", Coneccion);


                // Factura is the only key and is bound as Int, so it must parse as an integer when
                // the command runs.
                QryFactC1CFD.Parameters.Add("@NumFac", SqlDbType.Int);
                QryFactC1CFD.Parameters["@NumFac"].Value = Factura;

                QryFactC1CFD.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                // Leading zeros in FolioC are lost in the Int conversion, just as in the other
                // invoice inserts.
                QryFactC1CFD.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                QryFactC1CFD.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactC1CFD.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactC1CFD.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactC1CFD.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDXml"].Value = Xml;

                QryFactC1CFD.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactC1CFD.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactC1CFD.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@Capturo"].Value = Capturo;
                QryFactC1CFD.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactC1CFD.Parameters["@Fecha"].Value = FechaEmision;
                QryFactC1CFD.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactC1CFD.Parameters["@Hora"].Value = FechaEmision;
                QryFactC1CFD.Parameters.Add("@FacturaTotal", SqlDbType.Decimal);
                QryFactC1CFD.Parameters["@FacturaTotal"].Value = Total;

                QryFactC1CFD.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;

                QryFactC1CFD.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactC1CFD.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactC1CFD.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactC1CFD.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactC1CFD.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                // A null QR array throws here, and the catch reports it through Error.
                QryFactC1CFD.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactC1CFD.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryFactC1CFD.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                QryFactC1CFD.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                QryFactC1CFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Credit-note version, writing to SAVNCredCFD with Serie and NCredito as the key. Totals
        /// use NCredito* column names, and both retention amounts are stored. Unlike the invoice
        /// inserts, there is no TotalLetra column.
        /// </summary>
        public void InsertaNCredCFD(string Serie, string NCredito, string SerieC, string FolioC, string SelloDigital, string Xml, string CadenaOriginal,
                            string Certificado, string Capturo, DateTime FechaEmision, Decimal Total, Decimal NCreditoIva, string UUID,
                            string FechaTimbrado, string NoCertificadoSAT, string SelloSAT, string RFC, string Anio, string Mes, string Dia,
                            string NombreArchivoPdf, byte[] CodigoQR, int UUIDCancelado, decimal RetencionIva, decimal RetencionISR, decimal NCreditoIEPS,
                                 decimal NCreditoSubtotal, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                // The CFD folio goes into NCreditoCFD through @CFDNCredito. LeeNCredCFD later
                // reads that column back into FolioC.
                SqlCommand QryNCredCFD = new SqlCommand("Insert Into SAVNCredCFD (Serie, NCredito, SerieCFD, NCreditoCFD, NombreCFD, CFDCancelado, CFDSelloDigital,"
                + "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,NCreditoTotal,NCreditoIva, "
                + "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion, NCreditoIvaRetencion,"
                + "NCreditoISRRetencion,NCreditoIEPS,NCreditoSubtotal)Values(@Serie, @NCredito, @CFDSerie,  @CFDNCredito,  @NombreCFD,  "
                + "@UUIDCancelado, @CFDSelloDigital,  @CFDXml,  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@NCreditoTotal,@NCreditoIva, "
                + "@TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33, @RetencionIva,@RetencionISR,@NCreditoIEPS,@NCreditoSubtotal)", Coneccion);
                QryNCredCFD.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                // NCredito is bound as Int: "12" converts, while "NC12" fails when the command
                // runs.
                QryNCredCFD.Parameters.Add("@NCredito", SqlDbType.Int).Value = NCredito;

                QryNCredCFD.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryNCredCFD.Parameters.Add("@CFDNCredito", SqlDbType.Int).Value = FolioC;
                QryNCredCFD.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryNCredCFD.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryNCredCFD.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryNCredCFD.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDXml"].Value = Xml;

                QryNCredCFD.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryNCredCFD.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDCertificado"].Value = Certificado;
                QryNCredCFD.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@Capturo"].Value = Capturo;
                QryNCredCFD.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryNCredCFD.Parameters["@Fecha"].Value = FechaEmision;
                QryNCredCFD.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryNCredCFD.Parameters["@Hora"].Value = FechaEmision;
                QryNCredCFD.Parameters.Add("@NCreditoTotal", SqlDbType.Decimal);
                QryNCredCFD.Parameters["@NCreditoTotal"].Value = Total;

                QryNCredCFD.Parameters.Add("@NCreditoIva", SqlDbType.Decimal).Value = NCreditoIva;

                QryNCredCFD.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryNCredCFD.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryNCredCFD.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryNCredCFD.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryNCredCFD.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryNCredCFD.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                // RetencionIva and RetencionISR fill NCreditoIvaRetencion and NCreditoISRRetencion
                // by their position in the VALUES list.
                QryNCredCFD.Parameters.Add("@RetencionIva", SqlDbType.Decimal).Value = RetencionIva;
                QryNCredCFD.Parameters.Add("@RetencionISR", SqlDbType.Decimal).Value = RetencionISR;
                QryNCredCFD.Parameters.Add("@NCreditoIEPS", SqlDbType.Decimal).Value = NCreditoIEPS;
                QryNCredCFD.Parameters.Add("@NCreditoSubtotal", SqlDbType.Decimal).Value = NCreditoSubtotal;

                // The statement runs on its own on the caller's connection, with no read-back of
                // what was written.
                QryNCredCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Return version, writing to SAVDevCFD keyed by Sucursal, Caja, CorteD, CorteT and
        /// Devolucion. Unlike the other inserts, the CFD folio is sent as zero-padded text instead
        /// of an Int.
        /// </summary>
        public void InsertaDevCFD(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, string SerieC,
                               string FolioC, string SelloDigital, string Xml, string CadenaOriginal, string Certificado, string Capturo,
                               DateTime FechaEmision, Decimal Total, Decimal NCreditoIva, string UUID, string FechaTimbrado, string NoCertificadoSAT,
                               string SelloSAT, string RFC, string Anio, string Mes, string Dia, string NombreArchivoPdf, byte[] CodigoQR,
                               int UUIDCancelado, decimal NCreditoIEPS, decimal NCreditoSubtotal,
                                SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                // A null FolioC throws at ToString. The exception is caught, so no row is written
                // and Error explains why.
                String sFolioC = FolioC.ToString();
                // PadLeft adds zeros on the left up to six characters: "42" becomes "000042". It
                // never truncates, so "1234567" stays seven characters.
                sFolioC = sFolioC.PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryDevCFD = new SqlCommand("Insert Into SAVDevCFD (Sucursal, Caja, CorteD, CorteT, Devolucion, SerieCFD, NCreditoCFD, NombreCFD,"
                + " CFDCancelado, CFDSelloDigital,CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,"
                + "NCreditoTotal, NCreditoIva, TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion,"
                + " NCreditoIEPS,NCreditoSubtotal)Values(@Sucursal, @Caja, @CorteD, @CorteT, @Devolucion, @CFDSerie,  @CFDFactura,  @NombreCFD,"
                + "  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@NCreditoTotal,@NCreditoIva, "
                + "@TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33,@NCreditoIEPS,@NCreditoSubtotal)", Coneccion);
                QryDevCFD.Parameters.Add("@Sucursal", SqlDbType.Int);
                QryDevCFD.Parameters["@Sucursal"].Value = Sucursal;
                QryDevCFD.Parameters.Add("@Caja", SqlDbType.Int);
                QryDevCFD.Parameters["@Caja"].Value = Caja;
                QryDevCFD.Parameters.Add("@CorteD", SqlDbType.Int);
                QryDevCFD.Parameters["@CorteD"].Value = CorteD;
                QryDevCFD.Parameters.Add("@CorteT", SqlDbType.Int);
                QryDevCFD.Parameters["@CorteT"].Value = CorteT;
                QryDevCFD.Parameters.Add("@Devolucion", SqlDbType.Int);
                QryDevCFD.Parameters["@Devolucion"].Value = Devolucion;

                QryDevCFD.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                // The padded text is bound as VarChar under @CFDFactura, which fills NCreditoCFD.
                // LeeDevCFD reads that same column back.
                QryDevCFD.Parameters.Add("@CFDFactura", SqlDbType.VarChar).Value = sFolioC;
                QryDevCFD.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryDevCFD.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;

                QryDevCFD.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryDevCFD.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDXml"].Value = Xml;

                QryDevCFD.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryDevCFD.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDCertificado"].Value = Certificado;
                QryDevCFD.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryDevCFD.Parameters["@Capturo"].Value = Capturo;
                QryDevCFD.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryDevCFD.Parameters["@Fecha"].Value = FechaEmision;

                QryDevCFD.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryDevCFD.Parameters["@Hora"].Value = FechaEmision;

                QryDevCFD.Parameters.Add("@NCreditoTotal", SqlDbType.Decimal);
                QryDevCFD.Parameters["@NCreditoTotal"].Value = Total;
                QryDevCFD.Parameters.Add("@NCreditoIva", SqlDbType.Decimal);
                QryDevCFD.Parameters["@NCreditoIva"].Value = NCreditoIva;

                QryDevCFD.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryDevCFD.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryDevCFD.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryDevCFD.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryDevCFD.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryDevCFD.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryDevCFD.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                // The size is taken from CodigoQR.Length, so a null array throws here.
                QryDevCFD.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryDevCFD.Parameters.Add("@NCreditoIEPS", SqlDbType.Decimal).Value = NCreditoIEPS;
                QryDevCFD.Parameters.Add("@NCreditoSubtotal", SqlDbType.Decimal).Value = NCreditoSubtotal;

                QryDevCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Looks up the SAVFactCFD row by series and invoice number. When a row is found, it copies
        /// the CFD XML, folio, creation date and file name into the public fields. This is the only
        /// reader that blanks FolioC first, so after a miss FolioC is empty while Xml, FechaAlta
        /// and NombreCFD keep their earlier values.
        /// </summary>
        public void LeeFactCFD(string Serie, string Factura, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                FolioC = "";
                SqlDataReader Qry = null;
                // Select * has no ORDER BY, so if several rows match, only the first one the
                // server returns is used.
                SqlCommand Consulta = new SqlCommand("Select * From SAVFactCFD " +
                    " Where Serie = @Serie" +
                    "    And NumFac = @NumFac", Coneccion);
                Consulta.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                // The number is sent as VarChar here, unlike the Int binding used when the row is
                // inserted.
                Consulta.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Qry = Consulta.ExecuteReader();
                // HasRows guards the single Read, so a miss skips the field updates and still
                // leaves Error empty.
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    FolioC = Qry["FacturaCFD"].ToString();
                    // Fields are assigned in order. If FechaAlta is NULL, this cast throws after
                    // Xml and FolioC have already been updated, and NombreCFD keeps its previous
                    // value.
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                // A SqlConnection allows only one open reader unless MARS is enabled. Closing it
                // here lets the caller run the next command on the same connection.
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Same lookup, for a sale row in SAVVtaCFD matched on all five key parts. FolioC comes
        /// from FacturaCFD and is not blanked first, so on a miss every field keeps its previous
        /// value.
        /// </summary>
        public void LeeVtaCFD(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVVtaCFD " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Venta = @Venta", Coneccion);
                // All five key parts are sent as VarChar, and nulls become empty strings.
                Consulta.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                Consulta.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                Consulta.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                Consulta.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                Consulta.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                Qry = Consulta.ExecuteReader();
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    FolioC = Qry["FacturaCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Lookup in SAVFactC1CFD by invoice number alone. As with the other readers except
        /// LeeCobroCFD, a miss leaves Error empty and the fields unchanged.
        /// </summary>
        public void LeeFactC1CFD(string Factura, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVFactC1CFD " +
                    " Where NumFac = @NumFac", Coneccion);
                Consulta.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Qry = Consulta.ExecuteReader();
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    FolioC = Qry["FacturaCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        /// <summary>
        /// Credit-note lookup by series and number. The folio is taken from NCreditoCFD rather than
        /// FacturaCFD.
        /// </summary>
        public void LeeNCredCFD(string Serie, string NotaCredito, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVNCredCFD " +
                    " Where Serie = @Serie" +
                    "    And NCredito = @NCredito", Coneccion);
                Consulta.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                Consulta.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito ?? "";
                Qry = Consulta.ExecuteReader();
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    FolioC = Qry["NCreditoCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        /// <summary>
        /// Return lookup in SAVDevCFD by the five-part key. FolioC comes from NCreditoCFD, the
        /// column InsertaDevCFD fills with its padded folio text.
        /// </summary>
        public void LeeDevCFD(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVDevCFD " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Devolucion = @Devolucion", Coneccion);
                Consulta.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                Consulta.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                Consulta.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                Consulta.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                Consulta.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                Qry = Consulta.ExecuteReader();
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    FolioC = Qry["NCreditoCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        /// <summary>
        /// Reads SAVFactCobMCFD by series and CobroMultiple; no insert method in this class writes
        /// to that table. It is the only reader that treats a miss as an error.
        /// </summary>
        public void LeeCobroCFD(string serie, string CobroMultiple, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVFactCobMCFD" +
                    " Where Serie = @Serie And CobroMultiple = @CobroMultiple ", Coneccion);
                Consulta.Parameters.Add("@Serie", SqlDbType.VarChar).Value = serie ?? "";
                Consulta.Parameters.Add("@CobroMultiple", SqlDbType.VarChar).Value = CobroMultiple ?? "";
                Qry = Consulta.ExecuteReader();
                if (Qry.HasRows)
                {
                    Qry.Read();
                    ExisteFolio = true;
                    Xml = Qry["CFDXML"].ToString();
                    // The folio for this table comes from the CobroCFD column.
                    FolioC = Qry["CobroCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                else
                {
                    // On a miss, ExisteFolio and the other fields stay as they were. A non-empty
                    // Error naming the CobroMultiple value is the only signal.
                    Error = "Error.No se encontró el Cobro: " + CobroMultiple;
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        /// <summary>
        /// Sets CFDCancelado to 1 on the SAVFactCFD rows with this series and number. The
        /// affected-row count is not read, so a key with no row still leaves Error empty, and a
        /// repeat call writes the same value again.
        /// </summary>
        public void ActualizaFactCFDCancelacion(string Serie, string Factura, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand QryFactC = new SqlCommand("Update SAVFactCFD SET " +
                        "CFDCancelado = 1" +
                        " Where Serie = @Serie" +
                        "  And NumFac = @NumFac ", Coneccion);
                QryFactC.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryFactC.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                QryFactC.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Serie and Factura are joined with no separator, e.g. "A" and "15" appear as
                // "A15". The exception text then follows directly, with no space.
                Error = "Error. Error al marcar como cancelada la Factura:" + Serie + Factura;
                Error += e.Message;
            }
        }

        /// <summary>
        /// Records a cancellation request message and status in two tables, first SAVFactC and then
        /// SAVFactCFD, as two separate commands. If the first throws, the second is not attempted.
        /// If the second throws, the first has already been applied.
        /// </summary>
        public void ActualizaFactCFDSolCancelacion(string Serie, string Factura, string Mensaje, string Estatus, SqlConnection Coneccion)
        {
            string lSqlCad = "";
            try
            {
                Error = "";
                // Only an empty Mensaje is replaced with "NA". A null Mensaje fails this test and
                // is sent below as an empty string through ??.
                if (Mensaje == "")
                {
                    Mensaje = "NA";
                }
                lSqlCad = "Update SAVFactC" +
                    " Set SolicitudCancelacionSAT = @Mensaje, EstatusCancelacionSAT = @Estatus" +
                    " Where Serie = @Serie" +
                    "  And NumFac = @NumFac ";

                SqlCommand QryFactC = new SqlCommand(lSqlCad, Coneccion);
                QryFactC.Parameters.Add("@Mensaje", SqlDbType.VarChar).Value = Mensaje ?? "";
                QryFactC.Parameters.Add("@Estatus", SqlDbType.VarChar).Value = Estatus ?? "";
                QryFactC.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryFactC.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                QryFactC.ExecuteNonQuery();

                // This second update also stamps the request time and the status time with the
                // server clock through GetDate(). SAVFactC receives only the two text columns.
                lSqlCad = "Update SAVFactCFD" +
                   " Set SolicitudCancelacionSAT = @Mensaje, SolicitudCancelacionSATFechaH = GetDate(), EstatusCancelacionSAT = @Estatus, EstatusCancelacionSATFechaH = GetDate()" +
                   " Where Serie = @Serie" +
                   "  And NumFac = @NumFac ";

                SqlCommand QryFactCFD = new SqlCommand(lSqlCad, Coneccion);
                QryFactCFD.Parameters.Add("@Mensaje", SqlDbType.VarChar).Value = Mensaje ?? "";
                QryFactCFD.Parameters.Add("@Estatus", SqlDbType.VarChar).Value = Estatus ?? "";
                QryFactCFD.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryFactCFD.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                QryFactCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // lSqlCad still holds the statement that was running, so the message shows whether
                // the SAVFactC or the SAVFactCFD update failed.
                Error = "Error. Error al actualizar FactC y CFD:" + Serie + Factura + ",Sql:" + lSqlCad;
                Error = Error + "." + e.Message;
            }
        }

        /// <summary>
        /// Marks the sale's CFD row in SAVVtaCFD as cancelled, matching all five key parts sent as
        /// VarChar. A key with no row is not reported.
        /// </summary>
        public void ActualizaVtaCFDCancelacion(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand QryVtaCFD = new SqlCommand("Update SAVVtaCFD SET " +
                        "CFDCancelado = 1 " +
                        " Where Sucursal = @Sucursal" +
                        "   And Caja = @Caja" +
                        "   And CorteD = @CorteD" +
                        "   And CorteT = @CorteT" +
                        "   And Venta = @Venta", Coneccion);
                QryVtaCFD.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                QryVtaCFD.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                QryVtaCFD.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                QryVtaCFD.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                QryVtaCFD.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                QryVtaCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The key parts are joined with hyphens, e.g. 1-2-30-1-455, followed directly by
                // the exception text.
                Error = "Error. Error al marcar como cancelada la Venta:" + Sucursal + "-" + Caja + "-" + CorteD + "-" + CorteT + "-" + Venta;
                Error += e.Message;
            }
        }

        /// <summary>
        /// Matches on NumFac alone, so every SAVFactC1CFD row with that number is marked cancelled.
        /// </summary>
        public void ActualizaFactC1CFDCancelacion(string Factura, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand QryFactC = new SqlCommand("Update SAVFactC1CFD SET " +
                        "CFDCancelado = 1 " +
                        " Where NumFac = @NumFac", Coneccion);
                QryFactC.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                QryFactC.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error. Error al marcar como cancelada la Factura:" + Factura;
                Error += e.Message;
            }
        }

        /// <summary>
        /// Marks the credit-note CFD rows with this series and number as cancelled. A key with no
        /// row still leaves Error empty.
        /// </summary>
        public void ActualizaNCredCFDCancelacion(string Serie, string NotaCredito, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand QryNCredCFD = new SqlCommand("Update SAVNCredCFD SET " +
                        "CFDCancelado = 1 " +
                        " Where Serie = @Serie" +
                        "    And NCredito = @NCredito", Coneccion);
                QryNCredCFD.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryNCredCFD.Parameters.Add("@NCredito", SqlDbType.VarChar).Value = NotaCredito ?? "";
                QryNCredCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Serie and NotaCredito run together with no separator, and the exception text
                // follows directly.
                Error = "Error. Error al marcar como cancelada la Nota de Crédito:" + Serie + NotaCredito;
                Error += e.Message;
            }
        }

        /// <summary>
        /// Marks the return's CFD row in SAVDevCFD as cancelled, matching all five key parts. The
        /// row count is not checked.
        /// </summary>
        public void ActualizaDevCFDCancelacion(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand QryDevCFD = new SqlCommand("Update SAVDevCFD SET " +
                        "CFDCancelado = 1 " +
                        " Where Sucursal = @Sucursal" +
                        "   And Caja = @Caja" +
                        "   And CorteD = @CorteD" +
                        "   And CorteT = @CorteT" +
                        "   And Devolucion = @Devolucion", Coneccion);
                QryDevCFD.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                QryDevCFD.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                QryDevCFD.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                QryDevCFD.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                QryDevCFD.Parameters.Add("@Devolucion", SqlDbType.VarChar).Value = Devolucion ?? "";
                QryDevCFD.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error. Error al marcar como cancelada la Devolución:" + Sucursal + "-" + Caja + "-" + CorteD + "-" + CorteT + "-" + Devolucion;
                Error += e.Message;
            }
        }

        /// <summary>
        /// Counterpart of LeeCobroCFD: marks the SAVFactCobMCFD rows for this series and
        /// CobroMultiple as cancelled. Unlike that reader, it does not report a missing row.
        /// </summary>
        public void ActualizaCobroCFDCancelacion(string Serie, string CobroMultiple, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand SqlCmd = new SqlCommand("Update SAVFactCobMCFD SET " +
                        "CFDCancelado = 1" +
                        " Where Serie = @Serie" +
                        "  And CobroMultiple = @CobroMultiple ", Coneccion);
                SqlCmd.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                SqlCmd.Parameters.Add("@CobroMultiple", SqlDbType.VarChar).Value = CobroMultiple ?? "";
                SqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error. Error al marcar como cancelado el Cobro:" + Serie + CobroMultiple;
                Error += e.Message;
            }
        }


        /// <summary>
        /// Filled from the NombreCFD column by each Lee* method. A row written by an insert here
        /// reads back with the ".pdf" suffix, e.g. "F-100.pdf".
        /// </summary>
        public string NombreCFD = "";
    }
}
