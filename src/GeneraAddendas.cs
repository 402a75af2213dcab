/*
 * Adds a buyer-specific XML addenda or complement to a CFDI invoice and places it just before the
 * closing cfdi:Comprobante tag. There are two paths. The string path starts in
 * GeneraAddendaStrXml, which picks a builder by addenda code, and returns the new document in
 * xmlString. The file path starts in GeneraAddenda, which reads a CFDI file and writes a copy with
 * the addenda inserted. Each builder first runs readers that parse the CFDI header, taxes and
 * concepts and query the invoice, customer and product tables. The readers pass their results only
 * through the instance fields, so the builders depend on which readers ran before them. Failures
 * are mostly recorded in Error and NivelError rather than thrown, and callers decide success from
 * those two fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Security;

namespace ZalreDex
{
    class GeneraAddendas
    {
        /// <summary>
        /// Becomes the documentStatus attribute: "ORIGINAL", or "REEMPLAZA" when the invoice header
        /// names an invoice that this one replaces.
        /// </summary>
        string TipoAddenda = "";
        /// <summary>
        /// Builders append to this with +=, so any text already in it stays at the front of the
        /// next addenda they produce.
        /// </summary>
        string NodoAddenda = "";
        string TipoDocumento = "INVOICE";
        string NoProveedor = "";
        /// <summary>
        /// Currency code read from the Comprobante Moneda attribute and emitted as currencyISOCode.
        /// </summary>
        string Moneda = "";
        /// <summary>
        /// Header purchase order from SAVFactC. It is emitted as the ON reference and used as the
        /// fallback when a detail row has no order of its own.
        /// </summary>
        string OrdCompraC = "";
        string Total = "";
        string SubTotal = "";
        /// <summary>
        /// Line-item markup that LeePartidasStr or LeePartidas appends, one lineItem per concept.
        /// It is spliced into the addenda between the allowanceCharge and the totals.
        /// </summary>
        string Partidas = "";
        string noIdentificacion = "";
        string Unidad = "";
        string Cantidad = "";
        string Descripcion = "";
        string ValorUnitario = "";
        string IVA = "";
        /// <summary>
        /// Rate from the Comprobante-level transfer tax: TasaOCuota of the "002" entry on the
        /// string path, or tasa of the "IVA" entry on the file path. The per-line tax figures use
        /// it.
        /// </summary>
        string PorcIva = "";
        string Traslados = "";
        string IEPS = "";
        string PorcIeps = "";
        string IVAR = "";
        string TrasladosR = "";
        string Importe = "";
        /// <summary>
        /// Number of child nodes under cfdi:Conceptos, counting every node the parser kept there.
        /// </summary>
        int CountConceptos = 0;
        /// <summary>
        /// Filled through StrToIntDef, so a null or non-numeric column gives 0, and 0 selects the
        /// ORIGINAL status.
        /// </summary>
        int NumfacSustituye = 0;
        string SerieSustituye = "";
        string IVAC = "";
        string PorcIvaC = "";
        /// <summary>
        /// Progress marker. Methods overwrite it with a step label before each risky step, so after
        /// an exception it names the last step reached. LeePartidasStr empties it on success, and
        /// GeneraAddendaStrXml treats any text left in it as a failure.
        /// </summary>
        public string NivelError = "";
        /// <summary>
        /// The database helpers store failure text here instead of throwing. Later steps may
        /// overwrite it or clear it.
        /// </summary>
        public string Error = "";
        /// <summary>
        /// The buyer, seller, ship-to and address fields from here to CP are filled by LeeCliente
        /// from one customer row. They keep their earlier values when no row is found.
        /// </summary>
        string Glnbuyer = "";
        string Glnseller = "";
        string GlnshipTo = "";
        string Name = "";
        string StreetAddress = "";
        string Ciudad = "";        
        string CP = "";
        string Cliente = "";
        string Requisicion = "";
        /// <summary>
        /// Running decimal sum of each concept's Importe for addenda code "1". No method here sets
        /// it back to zero.
        /// </summary>
        decimal ImporteTotal = 0;
        
        /// <summary>
        /// Result document: the input CFDI text with the node inserted before its closing
        /// Comprobante tag, or, after GeneraAddenda, the text of the file it wrote.
        /// </summary>
        public string xmlString = "";
        /// <summary>
        /// Used only when ObtieneOrdCompraC catches an exception, where the error text is passed to
        /// WriteStr together with R.
        /// </summary>
        StrWrite Str = new StrWrite();
        string R = Globales.R;
        /// <summary>
        /// Loads the CFDI from the path made by joining folder and file name, so the folder must
        /// end with its separator. A missing attribute throws inside the try and is ignored. Moneda
        /// is read first, so a missing subTotal leaves Moneda set but SubTotal and Total unchanged.
        /// </summary>
        public void LeeXml(string RutaDocumentoXml, string NombreDocumentoXml)
        {
            XmlDocument LecturaXml = new XmlDocument();
            LecturaXml.Load(RutaDocumentoXml + NombreDocumentoXml);            
            XmlNodeList nodoComprobante = LecturaXml.GetElementsByTagName("cfdi:Comprobante");
            for (int Cont = 0; Cont < nodoComprobante.Count; Cont++)
            {
                try
                {
                    Moneda = nodoComprobante[Cont].Attributes["Moneda"].Value;
                    SubTotal = nodoComprobante[Cont].Attributes["subTotal"].Value;
                    Total = nodoComprobante[Cont].Attributes["total"].Value;
                }
                catch (Exception ex) { }
            }
        }
        /// <summary>
        /// Same reads as LeeXml, but from a string. It uses the lower-case names subTotal and
        /// total, while LeePartidasStr later tries the capitalized Total.
        /// </summary>
        public void LeeStrXml(string Xml)
        {
            XmlDocument LecturaXml = new XmlDocument();
            LecturaXml.LoadXml(Xml);            
            XmlNodeList nodoComprobante = LecturaXml.GetElementsByTagName("cfdi:Comprobante");
            for (int Cont = 0; Cont < nodoComprobante.Count; Cont++)
            {
                try
                {
                    Moneda = nodoComprobante[Cont].Attributes["Moneda"].Value;
                    SubTotal = nodoComprobante[Cont].Attributes["subTotal"].Value;
                    Total = nodoComprobante[Cont].Attributes["total"].Value;
                }
                catch (Exception ex) { }
            }
        }
        /// <summary>
        /// Returns the purchase order of one detail row, found by series, invoice number and
        /// product code in SAVFactD. When no row exists or its OrdCompra is empty, it returns the
        /// fallback OrdCompra_O. Not-found also sets Error but still returns the fallback; a
        /// database exception returns "" with Error set.
        /// </summary>
        String ObtieneOrdCompraD(String Serie_O, String Factura_O, String noIdentificacion_O, String OrdCompra_O, SqlConnection Coneccion_O)
        {
            String OrdCompra = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select * From SAVFactD " +
                                                    " Where Serie = @Serie " +
                                                    "   And NumFac = @NumFac " +
                                                    "   And Producto = @Producto", Coneccion_O);
                // Coalescing to "" matters because AddWithValue with a null value sends a
                // parameter with no value and the command fails. An empty key simply matches no
                // row.
                sqlCmd.Parameters.AddWithValue("@Serie", Serie_O ?? "");
                sqlCmd.Parameters.AddWithValue("@NumFac", Factura_O ?? "");
                sqlCmd.Parameters.AddWithValue("@Producto", noIdentificacion_O ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    // Only the first matching row is read, even when the product appears on
                    // several detail lines of the invoice.
                    vSQLReader.Read(); 
                    OrdCompra = vSQLReader["OrdCompra"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la factura: " + Serie_O + "-" + Factura_O;
                }
                // The reader is closed before the next command on the same connection, because a
                // SqlConnection without MARS allows only one open reader.
                vSQLReader.Close();
                // A DBNull column converts to "", so null and empty both fall back. For example,
                // an empty column with OrdCompra_O "PO7" returns "PO7".
                if (OrdCompra == "") { OrdCompra = OrdCompra_O; }
                return OrdCompra;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Joins every distinct non-null OrdCompra of the invoice's detail rows into one string.
        /// With no rows it returns OrdCompra_O. On an exception it also sends the error text to
        /// Str.WriteStr.
        /// </summary>
        String ObtieneOrdCompraC(String Serie_O, String Factura_O, String OrdCompra_O, SqlConnection Coneccion_O)
        {
            String OrdCompra = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select distinct OrdCompra From SAVFactD " +
                                                    " Where Serie = @Serie " +
                                                    "   And NumFac = @NumFac " +
                                                    "   And OrdCompra Is Not Null", Coneccion_O);
                sqlCmd.Parameters.AddWithValue("@Serie", Serie_O ?? "");
                sqlCmd.Parameters.AddWithValue("@NumFac", Factura_O ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    while (vSQLReader.Read())
                    {
                        // Each value gets a leading comma, so the built string always starts with
                        // one comma, which the next step removes.
                        OrdCompra = OrdCompra + "," + vSQLReader["OrdCompra"].ToString();
                    }
                    // For rows "A" and "B", ",A,B" becomes "A,B", and the replace then turns it
                    // into "A>'ON'>B". A single row "A" stays "A". Any comma inside an order value
                    // is replaced as well.
                    OrdCompra = OrdCompra.Substring(1, OrdCompra.Length - 1);
                    OrdCompra = OrdCompra.Replace(",", ">'ON'>");
                }
                else
                {
                    OrdCompra = OrdCompra_O;
                }
                vSQLReader.Close();
                return OrdCompra;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                Str.WriteStr(Error, R);
                return "";
            }
        }
        /// <summary>
        /// Returns SAVProducto.Unidad2Valor for a product code, or "" when the product is missing.
        /// LeePartidasStr emits it as the NUM_CONSUMER_UNITS quantity.
        /// </summary>
        String LeeUnidad2Valor(String Codigo, SqlConnection Coneccion)
        {
            String Unidad2Valor = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select Unidad2Valor From SAVProducto " +
                                                    " Where Codigo = @Codigo", Coneccion);
                sqlCmd.Parameters.AddWithValue("@Codigo", Codigo ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    vSQLReader.Read();
                    Unidad2Valor = vSQLReader["Unidad2Valor"].ToString();
                }
                vSQLReader.Close();
                return Unidad2Valor;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
            return Unidad2Valor;
        }
        /// <summary>
        /// Returns the first equivalent code of the product that starts with AH and has
        /// Equivalencia = 1, or "" when none matches. LeePartidasStr uses it both as the gtin and
        /// as the buyer-assigned item id.
        /// </summary>
        String LeeCodigoEquivalente(String Codigo, SqlConnection Coneccion)
        {
            String CodigoEquivalente = "";
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select CodigoEquivalente From SAVProductoE " +
                                                    " Where Codigo = @Codigo " +
                                                    "   And CodigoEquivalente like 'AH%' " +
                                                    "   And Equivalencia = 1", Coneccion);
                sqlCmd.Parameters.AddWithValue("@Codigo", Codigo ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    vSQLReader.Read();
                    // Replace removes every "AH" in the value, not only the prefix. For example,
                    // "AH75012" gives "75012" and "AH12AH3" gives "123".
                    CodigoEquivalente = vSQLReader["CodigoEquivalente"].ToString().Replace("AH","");
                }
                vSQLReader.Close();
                return CodigoEquivalente;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return CodigoEquivalente;
            }
        }
        /// <summary>
        /// Copies one SAVCliente row into the buyer, seller, ship-to, name, street, city and
        /// postal-code fields. The Cliente key comes from LeeFacturaFactC, which must run first or
        /// the lookup uses an empty key.
        /// </summary>
        void LeeCliente(String Cliente, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select * From SAVCliente " +
                                                    " Where Clave = @Clave ", Coneccion);
                sqlCmd.Parameters.AddWithValue("@Clave", Cliente ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    vSQLReader.Read();
                    this.Glnbuyer = vSQLReader["Auxiliar1A"].ToString();
                    this.Glnseller = vSQLReader["Auxiliar3A"].ToString();
                    this.GlnshipTo = vSQLReader["Auxiliar2A"].ToString();
                    this.Name = vSQLReader["RadioBeep"].ToString();
                    this.StreetAddress = vSQLReader["CredencialElector"].ToString();
                    this.Ciudad = vSQLReader["Ciudad"].ToString();
                    this.CP = vSQLReader["CURP"].ToString();                    
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }
        /// <summary>
        /// Parses the CFDI string in two separately guarded passes, taxes and then concepts, so a
        /// failed tax pass still lets line items build with whatever rates were set. For each
        /// concept it normalizes the quantity, runs the product lookups on Coneccion1 and the order
        /// lookup on Coneccion, and for Addenda "1" appends a lineItem to Partidas. When a concept
        /// lacks an attribute, the matching field keeps the value from the previous concept.
        /// </summary>
        public void LeePartidasStr(String Addenda, String Serie, String Factura, String Xml, String RFCCliente, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            String UnidadxCaja = "";
            String CodigoEquivalente = "";
            Int32 I = 0;
            String[] Valor = new String[2];
            Boolean Falla = false;

            // Both markers are reset at entry so the caller's success check reflects only this
            // run.
            Error = "";
            NivelError = "0";
            XmlDocument LecturaXml = new XmlDocument();
            LecturaXml.LoadXml(Xml);
            NivelError = "cfdi:Comprobante";
            XmlNodeList nodoComprobante = LecturaXml.GetElementsByTagName("cfdi:Comprobante");
            for (int Cont = 0; Cont < nodoComprobante.Count; Cont++)
            {
                // Tries the capitalized Total attribute. If it is absent, the exception is ignored
                // and the value LeeStrXml stored stays.
                try { Total = nodoComprobante[Cont].Attributes["Total"].Value; } catch (Exception ex) { }
            }
            // Busca Impuestos
            try
            {
                NivelError = "cfdi:Impuestos";
                // Enumerating the document yields its top-level nodes, and only their direct
                // children are checked. So only the Comprobante-level cfdi:Impuestos matches, not
                // the per-concept taxes nested under cfdi:Conceptos.
                foreach (XmlNode NodoRaiz in LecturaXml)
                {
                    foreach (XmlNode Nodos in NodoRaiz.ChildNodes)
                    {
                        if (Nodos.Name == "cfdi:Impuestos")
                        {                            
                            NivelError = "5";
                            foreach (XmlNode NodosHijos in Nodos.ChildNodes)
                            {
                                if (NodosHijos.Name == "cfdi:Traslados")
                                {
                                    NivelError = "6";
                                    foreach (XmlNode NodosHijos1 in NodosHijos.ChildNodes)
                                    {
                                        // A Traslado with no Impuesto attribute throws here. That
                                        // ends the whole tax pass and sets Falla, leaving the
                                        // rates found so far in place.
                                        if (NodosHijos1.Attributes["Impuesto"].Value == "002")
                                        {
                                            NivelError = "7";
                                            PorcIva = NodosHijos1.Attributes["TasaOCuota"].Value;
                                            PorcIvaC = NodosHijos1.Attributes["TasaOCuota"].Value;
                                            IVAC = NodosHijos1.Attributes["Importe"].Value;
                                        }
                                        if (NodosHijos1.Attributes["Impuesto"].Value == "003")
                                        {
                                            NivelError = "8";
                                            PorcIeps = NodosHijos1.Attributes["TasaOCuota"].Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }                  
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Falla = true;
            }
            // Busca la partida
            try
            {
                NivelError = "cfdi:Conceptos";
                foreach (XmlNode NodoRaiz in LecturaXml)
                {
                    foreach (XmlNode Nodos in NodoRaiz.ChildNodes)
                    {
                        if (Nodos.Name == "cfdi:Conceptos")
                        {
                            // The count covers every child node, including any non-element nodes
                            // the parser kept.
                            CountConceptos = Nodos.ChildNodes.Count;
                            foreach (XmlNode NodosHijos in Nodos.ChildNodes)
                            {
                                NivelError = "10";
                                // The two product lookups run only when the concept has
                                // NoIdentificacion. Otherwise UnidadxCaja and CodigoEquivalente
                                // keep the previous concept's values.
                                if (NodosHijos.Attributes["NoIdentificacion"] != null) 
                                {
                                    noIdentificacion = NodosHijos.Attributes["NoIdentificacion"].Value;
                                    UnidadxCaja = LeeUnidad2Valor(noIdentificacion, Coneccion1);
                                    CodigoEquivalente = LeeCodigoEquivalente(noIdentificacion, Coneccion1);
                                }
                                NivelError = "11";
                                if (NodosHijos.Attributes["Unidad"] != null) { Unidad = NodosHijos.Attributes["Unidad"].Value; }
                                NivelError = "12";
                                if (NodosHijos.Attributes["Cantidad"] != null) 
                                {
                                    Cantidad = NodosHijos.Attributes["Cantidad"].Value;                                    
                                    NivelError = "13";
                                    // For one specific customer RFC, quantities in MILLAR are
                                    // multiplied by 1000.
                                    if (Unidad == "MILLAR" && RFCCliente == "VVC0010204R8")
                                    {
                                        NivelError = "14";                                        
                                        // "2.000" splits into "2" and "000"; the fraction parses
                                        // to zero, so the result is "2000". "2.5" goes through
                                        // float and gives "2500". "3" has no dot and gives "3000".
                                        if (Cantidad.IndexOf(".") != -1)
                                        {
                                            Valor = Cantidad.Split('.');
                                            if (Int32.Parse(Valor[1]) == 0)
                                            { Cantidad = (Int32.Parse(Valor[0]) * 1000).ToString(); }
                                            else { Cantidad = (float.Parse(Cantidad) * 1000).ToString(); }                                            
                                        }
                                        else { Cantidad = (Int32.Parse(Cantidad) * 1000).ToString(); }                                        
                                    }
                                    else
                                    {
                                        NivelError = "15";
                                        // Other quantities only lose an all-zero fraction: "4.000"
                                        // becomes "4", while "4.50" stays as written.
                                        if (Cantidad.IndexOf(".") != -1)
                                        {
                                            Valor = Cantidad.Split('.');
                                            if (Int32.Parse(Valor[1]) == 0)
                                            { Cantidad = Valor[0]; }
                                        }                                        
                                    }
                                    
                                }
                                NivelError = "16";
                                if (NodosHijos.Attributes["ValorUnitario"] != null) { ValorUnitario = NodosHijos.Attributes["ValorUnitario"].Value; }
                                NivelError = "17";
                                if (NodosHijos.Attributes["Importe"] != null) { Importe = NodosHijos.Attributes["Importe"].Value; }
                                NivelError = "18";
                                if (NodosHijos.Attributes["Descripcion"] != null) { Descripcion = NodosHijos.Attributes["Descripcion"].Value;
                                    // The description is cut to 35 characters before escaping, so
                                    // the escaped text in longText can be longer than 35.
                                    if (Descripcion.Length > 35)
                                    {
                                        Descripcion = Descripcion.Substring(0,35);
                                    }
                                }                                
                                NivelError = "19";
                                ObtieneOrdCompraD(Serie, Factura, noIdentificacion, OrdCompraC, Coneccion);
                                NivelError = "20";
                                I = I + 1;
                                // Only code "1" produces line markup. For any other code the loop
                                // still runs the lookups and updates the fields.
                                switch (Addenda)
                                {
                                    case "1":
                                        NivelError = "Importe:" + Importe + ",21";
                                        // float.Parse and decimal.Parse in this branch follow the
                                        // current culture, while LeePartidas parses with the
                                        // invariant culture. A non-numeric Importe or PorcIva
                                        // throws and ends the concept pass.
                                        Double dIvaD = Math.Round(float.Parse(Importe) * float.Parse(PorcIva), 2);
                                        Double dImporte = float.Parse(Importe);
                                        Double dPorcIva = float.Parse(PorcIva);
                                        NivelError = "22";
                                        Partidas = Partidas + "<lineItem type=\"SimpleInvoiceLineItemType\" number=\"" + I.ToString() + "\">\r\n";
                                        Partidas += "<tradeItemIdentification>\r\n";
                                        Partidas += "<gtin>" + CodigoEquivalente + "</gtin>\r\n";
                                        Partidas += "</tradeItemIdentification>\r\n";
                                        Partidas += "<alternateTradeItemIdentification type=\"BUYER_ASSIGNED\">" + CodigoEquivalente + "</alternateTradeItemIdentification>\r\n";
                                        Partidas += "<tradeItemDescriptionInformation language=\"ES\">\r\n";
                                        // Only the description is escaped for XML. The codes,
                                        // unit, quantity and amounts go in as read.
                                        Partidas += "<longText>" + SecurityElement.Escape(Descripcion) + "</longText>\r\n";
                                        Partidas += "</tradeItemDescriptionInformation>\r\n";
                                        Partidas += "<invoicedQuantity unitOfMeasure=\"" + Unidad + "\">" + Cantidad + "</invoicedQuantity>\r\n";
                                        Partidas += "<aditionalQuantity QuantityType=\"NUM_CONSUMER_UNITS\">" + UnidadxCaja + "</aditionalQuantity>\r\n";
                                        Partidas += "<netPrice>\r\n";
                                        Partidas += "<Amount>" + ValorUnitario + "</Amount>\r\n";
                                        Partidas += "</netPrice>\r\n";
                                        Partidas += "<totalLineAmount>\r\n";
                                        Partidas += "<netAmount>\r\n";
                                        Partidas += "<Amount>" + Importe + "</Amount>\r\n";
                                        Partidas += "</netAmount>\r\n";
                                        Partidas += "</totalLineAmount>\r\n";
                                        Partidas += "</lineItem>\r\n";
                                        NivelError = "23";
                                        // For example, concepts with Importe 100.50 and 20 leave
                                        // ImporteTotal 120.50 higher than before this call.
                                        ImporteTotal = ImporteTotal + decimal.Parse(Importe);
                                        NivelError = "24";
                                        break;
                                }                               
                            }							
                        }
                    }
                }	
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Falla = true;
            }
            // When neither pass threw, this also clears any Error text the database helpers set
            // during the run, and NivelError ends empty.
            if (!Falla)
            {
                Error = "";
                NivelError = "";
            }
        }
        /// <summary>
        /// Builds the requestForPayment addenda for code "1", and the order of the reads matters.
        /// LeeStrXml sets currency and totals. LeeFacturaFactC sets the order, the replacement data
        /// and the Cliente key that LeeCliente needs. LeePartidasStr fills Partidas and may
        /// overwrite Total and clear the markers. It returns the addenda text, stores the full
        /// document in xmlString, and on an exception returns "" with Error set.
        /// </summary>
        public string GeneraAddendaQualelio(String Addenda, String Serie, String Factura, String Xml, String NoProveedor, String RFCCliente, String TotalLetra, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            String Reemplaza = "";
            TipoDocumento = "INVOICE";
            // This label survives only if LeePartidasStr does not finish both passes cleanly, so
            // the caller's check fails in that case.
            NivelError = "GeneraAddendaQualelio";
            try
            {
                LeeStrXml(Xml);
                LeeFacturaFactC(Serie, Factura, Coneccion);
                LeeCliente(Cliente, Coneccion);
                ObtieneOrdCompraC(Serie, Factura, OrdCompraC, Coneccion);
                // With SerieSustituye "A" and NumfacSustituye 15, the status becomes REEMPLAZA and
                // the AWR reference reads "A15".
                if (NumfacSustituye > 0)
                {
                    TipoAddenda = "REEMPLAZA";
                    Reemplaza = "<referenceIdentification type=\"AWR\">" + SerieSustituye + NumfacSustituye.ToString() + "</referenceIdentification>\r\n";
                }
                else { TipoAddenda = "ORIGINAL"; }
                LeePartidasStr(Addenda, Serie, Factura, Xml, RFCCliente, Coneccion, Coneccion1);
                NodoAddenda += "<cfdi:Addenda>\r\n";
                // DeliveryDate and ReferenceDate use the machine's current local date, not a date
                // taken from the invoice.
                NodoAddenda += "<requestForPayment xmlns=\"http://www.sat.gob.mx/cfd/3\" type=\"SimpleInvoiceType\" documentStatus=\"" + TipoAddenda + "\" documentStructureVersion=\"AMC7.1\" contentVersion=\"1.3.1\" DeliveryDate=\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\">\r\n";
                NodoAddenda += "<requestForPaymentIdentification>\r\n";
                NodoAddenda += "<entityType>" + TipoDocumento + "</entityType>\r\n";
                NodoAddenda += "<uniqueCreatorIdentification>" + Serie + Factura + "</uniqueCreatorIdentification>\r\n";
                NodoAddenda += "</requestForPaymentIdentification>\r\n";
                NodoAddenda += "<specialInstruction code=\"ZZZ\">\r\n<text>" + TotalLetra + "</text>\r\n</specialInstruction>";
                NodoAddenda += "<orderIdentification>\r\n";
                // OrdCompraC is the header order from SAVFactC.
                NodoAddenda += "<referenceIdentification type=\"ON\">" + OrdCompraC + "</referenceIdentification>\r\n" +
                                                "<ReferenceDate>" + DateTime.Now.ToString("yyyy-MM-dd") + "</ReferenceDate>\r\n";
                NodoAddenda += "</orderIdentification>\r\n";
                NodoAddenda += "<AdditionalInformation>\r\n"; // Informacion de comentarios.
                // The seller code goes in unpadded here and in alternatePartyIdentification, but
                // zero-padded in the seller gln.
                NodoAddenda += "<referenceIdentification type=\"DQ\">" + Glnseller + "</referenceIdentification>\r\n" + Reemplaza;
                NodoAddenda += "</AdditionalInformation>\r\n";
                NodoAddenda += "<buyer>\r\n";
                NodoAddenda += "<gln>" + Glnbuyer + "</gln>\r\n" + "<contactInformation>\r\n<personOrDepartmentName>\r\n<text>nortemart</text>\r\n</personOrDepartmentName>\r\n</contactInformation>"; // Identificador del comprador. Es obligatorio el GLN 
                NodoAddenda += "</buyer>\r\n";
                NodoAddenda += "<seller>\r\n";
                // PadLeft adds zeros up to 13 characters, so "12345" becomes "0000000012345".
                // Values already 13 or more characters long stay unchanged.
                NodoAddenda += "<gln>" + Glnseller.PadLeft(13, '0') + "</gln>\r\n";
                NodoAddenda += "<alternatePartyIdentification type=\"SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY\">" + Glnseller + "</alternatePartyIdentification>\r\n"; // Id alterno del vendedor en el comprador.
                NodoAddenda += "</seller>\r\n";
                NodoAddenda += "<shipTo>\r\n";
                // Name, street and city are escaped for XML. The ship-to GLN and the postal code
                // are inserted raw.
                NodoAddenda += "<gln>" + GlnshipTo.PadLeft(13, '0') + "</gln>\r\n" +
                                "<nameAndAddress>\r\n<name>" + SecurityElement.Escape(Name) + "</name>\r\n<streetAddressOne>" + SecurityElement.Escape(StreetAddress) + "</streetAddressOne>\r\n<city>" + SecurityElement.Escape(Ciudad) + "</city>\r\n<postalCode>" + CP + "</postalCode>\r\n</nameAndAddress>\r\n";
                NodoAddenda += "</shipTo>\r\n";
                NodoAddenda += "<currency currencyISOCode=\"" + Moneda + "\">\r\n"; // Moneda de la factura.
                NodoAddenda += "<currencyFunction>BILLING_CURRENCY</currencyFunction>\r\n";
                NodoAddenda += "<rateOfChange>1</rateOfChange>\r\n"; // Tipo de cambio
                NodoAddenda += "</currency>\r\n";
                NodoAddenda += "<allowanceCharge settlementType=\"OFF_INVOICE\" allowanceChargeType=\"ALLOWANCE_GLOBAL\">\r\n"; // Informacion de descuento global.
                NodoAddenda += "<monetaryAmountOrPercentage/>\r\n";
                NodoAddenda += "</allowanceCharge>\r\n";
                NodoAddenda += Partidas; // partidas de la factura
                NodoAddenda += "<totalAmount>\r\n"; // Total de la factura
                // This is the capitalized Total attribute when present, otherwise the lower-case
                // total read by LeeStrXml.
                NodoAddenda += "<Amount>" + Total + "</Amount>\r\n";
                NodoAddenda += "</totalAmount>\r\n";
                NodoAddenda += "</requestForPayment>\r\n";
                NodoAddenda += "</cfdi:Addenda>\r\n";
                // String.Replace acts on every occurrence of the closing tag. A single Comprobante
                // has one, so the addenda lands just before it.
                xmlString = Xml.Replace("</cfdi:Comprobante>", NodoAddenda + "\r\n</cfdi:Comprobante>");                
                return NodoAddenda;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Handles code "5": builds a cfdi:Complemento with a detallista orderIdentification, and
        /// the caller's order number is the only varying value. It assigns NodoAddenda with =,
        /// replacing any earlier text. The order number is inserted without escaping.
        /// </summary>
        public string GeneraAddendaWhirlpool(String Addenda, String Serie, String Factura, String Xml, String OrdCompra, SqlConnection Coneccion)
        {
            try
            {
                LeeStrXml(Xml);
                NodoAddenda = "<cfdi:Complemento>\r\n"+
                              "<detallista:detallista xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:detallista=\"http://www.sat.gob.mx/detallista\" "+
                              "xsi:schemaLocation=\"http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd\" contentVersion=\"1.3.1\" "+
                              "documentStatus=\"ORIGINAL\" documentStructureVersion=\"AMC8.1\">\r\n" +
                              "<detallista:orderIdentification>\r\n"+
                              "<detallista:referenceIdentification type=\"\">"+ OrdCompra +"</detallista:referenceIdentification>\r\n"+
                              "</detallista:orderIdentification>\r\n" +
                              "</detallista:detallista>\r\n" +
                              "</cfdi:Complemento>";
                // Sets the same kind of result as the code "1" builder. GeneraAddendaStrXml then
                // rebuilds xmlString from the original text anyway.
                xmlString = Xml.Replace("</cfdi:Comprobante>", NodoAddenda + "\r\n</cfdi:Comprobante>");
                return NodoAddenda;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// String entry point. It chooses a builder by addendas.Addenda and then rebuilds xmlString
        /// from the original Xml with a line break before the node. An unrecognized code leaves
        /// NodoAddenda as it was. It returns true only when both Error and NivelError are empty.
        /// </summary>
        public Boolean GeneraAddendaStrXml(Addendas addendas, String Serie, String Factura, String Xml, String TotalLetra, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            try
            {
                Error = "";
                NivelError = "";
                switch (addendas.Addenda)
                {
                    case "1":
                        NodoAddenda = GeneraAddendaQualelio(("1"), Serie, Factura, Xml, addendas.NoProveedor,
                                                            addendas.RFCCliente, TotalLetra, Coneccion, Coneccion1);
                        break;
                    case "5":                        
                        NodoAddenda = GeneraAddendaWhirlpool(("5"), Serie, Factura, Xml, addendas.OrdCompra, Coneccion);
                        break;                    
                }
                // This replaces whatever xmlString the builder stored, so the final document
                // always uses this layout.
                xmlString = Xml.Replace("</cfdi:Comprobante>", "\r\n" + NodoAddenda + "</cfdi:Comprobante>");
                // For code "1", NivelError is empty only when LeePartidasStr finished both passes.
                // For code "5" it stays empty, so only an Error from the builder makes the result
                // false.
                if (Error != "" || NivelError != "") { return false; } else { return true; }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
        public static int StrToIntDef(string s, int @default)
        {
            int result;
            if (int.TryParse(s, out result)) return result;
            return @default;
        }
        /// <summary>
        /// Reads the SAVFactC header row into OrdCompraC, the replacement series and number,
        /// Cliente and Requisicion. When no row is found it sets Error and leaves those fields
        /// unchanged.
        /// </summary>
        void LeeFacturaFactC(String Serie, String Factura, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select * From SAVFactC " +
                                                    " Where Serie = @Serie " +
                                                    "   And NumFac = @NumFac", Coneccion);
                sqlCmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                sqlCmd.Parameters.AddWithValue("@NumFac", Factura ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    vSQLReader.Read();
                    OrdCompraC = vSQLReader["OrdCompra"].ToString();
                    // A DBNull column converts to "" and so becomes 0 here.
                    NumfacSustituye = StrToIntDef(vSQLReader["NumfacSustituye"].ToString(), 0);
                    SerieSustituye = vSQLReader["SerieSustituye"].ToString();
                    Cliente = vSQLReader["Cliente"].ToString();
                    Requisicion = vSQLReader["Requisicion"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la factura: " + Serie + "-" + Factura;
                }
                vSQLReader.Close();                
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }
        void LeePartidasFactD(String Serie, String Factura, SqlConnection Coneccion)
        {
        }
        /// <summary>
        /// Reads the supplier number for a series and addenda code from SAVFactSerieAddenda into
        /// NoProveedor. When no row is found it sets Error.
        /// </summary>
        void LeeSAVFactSerieAddenda(String Serie, String Addenda, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand sqlCmd = new SqlCommand("Select * From SAVFactSerieAddenda " +
                                                    " Where Serie = @Serie " +
                                                    "   And Addenda = @Addenda", Coneccion);
                sqlCmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                sqlCmd.Parameters.AddWithValue("@Addenda", Addenda ?? "");
                vSQLReader = sqlCmd.ExecuteReader();
                if (vSQLReader.HasRows)
                {
                    vSQLReader.Read();
                    NoProveedor = vSQLReader["AuxiliarA01"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la factura: " + Serie + ", Addenda:" + Addenda;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }
        /// <summary>
        /// File-based counterpart of LeePartidasStr that reads lower-case attribute names: total,
        /// impuesto, tasa, noIdentificacion, unidad, cantidad, valorUnitario and importe. Each
        /// concept gets a fixed gtin and description and its own order number. Its tax figures are
        /// computed in decimal with the invariant culture. Unlike the string path, it does not
        /// reset Error or NivelError when it starts.
        /// </summary>
        public void LeePartidas(String RutaDocumentoXml, String NombreDocumentoXml, String Serie, String Factura, SqlConnection Coneccion)
        {
            String OrdCompra = "";
            Int32 I = 0;
            Boolean Falla = false;
            XmlDocument LecturaXml = new XmlDocument();
            LecturaXml.Load(RutaDocumentoXml + NombreDocumentoXml);
            XmlNodeList nodoComprobante = LecturaXml.GetElementsByTagName("cfdi:Comprobante");
            for (int Cont = 0; Cont < nodoComprobante.Count; Cont++)
            {
                // Reads the lower-case total. A missing attribute is ignored, and Total keeps the
                // value LeeXml set.
                try { Total = nodoComprobante[Cont].Attributes["total"].Value; } catch (Exception ex) { }
            }
            // Busca Impuestos
            try
            {
                NivelError = "cfdi:Impuestos";
                foreach (XmlNode NodoRaiz in LecturaXml)
                {
                    foreach (XmlNode Nodos in NodoRaiz.ChildNodes)
                    {
                        if (Nodos.Name == "cfdi:Impuestos")
                        {
                            NivelError = "5";
                            foreach (XmlNode NodosHijos in Nodos.ChildNodes)
                            {
                                if (NodosHijos.Name == "cfdi:Traslados")
                                {
                                    NivelError = "6";
                                    foreach (XmlNode NodosHijos1 in NodosHijos.ChildNodes)
                                    {
                                        // Tax entries are matched by the text names "IVA" and
                                        // "IEPS", and each rate comes from the tasa attribute.
                                        if (NodosHijos1.Attributes["impuesto"].Value == "IVA")
                                        {
                                            NivelError = "7";
                                            PorcIva = NodosHijos1.Attributes["tasa"].Value;
                                        }
                                        if (NodosHijos1.Attributes["impuesto"].Value == "IEPS")
                                        {
                                            NivelError = "8";
                                            PorcIeps = NodosHijos1.Attributes["tasa"].Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Falla = true;
            }

            // Busca la partida
            try
            {
                NivelError = "cfdi:Conceptos";
                foreach (XmlNode NodoRaiz in LecturaXml)
                {
                    foreach (XmlNode Nodos in NodoRaiz.ChildNodes)
                    {
                        if (Nodos.Name == "cfdi:Conceptos")
                        {
                            CountConceptos = Nodos.ChildNodes.Count;
                            foreach (XmlNode NodosHijos in Nodos.ChildNodes)
                            {
                                NivelError = "10";

                                if (NodosHijos.Attributes["noIdentificacion"] != null) { noIdentificacion = NodosHijos.Attributes["noIdentificacion"].Value; }

                                if (NodosHijos.Attributes["unidad"] != null) { Unidad = NodosHijos.Attributes["unidad"].Value; }
                                if (NodosHijos.Attributes["cantidad"] != null) { Cantidad = NodosHijos.Attributes["cantidad"].Value; }
                                if (NodosHijos.Attributes["valorUnitario"] != null) { ValorUnitario = NodosHijos.Attributes["valorUnitario"].Value; }
                                if (NodosHijos.Attributes["importe"] != null) { Importe = NodosHijos.Attributes["importe"].Value; }
                                // Falls back to the header order OrdCompraC when the detail row
                                // has no order.
                                OrdCompra = ObtieneOrdCompraD(Serie, Factura, noIdentificacion, OrdCompraC, Coneccion);

                                I = I + 1;
                                NivelError = "11";
                                // Only the opening and closing lineItem tags end with a line
                                // break, so the rest of each item is written on one line.
                                Partidas = Partidas + "<lineItem type=\"SimpleInvoiceLineItemType\" number=\"" + I.ToString() + "\">\r\n";
                                Partidas += "<tradeItemIdentification>";
                                Partidas += "<gtin>99999999999999</gtin>";
                                Partidas += "</tradeItemIdentification>";
                                Partidas += "<alternateTradeItemIdentification type=\"BUYER_ASSIGNED\"> </alternateTradeItemIdentification>";
                                Partidas += "<tradeItemDescriptionInformation language=\"ES\">";
                                Partidas += "<longText>SELLO 12 SPO</longText>";
                                Partidas += "</tradeItemDescriptionInformation>";
                                Partidas += "<invoicedQuantity unitOfMeasure=\"" + Unidad + "\">" + Cantidad + "</invoicedQuantity>";
                                Partidas += "<grossPrice>";
                                Partidas += "<Amount>" + ValorUnitario + "</Amount>";
                                Partidas += "</grossPrice>";
                                Partidas += "<AdditionalInformation>";
                                Partidas += "<referenceIdentification type=\"ON\">" + OrdCompra + "</referenceIdentification>";                               
                                Partidas += "</AdditionalInformation>";
                                Partidas += "<tradeItemTaxInformation>";
                                Partidas += "<taxTypeDescription>VAT</taxTypeDescription>";
                                Partidas += "<tradeItemTaxAmount>";
                                Partidas += "<taxPercentage>" + PorcIva + "</taxPercentage>";
                                // Tax per unit is ValorUnitario × PorcIva / 100, so PorcIva is
                                // used as a percentage. For example, 100 and "16" give 16.
                                Partidas += "<taxAmount>" + (decimal.Parse(ValorUnitario, CultureInfo.InvariantCulture) * (decimal.Parse(PorcIva, CultureInfo.InvariantCulture) / 100)).ToString(CultureInfo.InvariantCulture) + "</taxAmount>";
                                Partidas += "</tradeItemTaxAmount>";
                                Partidas += "<taxCategory>TRANSFERIDO</taxCategory>";
                                Partidas += "</tradeItemTaxInformation>";
                                Partidas += "<totalLineAmount>";
                                Partidas += "<grossAmount>";
                                Partidas += "<Amount>" + Importe + "</Amount>";
                                Partidas += "</grossAmount>";
                                Partidas += "<netAmount>";
                                // The net line amount adds the tax on top: Importe 200 with
                                // PorcIva 16 gives 200 × 1.16 = 232.00. A non-numeric value
                                // throws, which ends the concept pass and sets Falla.
                                Partidas += "<Amount>" + (decimal.Parse(Importe, CultureInfo.InvariantCulture) * ((decimal.Parse(PorcIva, CultureInfo.InvariantCulture) / 100) +1)).ToString(CultureInfo.InvariantCulture) + "</Amount>";
                                Partidas += "</netAmount>";
                                Partidas += "</totalLineAmount>";
                                Partidas += "</lineItem>\r\n";
                            }
                        }
                    }
                }                  
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Falla = true;
            }
            // Clears Error, including errors the database helpers set, only when both passes
            // finished. NivelError keeps its last step label.
            if (!Falla)
                Error = "";
        }
        /// <summary>
        /// File-based builder. It reads the header values from the file, the SAVFactC row and the
        /// line items, then writes a copy of the file with the addenda inserted. It returns false
        /// when Error is non-empty after the reads or when any step throws.
        /// </summary>
        public Boolean GeneraAddenda(Addendas EntAddendas, String RutaDocumentoXml, String NombreDocumentoXml, String Serie, String Factura, String Xml, SqlConnection Coneccion)
        {
            TipoAddenda = "ORIGINAL";
            TipoDocumento = "INVOICE";            
            // Fixed supplier number that goes into the seller's alternatePartyIdentification.
            NoProveedor = "1002106";
            try
            {
                LeeXml(RutaDocumentoXml, NombreDocumentoXml);
                LeeFacturaFactC(Serie, Factura, Coneccion);
                LeePartidas(RutaDocumentoXml, NombreDocumentoXml, Serie, Factura, Coneccion);
                // Only errors that survive LeePartidas reach this check, because LeePartidas
                // clears Error when its own passes succeed.
                if (Error != "") return false;
                NodoAddenda += "<cfdi:Addenda>\r\n";
                NodoAddenda += "<requestForPayment documentStatus=\"" + TipoAddenda + "\" documentStructureVersion=\"AMC7.1\" contentVersion=\"1.3.1\" type=\"SimpleInvoiceType\">\r\n";
                NodoAddenda += "<requestForPaymentIdentification>\r\n";
                NodoAddenda += "<entityType>" + TipoDocumento + "</entityType>\r\n";
                NodoAddenda += "<uniqueCreatorIdentification>" + Serie + Factura + "</uniqueCreatorIdentification>\r\n";
                NodoAddenda += "</requestForPaymentIdentification>\r\n";
                NodoAddenda += "<orderIdentification>\r\n";
                NodoAddenda += "<referenceIdentification type=\"ON\">" + OrdCompraC + "</referenceIdentification>\r\n";
                NodoAddenda += "</orderIdentification>\r\n";
                NodoAddenda += "<AdditionalInformation>\r\n"; // Informacion de comentarios.
                NodoAddenda += "<referenceIdentification type=\"IV\">" + Serie + Factura + "</referenceIdentification>\r\n";
                NodoAddenda += "</AdditionalInformation>\r\n";
                NodoAddenda += "<DeliveryNote>\r\n";
                NodoAddenda += "<referenceIdentification>NESAP</referenceIdentification>\r\n";
                NodoAddenda += "</DeliveryNote>\r\n";
                NodoAddenda += "<buyer>\r\n";
                NodoAddenda += "<gln>9999999999999</gln>\r\n"; // Identificador del comprador. Es obligatorio el GLN                
                NodoAddenda += "</buyer>\r\n";
                NodoAddenda += "<seller>\r\n";
                NodoAddenda += "<gln>9999999999999</gln>\r\n";
                NodoAddenda += "<alternatePartyIdentification type=\"SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY\">" + NoProveedor + "</alternatePartyIdentification>\r\n"; // Id alterno del vendedor en el comprador. Número de proveedor.
                NodoAddenda += "</seller>\r\n";
                NodoAddenda += "<currency currencyISOCode=\"" + Moneda + "\">\r\n"; // Moneda de la factura.
                NodoAddenda += "<currencyFunction>BILLING_CURRENCY</currencyFunction>\r\n";
                NodoAddenda += "<rateOfChange>1</rateOfChange>\r\n"; // Tipo de cambio
                NodoAddenda += "</currency>\r\n";
                NodoAddenda += "<allowanceCharge settlementType=\"OFF_INVOICE\" allowanceChargeType=\"ALLOWANCE_GLOBAL\">\r\n"; // Informacion de descuento global.
                NodoAddenda += "<monetaryAmountOrPercentage/>\r\n";
                NodoAddenda += "</allowanceCharge>\r\n";
                NodoAddenda += Partidas; // partidas de la factura
                // This branch emits the subtotal, the tax and the payable amount, while the string
                // path emits only totalAmount.
                NodoAddenda += "<baseAmount>\r\n"; // Subtotal de la factura
                NodoAddenda += "<Amount>" + SubTotal + "</Amount>\r\n";
                NodoAddenda += "</baseAmount>\r\n";
                NodoAddenda += "<tax type=\"VAT\">\r\n";
                NodoAddenda += "<taxPercentage>" + PorcIva + "</taxPercentage>\r\n";
                NodoAddenda += "<taxAmount>" + IVA + "</taxAmount>\r\n";
                NodoAddenda += "<taxCategory>TRANSFERIDO</taxCategory>\r\n";
                NodoAddenda += "</tax>\r\n";
                NodoAddenda += "<payableAmount>\r\n"; // Total de la factura
                NodoAddenda += "<Amount>" + Total + "</Amount>\r\n";
                NodoAddenda += "</payableAmount>\r\n";
                NodoAddenda += "</requestForPayment>\r\n";
                NodoAddenda += "</cfdi:Addenda>\r\n";
                // Insertion works on whole lines: the addenda goes in before the file's last line,
                // which must be the closing Comprobante tag for the copy to be well formed. An
                // empty file gives index -1, so Insert throws and the method returns false.
                String[] strArr = System.IO.File.ReadAllLines(RutaDocumentoXml + NombreDocumentoXml);
                Int32 I = strArr.Length - 1; // Va a contener la posicion donde se va a insertar la addenda
                List<string> list = new List<string>();
                list.AddRange(strArr);
                list.Insert(I, NodoAddenda);  // Inserta la cadena de la addenda
                // "F100.xml" becomes "F100Addenda.xml". File.Delete does nothing if the copy does
                // not exist, and the source file itself is never changed.
                System.IO.File.Delete(RutaDocumentoXml + NombreDocumentoXml.Replace(".xml","Addenda.xml"));
                System.IO.File.WriteAllLines(RutaDocumentoXml + NombreDocumentoXml.Replace(".xml", "Addenda.xml"), list.ToArray());
                // xmlString is read back from the written copy, so it matches that file exactly.
                xmlString = System.IO.File.ReadAllText(RutaDocumentoXml + NombreDocumentoXml.Replace(".xml", "Addenda.xml"));
                return true;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return false;
            }
        }
    }
}
