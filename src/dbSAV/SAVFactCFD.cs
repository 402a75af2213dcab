using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVFactCFD
    {
        public string Error = "";
        public bool ExisteFolio = false;
        public string Xml = "";
        public string FolioC = "";
        public DateTime FechaAlta;
        string sSQL = "";

        public void ActualizaXml(string Serie, string Factura, string Xml, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                sSQL = "Update SAVFactCFD Set CFDXml = @Xml "
                     + " Where Serie = @Serie And NumFac = @NumFac";
                FactCUpdateStr = sSQL;
                SqlCommand QryFactC = new SqlCommand(sSQL, Coneccion);
                QryFactC.Parameters.Add("@Xml", SqlDbType.Text);
                QryFactC.Parameters["@Xml"].Value = Xml;
                QryFactC.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                QryFactC.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                QryFactC.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        public string FactCUpdateStr = "";
        public void InsertaCfdi(string Serie, string Factura, string SerieC, string FolioC, string SelloDigital,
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
                sSQL = "Insert Into SAVFactCFD (Serie, NumFac, SerieCFD, FacturaCFD, NombreCFD, CFDCancelado, CFDSelloDigital," +
                    "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,FacturaTotal, FacturaIva, " +
                    "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion, " +
                    "FacturaIvaRetencion,FacturaISRRetencion,  FacturaIEPS,FacturaSubTotal,TotalLetra)Values(@Serie, @NumFac, @CFDSerie, " +
                    " @CFDFactura,  @NombreCFD,  @CFDCancelado, @CFDSelloDigital,  @Xml,  @CFDCadenaOriginal, " +
                    " @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, " +
                    " @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33, @FacturaIvaRetencion,@FacturaISRRetencion, @FacturaIEPS,@FacturaSubTotal,@TotalLetra)";

                FactCUpdateStr = sSQL;
                SqlCommand QryFactGREd = new SqlCommand(sSQL, Coneccion);
                QryFactGREd.Parameters.Add("@Serie", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Serie"].Value = Serie;
                QryFactGREd.Parameters.Add("@NumFac", SqlDbType.Int);
                QryFactGREd.Parameters["@NumFac"].Value = Factura;

                QryFactGREd.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryFactGREd.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                QryFactGREd.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactGREd.Parameters.Add("@CFDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactGREd.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactGREd.Parameters.Add("@Xml", SqlDbType.Text);
                QryFactGREd.Parameters["@Xml"].Value = Xml;

                QryFactGREd.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactGREd.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactGREd.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Capturo"].Value = Capturo;
                QryFactGREd.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Fecha"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Hora"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@FacturaTotal", SqlDbType.Decimal).Value = Total;

                QryFactGREd.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;
                QryFactGREd.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactGREd.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactGREd.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactGREd.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryFactGREd.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactGREd.Parameters.Add("@FacturaIvaRetencion", SqlDbType.Decimal).Value = FacturaIvaRetencion;
                QryFactGREd.Parameters.Add("@FacturaISRRetencion", SqlDbType.Decimal).Value = FacturaISRRetencion;
                QryFactGREd.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryFactGREd.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                QryFactGREd.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                QryFactGREd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        public void InsertaCfdi2(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, string SerieC,
                                  string FolioC, string SelloDigital, string Xml, string CadenaOriginal, string Certificado, string Capturo,
                                  DateTime FechaEmision, Decimal Total, Decimal FacturaIva, string UUID, string FechaTimbrado, string NoCertificadoSAT,
                                  string SelloSAT, string RFC, string Anio, string Mes, string Dia, string NombreArchivoPdf, byte[] CodigoQR,
                                  int UUIDCancelado, decimal FacturaIEPS, decimal FacturaSubTotal, string TotalLetra,SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryFactGREd = new SqlCommand("Insert Into SAVVtaCFD (Sucursal, Caja, CorteD, CorteT, Venta, SerieCFD, FacturaCFD, NombreCFD,"
                + " CFDCancelado, CFDSelloDigital,CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,"
                + "FacturaTotal, FacturaIva, TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion,"
                + " FacturaIEPS, FacturaSubTotal, TotalLetra)Values(@Sucursal, @Caja, @CorteD, @CorteT, @Venta, @CFDSerie,  @CFDFactura,  @NombreCFD,  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,"
                + "  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT,"
                + "@TimbradoCodigoQR,33,@FacturaIEPS, @FacturaSubTotal,@TotalLetra)", Coneccion);
                QryFactGREd.Parameters.Add("@Sucursal", SqlDbType.Int);
                QryFactGREd.Parameters["@Sucursal"].Value = Sucursal;
                QryFactGREd.Parameters.Add("@Caja", SqlDbType.Int);
                QryFactGREd.Parameters["@Caja"].Value = Caja;
                QryFactGREd.Parameters.Add("@CorteD", SqlDbType.Int);
                QryFactGREd.Parameters["@CorteD"].Value = CorteD;
                QryFactGREd.Parameters.Add("@CorteT", SqlDbType.Int);
                QryFactGREd.Parameters["@CorteT"].Value = CorteT;
                QryFactGREd.Parameters.Add("@Venta", SqlDbType.Int);
                QryFactGREd.Parameters["@Venta"].Value = Venta;

                QryFactGREd.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryFactGREd.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                QryFactGREd.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactGREd.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactGREd.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactGREd.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDXml"].Value = Xml;
                QryFactGREd.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;

                QryFactGREd.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactGREd.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Capturo"].Value = Capturo;

                QryFactGREd.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Fecha"].Value = FechaEmision;

                QryFactGREd.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Hora"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@FacturaTotal", SqlDbType.Decimal);
                QryFactGREd.Parameters["@FacturaTotal"].Value = Total;

                QryFactGREd.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;

                QryFactGREd.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactGREd.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactGREd.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactGREd.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryFactGREd.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactGREd.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryFactGREd.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                QryFactGREd.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                QryFactGREd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        public void InsertaCfdi3(string Factura, string SerieC, string FolioC, string SelloDigital, string Xml, string CadenaOriginal,
                                string Certificado, string Capturo, DateTime FechaEmision, Decimal Total, Decimal FacturaIva, string UUID,
                                string FechaTimbrado, string NoCertificadoSAT, string SelloSAT, string RFC, string Anio, string Mes, string Dia,
                                string NombreArchivoPdf, byte[] CodigoQR, int UUIDCancelado, decimal FacturaIEPS, decimal FacturaSubTotal,
                                 string TotalLetra, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryFactGREd = new SqlCommand("Insert Into SAVFactC1CFD (NumFac, SerieCFD, FacturaCFD, NombreCFD, CFDCancelado, CFDSelloDigital," +
                        "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,FacturaTotal, FacturaIva, " +
                        "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion," +
                        "  FacturaIEPS, FacturaSubTotal, TotalLetra)Values(@NumFac, @CFDSerie,  @CFDFactura,  @NombreCFD,  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,  " +
                        "@CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@FacturaTotal, @FacturaIva, @TimbradoFolioFiscal, @TimbradoFechaHora, " +
                        "@CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33,@FacturaIEPS, @FacturaSubTotal,@TotalLetra)", Coneccion);


                QryFactGREd.Parameters.Add("@NumFac", SqlDbType.Int);
                QryFactGREd.Parameters["@NumFac"].Value = Factura;

                QryFactGREd.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryFactGREd.Parameters.Add("@CFDFactura", SqlDbType.Int).Value = FolioC;
                QryFactGREd.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactGREd.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactGREd.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactGREd.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDXml"].Value = Xml;

                QryFactGREd.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactGREd.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactGREd.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Capturo"].Value = Capturo;
                QryFactGREd.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Fecha"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Hora"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@FacturaTotal", SqlDbType.Decimal);
                QryFactGREd.Parameters["@FacturaTotal"].Value = Total;

                QryFactGREd.Parameters.Add("@FacturaIva", SqlDbType.Decimal).Value = FacturaIva;

                QryFactGREd.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactGREd.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactGREd.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactGREd.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryFactGREd.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactGREd.Parameters.Add("@FacturaIEPS", SqlDbType.Decimal).Value = FacturaIEPS;
                QryFactGREd.Parameters.Add("@FacturaSubTotal", SqlDbType.Decimal).Value = FacturaSubTotal;
                QryFactGREd.Parameters.Add("@TotalLetra", SqlDbType.VarChar).Value = TotalLetra;

                QryFactGREd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        public void InsertaCfdi4(string Serie, string NCredito, string SerieC, string FolioC, string SelloDigital, string Xml, string CadenaOriginal,
                            string Certificado, string Capturo, DateTime FechaEmision, Decimal Total, Decimal NCreditoIva, string UUID,
                            string FechaTimbrado, string NoCertificadoSAT, string SelloSAT, string RFC, string Anio, string Mes, string Dia,
                            string NombreArchivoPdf, byte[] CodigoQR, int UUIDCancelado, decimal RetencionIva, decimal RetencionISR, decimal NCreditoIEPS,
                                 decimal NCreditoSubtotal, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                FolioC.ToString().PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryFactGREd = new SqlCommand("Insert Into SAVNCredCFD (Serie, NCredito, SerieCFD, NCreditoCFD, NombreCFD, CFDCancelado, CFDSelloDigital,"
                + "CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,NCreditoTotal,NCreditoIva, "
                + "TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion, NCreditoIvaRetencion,"
                + "NCreditoISRRetencion,NCreditoIEPS,NCreditoSubtotal)Values(@Serie, @NCredito, @CFDSerie,  @CFDNCredito,  @NombreCFD,  "
                + "@UUIDCancelado, @CFDSelloDigital,  @CFDXml,  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@NCreditoTotal,@NCreditoIva, "
                + "@TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33, @RetencionIva,@RetencionISR,@NCreditoIEPS,@NCreditoSubtotal)", Coneccion);
                QryFactGREd.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie;
                QryFactGREd.Parameters.Add("@NCredito", SqlDbType.Int).Value = NCredito;

                QryFactGREd.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryFactGREd.Parameters.Add("@CFDNCredito", SqlDbType.Int).Value = FolioC;
                QryFactGREd.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactGREd.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;
                QryFactGREd.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactGREd.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDXml"].Value = Xml;

                QryFactGREd.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactGREd.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactGREd.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Capturo"].Value = Capturo;
                QryFactGREd.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Fecha"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Hora"].Value = FechaEmision;
                QryFactGREd.Parameters.Add("@NCreditoTotal", SqlDbType.Decimal);
                QryFactGREd.Parameters["@NCreditoTotal"].Value = Total;

                QryFactGREd.Parameters.Add("@NCreditoIva", SqlDbType.Decimal).Value = NCreditoIva;

                QryFactGREd.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactGREd.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactGREd.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactGREd.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryFactGREd.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactGREd.Parameters.Add("@RetencionIva", SqlDbType.Decimal).Value = RetencionIva;
                QryFactGREd.Parameters.Add("@RetencionISR", SqlDbType.Decimal).Value = RetencionISR;
                QryFactGREd.Parameters.Add("@NCreditoIEPS", SqlDbType.Decimal).Value = NCreditoIEPS;
                QryFactGREd.Parameters.Add("@NCreditoSubtotal", SqlDbType.Decimal).Value = NCreditoSubtotal;

                QryFactGREd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        public void InsertaCfdi5(string Sucursal, string Caja, string CorteD, string CorteT, string Devolucion, string SerieC,
                               string FolioC, string SelloDigital, string Xml, string CadenaOriginal, string Certificado, string Capturo,
                               DateTime FechaEmision, Decimal Total, Decimal NCreditoIva, string UUID, string FechaTimbrado, string NoCertificadoSAT,
                               string SelloSAT, string RFC, string Anio, string Mes, string Dia, string NombreArchivoPdf, byte[] CodigoQR,
                               int UUIDCancelado, decimal NCreditoIEPS, decimal NCreditoSubtotal,
                                SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                String sFolioC = FolioC.ToString();
                sFolioC = sFolioC.PadLeft(6, Convert.ToChar("0"));
                SqlCommand QryFactGREd = new SqlCommand("Insert Into SAVDevCFD (Sucursal, Caja, CorteD, CorteT, Devolucion, SerieCFD, NCreditoCFD, NombreCFD,"
                + " CFDCancelado, CFDSelloDigital,CFDXML,CFDCadenaOriginal,CFDCertificado, AprobacionNumero,AprobacionAge, Capturo,FechaAlta,FechaAltaHora,"
                + "NCreditoTotal, NCreditoIva, TimbradoFolioFiscal, TimbradoFechaHora, CFDCertificadoSAT, CFDSelloDigitalSAT, TimbradoCodigoQR,CFDIVersion,"
                + " NCreditoIEPS,NCreditoSubtotal)Values(@Sucursal, @Caja, @CorteD, @CorteT, @Devolucion, @CFDSerie,  @CFDFactura,  @NombreCFD,"
                + "  @UUIDCancelado, @CFDSelloDigital,  @CFDXml,  @CFDCadenaOriginal,  @CFDCertificado, 0, 0, @Capturo, @Fecha,@Hora,@NCreditoTotal,@NCreditoIva, "
                + "@TimbradoFolioFiscal, @TimbradoFechaHora, @CFDCertificadoSAT, @CFDSelloDigitalSAT, @TimbradoCodigoQR,33,@NCreditoIEPS,@NCreditoSubtotal)", Coneccion);
                QryFactGREd.Parameters.Add("@Sucursal", SqlDbType.Int);
                QryFactGREd.Parameters["@Sucursal"].Value = Sucursal;
                QryFactGREd.Parameters.Add("@Caja", SqlDbType.Int);
                QryFactGREd.Parameters["@Caja"].Value = Caja;
                QryFactGREd.Parameters.Add("@CorteD", SqlDbType.Int);
                QryFactGREd.Parameters["@CorteD"].Value = CorteD;
                QryFactGREd.Parameters.Add("@CorteT", SqlDbType.Int);
                QryFactGREd.Parameters["@CorteT"].Value = CorteT;
                QryFactGREd.Parameters.Add("@Devolucion", SqlDbType.Int);
                QryFactGREd.Parameters["@Devolucion"].Value = Devolucion;

                QryFactGREd.Parameters.Add("@CFDSerie", SqlDbType.VarChar).Value = SerieC;
                QryFactGREd.Parameters.Add("@CFDFactura", SqlDbType.VarChar).Value = sFolioC;
                QryFactGREd.Parameters.Add("@NombreCFD", SqlDbType.VarChar).Value = NombreArchivoPdf + ".pdf";
                QryFactGREd.Parameters.Add("@UUIDCancelado", SqlDbType.Bit).Value = UUIDCancelado;

                QryFactGREd.Parameters.Add("@CFDSelloDigital", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigital"].Value = SelloDigital;

                QryFactGREd.Parameters.Add("@CFDXml", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDXml"].Value = Xml;

                QryFactGREd.Parameters.Add("@CFDCadenaOriginal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCadenaOriginal"].Value = CadenaOriginal;
                QryFactGREd.Parameters.Add("@CFDCertificado", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificado"].Value = Certificado;
                QryFactGREd.Parameters.Add("@Capturo", SqlDbType.VarChar);
                QryFactGREd.Parameters["@Capturo"].Value = Capturo;
                QryFactGREd.Parameters.Add("@Fecha", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Fecha"].Value = FechaEmision;

                QryFactGREd.Parameters.Add("@Hora", SqlDbType.DateTime);
                QryFactGREd.Parameters["@Hora"].Value = FechaEmision;

                QryFactGREd.Parameters.Add("@NCreditoTotal", SqlDbType.Decimal);
                QryFactGREd.Parameters["@NCreditoTotal"].Value = Total;
                QryFactGREd.Parameters.Add("@NCreditoIva", SqlDbType.Decimal);
                QryFactGREd.Parameters["@NCreditoIva"].Value = NCreditoIva;

                QryFactGREd.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                QryFactGREd.Parameters.Add("@TimbradoFechaHora", SqlDbType.VarChar);
                QryFactGREd.Parameters["@TimbradoFechaHora"].Value = FechaTimbrado;

                QryFactGREd.Parameters.Add("@CFDCertificadoSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDCertificadoSAT"].Value = NoCertificadoSAT;
                QryFactGREd.Parameters.Add("@CFDSelloDigitalSAT", SqlDbType.VarChar);
                QryFactGREd.Parameters["@CFDSelloDigitalSAT"].Value = SelloSAT;
                QryFactGREd.Parameters.Add("@TimbradoCodigoQR", SqlDbType.Image, CodigoQR.Length).Value = CodigoQR;

                QryFactGREd.Parameters.Add("@NCreditoIEPS", SqlDbType.Decimal).Value = NCreditoIEPS;
                QryFactGREd.Parameters.Add("@NCreditoSubtotal", SqlDbType.Decimal).Value = NCreditoSubtotal;

                QryFactGREd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }


        public void LeeFactCFD(string Serie, string Factura, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                FolioC = "";
                SqlDataReader Qry = null;
                SqlCommand Consulta = new SqlCommand("Select * From SAVFactCFD " +
                    " Where Serie = @Serie" +
                    "    And NumFac = @NumFac", Coneccion);
                Consulta.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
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
                    FolioC = Qry["CobroCFD"].ToString();
                    FechaAlta = (DateTime)Qry["FechaAlta"];
                    NombreCFD = Qry["NombreCFD"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró el Cobro: " + CobroMultiple;
                }
                Qry.Close();
            }
            catch (Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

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
                Error = "Error. Error al marcar como cancelada la Factura:" + Serie + Factura;
                Error += e.Message;
            }
        }

        public void ActualizaFactCFDSolCancelacion(string Serie, string Factura, string Mensaje, string Estatus, SqlConnection Coneccion)
        {
            string lSqlCad = "";
            try
            {
                Error = "";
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
                Error = "Error. Error al actualizar FactC y CFD:" + Serie + Factura + ",Sql:" + lSqlCad;
                Error = Error + "." + e.Message;
            }
        }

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
                Error = "Error. Error al marcar como cancelada la Venta:" + Sucursal + "-" + Caja + "-" + CorteD + "-" + CorteT + "-" + Venta;
                Error += e.Message;
            }
        }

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
                Error = "Error. Error al marcar como cancelada la Nota de Crédito:" + Serie + NotaCredito;
                Error += e.Message;
            }
        }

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


        public string NombreCFD = "";
    }
}
