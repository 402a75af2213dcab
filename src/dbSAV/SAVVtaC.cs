using System;
using System.Xml.Serialization;
using System.Net.Security;
using System.Net.Mail;
using QRCoder;
using Array = System.Array;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mime;

namespace ZalreDex.dbSAV
{
    #region Class SAVParam

    class SAVParam
    {
        public string RutaArchivos = "";
        public string RutaArchivosRec = "";
        public string Error = "";
        public string ErrorC = "";
        public bool DirectorioFacElectronicaAgeMes;
        public bool DirectorioCobroElectronicoAgeM;
        public bool DirectorioCPMElectronicaAgeMes;
        public string RutaArchivosCobro = "";
        public string DirectorioCPMElectronica = "";
        public bool FacturaDiariaDesglose;
        public string MailServer = "";
        public string MailEmail = "";
        public string MailEmailNombre = "";
        public string MailUsername = "";
        public string MailPassword = "";
        public string MailServerPort = "";
        public string MailCopia = "";
        public int ComercialOrdenPartidas;
        public string MailTLS = "";

        public void LeeParametros(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVParam ", Coneccion);
                vSQLReader = cmdSelect.ExecuteReader();
                vSQLReader.Read();
                this.RutaArchivos = vSQLReader["DirectorioFactElectronica"].ToString();
                this.RutaArchivosRec = vSQLReader["DirectorioRecElectronica"].ToString();
                this.DirectorioFacElectronicaAgeMes = (Boolean)vSQLReader["DirectorioFacElectronicaAgeMes"];
                this.ComercialOrdenPartidas = (Int16)vSQLReader["ComercialOrdenPartidas"];
                this.FacturaDiariaDesglose = (Boolean)vSQLReader["FacturaDiariaDesglose"];
                this.RutaArchivosCobro = vSQLReader["DirectorioCobroElectronico"].ToString();
                this.DirectorioCobroElectronicoAgeM = (Boolean)vSQLReader["DirectorioCobroElectronicoAgeM"];
                this.MailServer = vSQLReader["MailServer"].ToString();
                this.MailEmail = vSQLReader["MailEmail"].ToString();
                this.MailEmailNombre = vSQLReader["MailEmailNombre"].ToString();
                this.MailUsername = vSQLReader["MailUsername"].ToString();
                this.MailPassword = vSQLReader["MailPassword"].ToString();
                this.MailServerPort = vSQLReader["MailServerPort"].ToString();
                this.MailCopia = vSQLReader["MailCopia"].ToString();
                this.DirectorioCPMElectronica = vSQLReader["DirectorioCPMElectronica"].ToString();
                this.DirectorioCPMElectronicaAgeMes = (Boolean)vSQLReader["DirectorioCPMElectronicaAgeMes"];
                this.MailTLS = vSQLReader["MailTLS"].ToString();
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message+"."+this.ErrorC;
            }
        }
    }

    #endregion

    #region Class SAVProveedor
    class SAVProveedor
    {
        public string Error = "";
        public bool RecepOCAjustes;
        public bool NCDescuentosAut;

        public void LeeProveedor(string Proveedor, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVProveedor Where Clave = @Clave ", Coneccion);
                cmdSelect.Parameters.Add("@Clave", SqlDbType.VarChar).Value = Proveedor ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.RecepOCAjustes = (Boolean)vSQLReader["RecepOCAjustes"];
                    this.NCDescuentosAut = (Boolean)vSQLReader["NCDescuentosAut"];
                }
                else
                {
                    this.Error = "Error.No se encontró el Proveedor: " + Proveedor;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }
        
    }
    #endregion

    #region Class SAVRecC
    class SAVRecC
    {
        public string Error = "";
        public string NombreArchivo = "";
        public string RFCRecepcion = "";
        public decimal NCredito;
        public decimal TotalRecepcion;
        public string Proveedor = "";
        StrWrite Str = new StrWrite();
        public decimal DescuentoIncluidoCImp;
        public string Sucursal = "";

        public void LeeRecC(string Serie ,string NumRec ,SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec", Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.NombreArchivo = vSQLReader["FacturaElectronica"].ToString();
                    this.RFCRecepcion = vSQLReader["RFC"].ToString();
                    this.TotalRecepcion = (decimal)vSQLReader["Total"];
                    this.NCredito = (decimal)vSQLReader["NCredito"];
                    this.Proveedor =vSQLReader["Proveedor"].ToString();
                    this.DescuentoIncluidoCImp = (decimal)vSQLReader["DescuentoIncluidoCImp"];
                    this.Sucursal = vSQLReader["Sucursal"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró la Recepción de la Factura: " + NumRec;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }

        public Boolean RecepcionValida(string Serie,string NumRec, string Total, string RFC, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec   And Replace(Replace(RFC,'-',''),' ','') = @RFC", Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                cmdSelect.Parameters.Add("@RFC", SqlDbType.VarChar).Value = RFC ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Close();
                    return true;
                }
                else
                {
                    vSQLReader.Close();
                    return false;
                }
            }
            catch(Exception Ex)
            {
                return false;
            }
        }

        public Boolean RecepcionValidaTolerancia(string Serie, string NumRec, string Total, string RFC, decimal Tolerancia, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec  And Abs(Total - Convert(decimal(38,6), @Total)) <= @Tolerancia + NCredito",  Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                cmdSelect.Parameters.Add("@Total", SqlDbType.VarChar).Value = Total;
                cmdSelect.Parameters.Add("@Tolerancia", SqlDbType.Decimal).Value = Tolerancia;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Close();
                    return true;
                }
                else
                {
                    vSQLReader.Close();
                    return false;
                }
            }
            catch (Exception Ex)
            {
                return false;
            }
        }

        public void ActualizaRecC(string Serie, string NumRec, string Valida, string Estatus, string UUID, float FacturaElectronicaTotal, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVRecC Set FacturaElectronicaValida = @FacturaElectronicaValida, FacturaElectronicaEstatus = @FacturaElectronicaEstatus,FacturaElectronicaEstatusFecha = @FacturaElectronicaEstatusFecha, TimbradoFolioFiscal = @TimbradoFolioFiscal, FacturaElectronicaTotal = @FacturaElectronicaTotal  Where Serie = @Serie   And NumRec = @NumRec", Coneccion);
                cmdUpdate.Parameters.Add("@FacturaElectronicaValida", SqlDbType.Int);
                cmdUpdate.Parameters["@FacturaElectronicaValida"].Value = Valida;
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatus", SqlDbType.VarChar);
                cmdUpdate.Parameters["@FacturaElectronicaEstatus"].Value = Estatus;
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatusFecha", SqlDbType.DateTime);
                cmdUpdate.Parameters["@FacturaElectronicaEstatusFecha"].Value = DateTime.Now;
                cmdUpdate.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                cmdUpdate.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                cmdUpdate.Parameters.Add("@FacturaElectronicaTotal", SqlDbType.Float);
                cmdUpdate.Parameters["@FacturaElectronicaTotal"].Value = FacturaElectronicaTotal;
                cmdUpdate.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdUpdate.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error. " + Ex.Message;
            }
        }
    }
    #endregion

    #region Class SAVSucursal
    class SAVSucursal
    {
        public string Error = "";

        public string LeeRFCSucursal(string Sucursal,SqlConnection Coneccion)
        {
            string RFC = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVSucursal Where Sucursal = @Sucursal ", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    RFC = vSQLReader["RFC"].ToString();
                }
                vSQLReader.Close();
                return RFC;
            }
            catch (Exception Ex)
            {
                this.Error = "Error."+Ex.Message;
                return RFC;
            }
        }
    }
    #endregion

    #region Class SAVTempEmail
    class SAVTempEmail
    {
        public string Error = "";
        public string Fecha = "";
        public string Hora = "";
        public string EmailFrom = "";
        public string EmailTo ="";
        public string Subject = "";
        public string Mensaje = "";
        public string Envio = "";
        public string Modulo = "";
        public string Attachment01 = "";
        public string Attachment02 = "";
        public string Attachment03 = "";
        public string Attachment04 = "";
        public string Attachment05 = "";
        public string Attachment06 = "";
        public string Attachment07 = "";
        public string Attachment08 = "";
        public string Attachment09 = "";
        public string Attachment10 = "";
        public string MailServer = "";
        public string MailUsername = "";
        public string MailPassword = "";
        public string MailServerPort = "";
        public string MailCopia = "";

        public void LeeTempEmail(string Folio, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVTempEmail Where Folio = @Folio", Coneccion);
                cmdSelect.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.Fecha = vSQLReader["Fecha"].ToString();
                    this.Hora = vSQLReader["Hora"].ToString();
                    this.EmailFrom = vSQLReader["EmailFrom"].ToString();
                    this.EmailTo = vSQLReader["EmailTo"].ToString();
                    this.Subject = vSQLReader["Subject"].ToString();
                    this.Mensaje = vSQLReader["Mensaje"].ToString();
                    this.Envio = vSQLReader["Envio"].ToString();
                    this.Modulo = vSQLReader["Modulo"].ToString();
                    this.Attachment01 = vSQLReader["Attachment01"].ToString();
                    this.Attachment02 = vSQLReader["Attachment02"].ToString();
                    this.Attachment03 = vSQLReader["Attachment03"].ToString();
                    this.Attachment04 = vSQLReader["Attachment04"].ToString();
                    this.Attachment05 = vSQLReader["Attachment05"].ToString();
                    this.Attachment06 = vSQLReader["Attachment06"].ToString();
                    this.Attachment07 = vSQLReader["Attachment07"].ToString();
                    this.Attachment08 = vSQLReader["Attachment08"].ToString();
                    this.Attachment09 = vSQLReader["Attachment09"].ToString();
                    this.Attachment10 = vSQLReader["Attachment10"].ToString();
                    this.MailServer = vSQLReader["MailServerHost"].ToString();
                    this.MailUsername = vSQLReader["MailUserName"].ToString();
                    this.MailPassword = vSQLReader["MailPassword"].ToString();
                    this.MailServerPort = vSQLReader["MailServerPort"].ToString();
                    this.MailCopia = vSQLReader["MailCopia"].ToString();
                }
                vSQLReader.Close();
            }
            catch (Exception Ex)
            {
                this.Error = "Error."+ Ex.Message;
            }
        }

        public string IfStr(Boolean Value, string ValueIfTrue, string ValueIfFalse)
        {
            if (Value == true)
                return ValueIfTrue;
            else
                return ValueIfFalse;
        }

        public void ActualizaTempEmail(string Folio,Boolean ExisteError,string MsjError,SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVTempEmail Set "+
                    IfStr(ExisteError,"Enviado = 0 ,Error = @Error ","Enviado = 1 ")+
                    "Where Folio = @Folio", Coneccion);
                cmdUpdate.Parameters.Add("@Error", SqlDbType.VarChar).Value = MsjError ?? "";
                cmdUpdate.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio;
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error."+Ex.Message;
            }
        }
    }

    #endregion

    #region Class SAVUsuario
    class SAVUsuario
    {
        public string Error ="";
        public void LeeUsuario(string UserId, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select Usuario From SAVUsuario Where UserId = @UserId ", Coneccion);
                cmdSelect.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.Capturo = vSQLReader["Usuario"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró el Usuario: " + UserId;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }

        public string Capturo = "";
    }
    #endregion

    #region Class SAVValeDescuentoLog
    class SAVValeDescuentoLog
    {
        public string Error = "";
        public string AplicadoSucursal = "";
        public Boolean Aplicado;
        public Boolean ErrorVale;
        public string Mensaje = "";

        public void InsertaValeDescuentoLog(string Transaccion, string Sucursal, string Folio, string Estatus, Boolean Aplicado
            , string AplicadoSucursal, Boolean ValidoSucursal, Boolean ErrorVale, string Mensaje, decimal MontoVale, string UserId, decimal AplicadoMonto, SqlConnection Coneccion)
        {
            Error = "";
            try
            {
                SqlCommand cmdInsert = new SqlCommand("Insert Into SAVValeDescuentoLog " +
                    "(Transaccion" +
                    ",Sucursal" +
                    ",Folio" +
                    ",Estatus" +
                    ",Aplicado" +
                    ",AplicadoSucursal" +
                    ",ValidoSucursal" +
                    ",Error" +
                    ",Mensaje" +
                    ",Monto" +
                    ",UserId" +
                    ",AplicadoMonto" +
                    ",Fecha" +
                    ",Hora" +
                    ")" +
                    "Values(@Transaccion,@Sucursal,@Folio,@Estatus,@Aplicado,@AplicadoSucursal,@ValidoSucursal,@Error,@Mensaje,@Monto,@UserId,@AplicadoMonto,DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE()))" +
                    ",Convert(char(5), GetDate(), 108)" +
                    ")", Coneccion);
                cmdInsert.Parameters.Add("@Transaccion", SqlDbType.Int).Value = int.Parse(Transaccion);
                cmdInsert.Parameters.Add("@Sucursal", SqlDbType.Int).Value =int.Parse(Sucursal);
                cmdInsert.Parameters.Add("@Folio", SqlDbType.Int).Value = int.Parse(Folio);
                cmdInsert.Parameters.Add("@Estatus", SqlDbType.VarChar).Value = Estatus;
                cmdInsert.Parameters.Add("@Aplicado", SqlDbType.Bit).Value = Aplicado;
                cmdInsert.Parameters.Add("@AplicadoSucursal", SqlDbType.Int).Value = int.Parse(AplicadoSucursal);
                cmdInsert.Parameters.Add("@ValidoSucursal", SqlDbType.Bit).Value = ValidoSucursal;
                cmdInsert.Parameters.Add("@Error", SqlDbType.Bit).Value = ErrorVale;
                cmdInsert.Parameters.Add("@Mensaje", SqlDbType.VarChar).Value = Mensaje;
                cmdInsert.Parameters.Add("@Monto", SqlDbType.Decimal).Value = MontoVale;
                cmdInsert.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId;
                cmdInsert.Parameters.Add("@AplicadoMonto", SqlDbType.Decimal).Value = AplicadoMonto;
                cmdInsert.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error. InsertaValeDescuentoLog:" + Ex.Message;
            }
        }

        public void LeeValeDescuentoLog(string Transaccion, string Sucursal ,string Folio, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVValeDescuentoLog " +
                    " Where Transaccion = @Transaccion" +
                    "   And Sucursal = @Sucursal" +
                    "   And Folio = @Folio", Coneccion);
                cmdSelect.Parameters.Add("@Transaccion", SqlDbType.VarChar).Value = Transaccion ?? "";
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdSelect.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.Aplicado =(Boolean)vSQLReader["Aplicado"];
                    this.AplicadoSucursal = vSQLReader["AplicadoSucursal"].ToString();
                    this.Mensaje = vSQLReader["Mensaje"].ToString();
                    this.ErrorVale = (Boolean)vSQLReader["Error"];
                }
                else
                {
                    this.Error = "Error.No se encontró la transacción del Vale: " + Transaccion+"-"+Folio;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }
        
    }    
    #endregion

    #region Class SAVVtaC
    class SAVVtaC
    {
        public string Error = "";
        public string CondicionesDePago = "";
        public string Cliente = "";
        public decimal SubTotal;
        public decimal Descuento;
        public string MotivoDescuento ="";
        public decimal Total;
        public decimal IVA;
        public decimal IEPS;
        public decimal TotalImpuestosTrasladados;
        public Boolean DescuentoSpecified;
        public string Moneda = "";
        public decimal TipoCambio =1;
        public string TotalLetra = "";
        public string Vendedor = "";
        public string Comentario = "";
        public string Referencia = "";
        public string MetododePago = "";
        public string NumCtaPago = "";
        public string Sql = "";
        public string FormaDePago = "";
        public string UsoCFDI = "";
        private int NumFac;
        public DateTime FechaFactura;
        public Boolean TotalImpuestosTrasladadosSpecified;

        public int LeeNumFacVtaC(string Factura, SqlConnection Coneccion)
        {
            try
            {
                string[] SucCajaCorTra = Factura.Split('-');
                string Sucursal = SucCajaCorTra[0].ToString();
                string Caja = SucCajaCorTra[1].ToString();
                string CorteD = SucCajaCorTra[2].ToString();
                string CorteT = SucCajaCorTra[3].ToString();
                string Venta = SucCajaCorTra[4].ToString();
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVVtaC " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Venta = @Venta", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal;
                cmdSelect.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja;
                cmdSelect.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD;
                cmdSelect.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT;
                cmdSelect.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.NumFac = (int)vSQLReader["NumFac"];
                }
                else
                {
                    this.NumFac = 0;
                }
                vSQLReader.Close();
                return NumFac;
            }
            catch (Exception ex)
            {
                return NumFac;
            }
        }

        public string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion)
        {
            string Clave = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select ClaveSAT " +
                    "From SAVMoneda Where Nombre = @Nombre ", 
                    Coneccion);
                cmdSelect.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    Clave = vSQLReader["ClaveSAT"].ToString();
                    vSQLReader.Close();
                    return Clave;
                }
                else
                {
                    vSQLReader.Close();
                    return Clave;
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public void LeeVtaC(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            try
            {
                string Fecha = "";
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select CONVERT(VARCHAR(10),FacturadoFecha,111)+' '+CONVERT(CHAR(8), FacturadoFechaHora, 108)+'.000' As FechaC, * From SAVVtaC " +
                    " Where Sucursal = @Sucursal" +
                    "   And Caja = @Caja" +
                    "   And CorteD = @CorteD" +
                    "   And CorteT = @CorteT" +
                    "   And Venta = @Venta", Coneccion);
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdSelect.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdSelect.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdSelect.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdSelect.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.SubTotal =Math.Round((decimal)vSQLReader["Total"] , 2)- Math.Round((decimal)vSQLReader["IvaIncluido"],2) - Math.Round((decimal)vSQLReader["IepsIncluido"], 2);
                    this.Descuento = Math.Round(((decimal)vSQLReader["DescuentoIncluido"]),2);
                    this.DescuentoSpecified = ((decimal)vSQLReader["DescuentoIncluido"]) > 0;
                    this.SubTotal = this.SubTotal + this.Descuento;
                    if (this.DescuentoSpecified == true)
                        this.MotivoDescuento = "Descuento";
                    this.Total = Math.Round((decimal)vSQLReader["Total"], 2,MidpointRounding.AwayFromZero);
                    this.IVA = Math.Round((decimal)vSQLReader["IvaIncluido"], 2, MidpointRounding.AwayFromZero);
                    this.IEPS = Math.Round((decimal)vSQLReader["IepsIncluido"], 2, MidpointRounding.AwayFromZero);
                    this.TotalImpuestosTrasladados = this.IVA + this.IEPS;
                    this.TotalImpuestosTrasladadosSpecified = this.TotalImpuestosTrasladados > 0;
                    this.Cliente = vSQLReader["Cliente"].ToString();
                    Fecha = vSQLReader["FechaC"].ToString();
                    Fecha = Fecha.Replace("/", "-");
                    this.FechaFactura = DateTime.Parse(Fecha);
                    this.Moneda = vSQLReader["Moneda"].ToString().Trim();
                    this.TotalLetra = vSQLReader["TotalLetra"].ToString();
                    this.Vendedor = vSQLReader["Vendedor"].ToString();
                    this.NumCtaPago = vSQLReader["NumCtaPago"].ToString();
                    this.NumFac = (int)vSQLReader["NumFac"];
                    if(this.Moneda!="PESOS")
                        this.TipoCambio = (decimal)vSQLReader["Paridad"];
                    this.Moneda = ObtieneClaveMoneda(this.Moneda, Coneccion1);
                    this.CondicionesDePago = "CONTADO";
                    this.MetododePago = "PUE";
                    this.FormaDePago = vSQLReader["FormaDePago"].ToString();
                    this.UsoCFDI = vSQLReader["UsoCFDI"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró la factura: "+Sucursal+"-"+Caja+"-"+CorteD+"-"+CorteT+"-"+Venta ;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }

        public void ActualizaVtaC(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, string SerieC, string FolioC, string CFDIVersion, SqlConnection Coneccion)
        {
            try
            {
                this.Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVVtaC " +
                    "SET SerieCFD = @SerieCFD," +
                    "FacturaCFD = @FacturaCFD, CFDIVersion = @CFDIVersion " +
                    "Where Sucursal = @Sucursal " +
                    " And Caja = @Caja " +
                    " And CorteD = @CorteD " +
                    " And CorteT = @CorteT " +
                    " And Venta = @Venta ", Coneccion);
                cmdUpdate.Parameters.Add("@SerieCFD", SqlDbType.VarChar);
                cmdUpdate.Parameters["@SerieCFD"].Value = SerieC;
                cmdUpdate.Parameters.Add("@FacturaCFD", SqlDbType.VarChar);
                cmdUpdate.Parameters["@FacturaCFD"].Value = FolioC;
                cmdUpdate.Parameters.Add("@CFDIVersion", SqlDbType.VarChar).Value = CFDIVersion;
                cmdUpdate.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdUpdate.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdUpdate.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdUpdate.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdUpdate.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                this.Error ="Error."+ Ex.Message;
            }
        }

        public void ActualizaVtaCCancelacion(string Sucursal, string Caja, string CorteD, string CorteT, string Venta, DateTime CFDICanceladoFecha, SqlConnection Coneccion)
        {
            try
            {
                this.Error = "";
                SqlCommand cmdUpdate = new SqlCommand("Update SAVVtaC " +
                    "SET CFDCancelado = 1, CFDICanceladoFecha = @CFDICanceladoFecha " +
                    "Where Sucursal = @Sucursal " +
                    " And Caja = @Caja " +
                    " And CorteD = @CorteD " +
                    " And CorteT = @CorteT " +
                    " And Venta = @Venta ", Coneccion);
                cmdUpdate.Parameters.Add("@CFDICanceladoFecha", SqlDbType.DateTime);
                cmdUpdate.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                cmdUpdate.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdUpdate.Parameters.Add("@Caja", SqlDbType.VarChar).Value = Caja ?? "";
                cmdUpdate.Parameters.Add("@CorteD", SqlDbType.VarChar).Value = CorteD ?? "";
                cmdUpdate.Parameters.Add("@CorteT", SqlDbType.VarChar).Value = CorteT ?? "";
                cmdUpdate.Parameters.Add("@Venta", SqlDbType.VarChar).Value = Venta ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                this.Error ="Error."+ Ex.Message;
            }
        }

    }

    #endregion


}
