/*
 * Turns one row of the SAVFactC1 table, keyed only by invoice number, into CFDI data for a
 * single-concept invoice, and writes stamping and cancellation results back to that table.
 * LeeFactC1 fills header fields, splits the subtotal into a part carrying 16% IVA and a remainder,
 * and appends one ComprobanteConcepto with its transferred taxes to ListConceptos. It also appends
 * matching header tax entries to ListImpuestos; both lists grow with each call and are not cleared
 * here. ActualizaFactC1 stores the stamped values and computes the total difference,
 * ReemplazaDescripcion hands two forms of the concept text to Globales.ReemplazaCaracter for an
 * XML file, and ActualizaFactC1Cancelacion flags rows cancelled. Failures are reported as text in
 * Error, except in ReemplazaDescripcion, which uses ErrorR.
 */
using System.Data.SqlClient;
using System.Data;
using System;
using System.Collections.Generic;
using Scisa.eFact.SDK3.CFDI;
using System.Xml.Serialization;

namespace ZalreDex.dbSAV
{
    class SAVFactC1
    {
        /// <summary>
        /// Holds the text of the last failure. LeeFactC1 and ObtieneClaveMoneda never clear it,
        /// while the update methods reset it first.
        /// </summary>
        public string Error = "";
        public string CondicionesDePago = "";
        public decimal SubTotal;
        public decimal PorcIva;
        public decimal IVA;

        /// <summary>
        /// SubTotal1 is the base that carries 16% IVA, worked back from the IVA amount; SubTotal2
        /// is what remains of the subtotal.
        /// </summary>
        public decimal SubTotal1;
        public decimal SubTotal2;
        public decimal IVA2;

        public decimal Descuento;
        public decimal Total;
        public string Unidad = "";
        public string NoIdentificacion = "";
        public string Descripcion = "";
        public decimal ValorUnitario;
        public decimal Importe;
        public decimal PorcIeps;
        public decimal IEPS;
        public decimal TotalImpuestosTrasladados;
        public string MotivoDescuento = "";
        public string Cliente = "";
        public string Moneda = "";
        public string TotalLetra = "";
        /// <summary>
        /// Always set to 1, for the single concept that LeeFactC1 builds.
        /// </summary>
        public int Cantidad;
        public string Vendedor = "";
        public string Referencia = "";
        public string Comentario = "";
        public string MetododePago = "";
        public string NumCtaPago = "";
        public string FormaDePago = "";
        public string UsoCFDI = "";
        public string Tipo = "";
        public string ErrorR = "";
        public decimal TipoCambio = 1;

        private StrWrite Str = new StrWrite();
        private string R = Globales.R;

        private ComprobanteConcepto cfdiConcepto = new ComprobanteConcepto();
        /// <summary>
        /// Each successful LeeFactC1 call appends one concept, so reusing the object for a second
        /// invoice keeps the first invoice's entries.
        /// </summary>
        public List<ComprobanteConcepto> ListConceptos = new List<ComprobanteConcepto>();

        private ComprobanteImpuestosTraslado cfdiImpuesto = new ComprobanteImpuestosTraslado();
        /// <summary>
        /// Header-level transferred taxes, appended by LeeFactC1 alongside the taxes on the
        /// concept.
        /// </summary>
        public List<ComprobanteImpuestosTraslado> ListImpuestos = new List<ComprobanteImpuestosTraslado>();

        private EspaciosBlanco espaciosblanco = new EspaciosBlanco();

        /// <summary>
        /// LeeFactC1 sets PorcIva1 to 16 when the invoice carries IVA, and that value decides
        /// whether the concept gets an IVA traslado.
        /// </summary>
        public decimal PorcIva1;
        public decimal PorcIva2;
        public bool DescuentoSpecified;
        public DateTime FechaFactura;
        public bool TotalImpuestosTrasladadosSpecified;

        /// <summary>
        /// Maps a unit name to its SAT key through SAVUnidad. It returns "" on no match or on any
        /// error and leaves Error untouched.
        /// </summary>
        private string ObtieneClaveUnidad(string Unidad, SqlConnection Coneccion)
        {
            string ClaveSat = "";
            try
            {
                SqlDataReader Row;
                SqlCommand Comando = new SqlCommand("Select ClaveSAT From SAVUnidad Where Nombre = @Nombre ", Coneccion);
                Comando.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Unidad ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();
                    ClaveSat = Row["ClaveSAT"].ToString();
                    Row.Close();
                    return ClaveSat;
                }

                Row.Close();
                return ClaveSat;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Reads CodigoSAT for a product code from SAVProducto. It returns "" when no row matches
        /// or on any error and leaves Error untouched.
        /// </summary>
        private string ObtieneClaveProdServ(string Codigo, SqlConnection Coneccion)
        {
            string ClaveSat = "";
            try
            {
                SqlDataReader Row;
                SqlCommand Comando = new SqlCommand("Select CodigoSAT From SAVProducto Where Codigo = @Codigo ", Coneccion);
                Comando.Parameters.Add("@Codigo", SqlDbType.VarChar).Value = Codigo ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();
                    ClaveSat = Row["CodigoSAT"].ToString();
                    Row.Close();
                    return ClaveSat;
                }

                Row.Close();
                return ClaveSat;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Looks up the SAT key for a currency name in SAVMoneda. It returns "" when no row matches
        /// and overwrites Error on failure.
        /// </summary>
        public string ObtieneClaveMoneda(string Moneda, SqlConnection Coneccion)
        {
            string ClaveSat = "";
            try
            {
                SqlDataReader Row = null;
                SqlCommand Comando = new SqlCommand("Select ClaveSAT From SAVMoneda Where Nombre = @Nombre ", Coneccion);
                Comando.Parameters.Add("@Nombre", SqlDbType.VarChar).Value = Moneda ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();
                    ClaveSat = Row["ClaveSAT"].ToString();
                    Row.Close();
                    return ClaveSat;
                }

                Row.Close();
                return ClaveSat;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Reads the invoice by NumFac alone, with no series; if several rows match, only the first
        /// is used. CondicionesDePago and MetododePago are fixed to CONTADO and PUE rather than
        /// read from the row.
        /// </summary>
        public void LeeFactC1(string Factura, SqlConnection Coneccion, SqlConnection Coneccion1)
        {
            SqlDataReader Row = null;
            try
            {
                string FechaStr="";
                // FechaC is the day of Fecha as yyyy/mm/dd, a space, the time of FechaAltaHora as
                // hh:mm:ss, and ".000".
                SqlCommand Comando = new SqlCommand("Select CONVERT(VARCHAR(10),Fecha,111)+' '+CONVERT(CHAR(8), FechaAltaHora, 108)+'.000' As FechaC,* From SAVFactC1  Where NumFac = @NumFac", Coneccion);
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();

                    SubTotal = Math.Round((decimal)Row["SubTotal"], 2, MidpointRounding.AwayFromZero);
                    Descuento = 0;
                    DescuentoSpecified = Descuento > 0;
                    if (DescuentoSpecified)
                    {
                        MotivoDescuento = "Descuento";
                    }

                    Total = Math.Round((decimal)Row["Total"], 2, MidpointRounding.AwayFromZero);
                    Cliente = Row["Cliente"].ToString();

                    UsoCFDI = Row["UsoCFDI"].ToString();

                    Moneda = Row["Moneda"].ToString().Trim();
                    TotalLetra = Row["TotalLetra"].ToString();
                    Cantidad = 1;
                    Descripcion = Row["Concepto"].ToString().Trim();

                    // The unit value and the amount both equal the stored subtotal to four
                    // decimals, because the concept has quantity 1. The concept amount is later
                    // rounded to two decimals.
                    ValorUnitario = Math.Round((decimal)Row["SubTotal"], 4, MidpointRounding.AwayFromZero);
                    Importe = Math.Round((decimal)Row["SubTotal"], 4, MidpointRounding.AwayFromZero);

                    if ((decimal)Row["IEPS"] > 0)
                    {
                        // The rate is computed as a percentage of the rounded subtotal: IEPS 80 on
                        // SubTotal 1000 gives PorcIeps 8.00. A zero SubTotal with positive IEPS
                        // throws DivideByZeroException, which the catch turns into Error. Without
                        // IEPS, PorcIeps and IEPS keep their earlier values, which are zero on a
                        // fresh object.
                        PorcIeps = Math.Round((decimal)Row["IEPS"] / SubTotal * 100, 2, MidpointRounding.AwayFromZero);
                        IEPS = Math.Round((decimal)Row["IEPS"], 2, MidpointRounding.AwayFromZero);
                    }

                    if ((decimal)Row["Iva"] > 0)
                    {
                        // se calcula el iva del subtotal 1 
                        SubTotal1 = (100 * (decimal)Row["Iva"] / 16) - IEPS;

                        // IVA is rounded to two decimals, and the fixed rate 16 is stored in both
                        // PorcIva and PorcIva1.
                        IVA = Math.Round((decimal)Row["Iva"], 2, MidpointRounding.AwayFromZero);
                        PorcIva = PorcIva1 = 16;
                        // Example: Iva 160 gives 100*160/16 = 1000, and subtracting IEPS 80 leaves
                        // SubTotal1 at 920. With a stored SubTotal of 1500, SubTotal2 is then 580.
                        SubTotal2 = (decimal)Row["SubTotal"] - SubTotal1;
                    }
                    else
                    {
                        // Without IVA, the whole subtotal is the remainder part. PorcIva and
                        // PorcIva1 are not touched here and keep their earlier values.
                        SubTotal2 = (decimal)Row["SubTotal"];
                        PorcIva2 = 0;
                        IVA2 = 0;
                    }

                    TotalImpuestosTrasladados = IVA + IEPS;
                    // The Specified flag is false when both IVA and IEPS are zero.
                    TotalImpuestosTrasladadosSpecified = TotalImpuestosTrasladados > 0;

                    FechaStr = Row["FechaC"].ToString();
                    FechaStr = FechaStr.Replace("/", "-");
                    // Slashes become dashes so that DateTime.Parse receives yyyy-mm-dd
                    // hh:mm:ss.000; a value it cannot parse throws into the catch.
                    FechaFactura = DateTime.Parse(FechaStr);

                    Vendedor = Row["Vendedor"].ToString();
                    Referencia = Row["Referencia"].ToString().Trim();
                    Comentario = Row["Comentario"].ToString().Trim();
                    Tipo = Row["Tipo"].ToString().Trim();

                    // A new concept object is created on each call, so the concept added earlier
                    // to ListConceptos is not modified.
                    cfdiConcepto = new ComprobanteConcepto();
                    cfdiConcepto.Cantidad = Cantidad;
                    // NoIdentificacion is never assigned in this class, so it reaches the concept
                    // only if the caller fills the public field first.
                    if (NoIdentificacion != "")
                        cfdiConcepto.NoIdentificacion = NoIdentificacion;
                    // ReemplazaDescripcion later passes this same helper's output, taken from the
                    // same Concepto column, to ReemplazaCaracter.
                    cfdiConcepto.Descripcion = espaciosblanco.QuitaEspaciosBlanco(Descripcion);
                    cfdiConcepto.ValorUnitario = ValorUnitario;
                    cfdiConcepto.Importe = Math.Round(Importe, 2, MidpointRounding.AwayFromZero);
                    // The unit and product keys are fixed literals here rather than results of
                    // ObtieneClaveUnidad or ObtieneClaveProdServ.
                    cfdiConcepto.ClaveUnidad = "ACT";
                    cfdiConcepto.ClaveProdServ = "01010101";
                    cfdiConcepto.Impuestos = new ComprobanteConceptoImpuestos();
                    cfdiConcepto.Impuestos.Traslados = new List<ComprobanteConceptoImpuestosTraslado>();

                    if (PorcIva1 > 0)
                    {
                        // The IVA traslado takes the two-decimal concept amount as its base and
                        // PorcIva1/100 as its rate, so 16 becomes 0.16. Its amount is the stored
                        // IVA, not a value recomputed from the base.
                        cfdiConcepto.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado
                        {
                            Base = cfdiConcepto.Importe,
                            Impuesto = "002",
                            TipoFactor = "Tasa",
                            TasaOCuota = (PorcIva1 / 100).ToString(),
                            Importe = IVA,
                            ImporteSpecified = true
                        });
                    }

                    if (IEPS > 0)
                    {
                        // The IEPS traslado uses the same base with PorcIeps/100 as its rate, so
                        // 8.00 becomes 0.08, and the stored IEPS as its amount.
                        cfdiConcepto.Impuestos.Traslados.Add(new ComprobanteConceptoImpuestosTraslado
                        {
                            Base = cfdiConcepto.Importe,
                            Impuesto = "003",
                            TipoFactor = "Tasa",
                            TasaOCuota = (PorcIeps / 100).ToString(),
                            Importe = IEPS,
                            ImporteSpecified = true
                        });
                    }

                    ListConceptos.Add(cfdiConcepto);

                    // se modifica el tipo de cambio cuando es moneda extranjera
                    if (Moneda != "PESOS")
                    {
                        // For "PESOS", TipoCambio keeps its earlier value, which is 1 on a new
                        // object.
                        TipoCambio = (decimal)Row["Paridad"];
                    }

                    // Row is still open on Coneccion at this point, which is why the lookup goes
                    // through Coneccion1; an unknown name becomes "".
                    Moneda = ObtieneClaveMoneda(Moneda, Coneccion1);

                    CondicionesDePago = "CONTADO";
                    MetododePago = "PUE";

                    NumCtaPago = Row["NumCtaPago"].ToString();
                    FormaDePago = Row["FormaDePago"].ToString();

                    //Obtenemos los impuestos de la factura
                    ComprobanteImpuestosTraslado Imp = new ComprobanteImpuestosTraslado();
                    // Impuestos refers to the same list object as ListImpuestos, so the adds below
                    // land in the field.
                    List<ComprobanteImpuestosTraslado> Impuestos = ListImpuestos;
                    // PorcIva and PorcIva1 are set together to 16 above, so on an invoice with IVA
                    // the header entry matches the concept entry.
                    if (PorcIva > 0)
                    {
                        Imp = new ComprobanteImpuestosTraslado();
                        Imp.Importe = IVA;
                        Imp.Impuesto = "002";
                        Imp.TasaOCuota = (PorcIva / 100).ToString();
                        Imp.TipoFactor = "Tasa";
                        Impuestos.Add(Imp);
                    }

                    if (IEPS > 0)
                    {
                        Imp = new ComprobanteImpuestosTraslado();
                        Imp.Importe = IEPS;
                        Imp.Impuesto = "003";
                        Imp.TasaOCuota = (PorcIeps / 100).ToString();
                        Imp.TipoFactor = "Tasa";
                        Impuestos.Add(Imp);
                    }
                }
                else
                {
                    Error = "Error.No se encontró la Factura: " + Factura;
                }
                // Closes the reader on both paths, the found invoice and the not-found one.
                Row.Close();
                return;
            }
            catch (Exception Exp)
            {
                if (Row != null) Row.Close();
                Error = "Error." + Exp.Message;
                return;
            }
        }

        /// <summary>
        /// Stores the stamping result on every row with this NumFac, then runs a second statement
        /// that derives AjusteUUID. The second update must come after the first so that TotalUUID
        /// already holds TotalXml.
        /// </summary>
        public void ActualizaFactC1(string Factura, string SerieC, string FolioC, string CFDIVersion, string UUID, string TotalXml, SqlConnection Coneccion)
        {
            try
            {
                System.Data.SqlClient.SqlCommand ComandoAC;

                Error = "";
                ComandoAC = new SqlCommand("Update SAVFactC1 SET SerieCFD = @SerieCFD,FacturaCFD = @FacturaCFD, " +
                    "CFDIVersion = @CFDIVersion, UUID = @UUID, TotalUUID = @TotalUUID Where NumFac = @NumFac ", Coneccion);
                ComandoAC.Parameters.Add("@SerieCFD", System.Data.SqlDbType.VarChar).Value = SerieC;
                ComandoAC.Parameters.Add("@FacturaCFD", System.Data.SqlDbType.Int).Value = FolioC;
                ComandoAC.Parameters.Add("@UUID", System.Data.SqlDbType.VarChar).Value = UUID;
                ComandoAC.Parameters.Add("@CFDIVersion", System.Data.SqlDbType.VarChar).Value = CFDIVersion ?? "";
                ComandoAC.Parameters.Add("@TotalUUID", System.Data.SqlDbType.VarChar).Value = TotalXml ?? "";
                ComandoAC.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";
                ComandoAC.ExecuteNonQuery();


                // The difference is computed by the server from stored columns. Example: Total
                // 1160.00 and TotalUUID 1159.99 give AjusteUUID 0.01.
                ComandoAC = new SqlCommand("Update SAVFactC1 SET AjusteUUID = Total-TotalUUID Where NumFac = @NumFac ", Coneccion);
                ComandoAC.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";
                ComandoAC.ExecuteNonQuery();

            }
            catch (Exception Exp)
            {
                Error = "Error." + Exp.Message;
                return;
            }
        }

        /// <summary>
        /// Reads the invoice's Concepto and calls Globales.ReemplazaCaracter on the file at
        /// ArchivoXml with two forms of that text. It reports through ErrorR, which is cleared on
        /// entry, and leaves Error untouched.
        /// </summary>
        public void ReemplazaDescripcion(string Factura, string ArchivoXml, SqlConnection Coneccion)
        {
            try
            {
                ErrorR = "";

                string ReemplazaCadena = "";
                string ReemplazaC = "";
                Globales Glob = new Globales();

                SqlDataReader Row = null;
                SqlCommand Comando = new SqlCommand("Select * From SAVFactC1  Where NumFac = @NumFac", Coneccion);
                Comando.Parameters.Add("@NumFac", SqlDbType.VarChar).Value = Factura ?? "";
                Row = Comando.ExecuteReader();

                if (Row.HasRows)
                {
                    Row.Read();

                    ReemplazaCadena = "";
                    ReemplazaCadena = Row["Concepto"].ToString();
                    // ReemplazaC is the text after QuitaEspaciosBlanco, as LeeFactC1 gave the
                    // concept description but without Trim; ReemplazaCadena is the raw text. Both
                    // get double quotes written as &quot;, their form inside an XML attribute, and
                    // only the raw text has line feeds turned into "|".
                    ReemplazaC = espaciosblanco.QuitaEspaciosBlanco(ReemplazaCadena);
                    ReemplazaC = ReemplazaC.Replace("\"", "&quot;");
                    ReemplazaCadena = ReemplazaCadena.Replace("\"", "&quot;");
                    ReemplazaCadena = ReemplazaCadena.Replace("\n", "|");

                    // The processed text goes first, the file path second and the raw text third.
                    Glob.ReemplazaCaracter(ReemplazaC, ArchivoXml, ReemplazaCadena);

                }
                else
                {
                    ErrorR = "Error.No se encontró la Factura: " + Factura;
                }
                Row.Close();
                return;

            }
            catch (Exception Exp)
            {
                ErrorR = "Error. " + Exp.Message;
                return;
            }
        }

        /// <summary>
        /// Sets CFDCancelado to 1 and stores the cancellation timestamp, clearing Error first.
        /// There is no series in the key, so every row with this NumFac is flagged.
        /// </summary>
        public void ActualizaFactC1Cancelacion(string Factura, DateTime CFDICanceladoFecha, SqlConnection Coneccion)
        {
            try
            {
                System.Data.SqlClient.SqlCommand ComandoAC;

                Error = "";
                ComandoAC = new SqlCommand("Update SAVFactC1 SET CFDCancelado = 1,CFDICanceladoFecha = @CFDICanceladoFecha " +
                    "Where NumFac = @NumFac ", Coneccion);
                ComandoAC.Parameters.Add("@CFDICanceladoFecha", System.Data.SqlDbType.DateTime);
                ComandoAC.Parameters["@CFDICanceladoFecha"].Value = CFDICanceladoFecha;
                ComandoAC.Parameters.Add("@NumFac", System.Data.SqlDbType.VarChar).Value = Factura ?? "";
                ComandoAC.ExecuteNonQuery();
            }
            catch (Exception Exp)
            {
                Error = "Error." + Exp.Message;
                return;
            }
        }
    }
}
