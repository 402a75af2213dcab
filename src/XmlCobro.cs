/*
 * Reads a payment-complement CFDI file into public string fields: comprobante totals, emisor and
 * receptor RFC and name, the pago10:Pago payment data and the stamp fields. The validation flow
 * uses it for chequebook movements, taking the RFCs, Total, Monto and UUID. Only capitalized
 * attribute names are read. Each element is read in its own try block, so a missing attribute
 * silently leaves later fields empty. When several elements match a tag, the last one wins.
 */
using System;
using System.Xml;

namespace ZalreDex
{
    class XmlCobro
    {
        public string Serie = "";
        public string Folio = "";
        public string Fecha = "";
        public string Sello = "";
        public string NoCertificado = "";
        public string Certificado = "";
        public string SubTotal = "";
        public string Moneda = "";
        public string Total = "";
        public string TipoDeComprobante = "";
        public string LugarExpedicion = "";
        public string EmisorRfc = "";
        public string EmisorNombre = "";
        public string ReceptorRfc = "";
        public string ReceptorNombre = "";

        public string FechaPago = "";
        public string FormaDePagoP = "";
        public string MonedaP = "";
        public string Monto = "";

        public string UUID = "";
        public string FechaTimbrado = "";
        public string NoCertificadoSAT = "";
        public string RfcProvCertif = "";
        public string SelloCFD = "";

        /// <summary>
        /// Load errors propagate to the caller; attribute errors inside each loop are ignored.
        /// </summary>
        public void LeeXml(string ruta)
        {
            XmlDocument myxml = new XmlDocument();
            myxml.XmlResolver = null;
            myxml.Load(ruta);

            XmlNodeList nodeLst;

            /*COMPROBANTE*/
            nodeLst = myxml.GetElementsByTagName("cfdi:Comprobante");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    // The assignments run in order, so a missing Moneda, for example, leaves Total
                    // empty, and the caller then pads an empty total to "0000000000.000000". Folio
                    // and Serie are optional.
                    Fecha = nodeLst[i].Attributes["Fecha"].Value;
                    Sello = nodeLst[i].Attributes["Sello"].Value;
                    NoCertificado = nodeLst[i].Attributes["NoCertificado"].Value;
                    Certificado = nodeLst[i].Attributes["Certificado"].Value;
                    SubTotal = nodeLst[i].Attributes["SubTotal"].Value;
                    Moneda = nodeLst[i].Attributes["Moneda"].Value;
                    Total = nodeLst[i].Attributes["Total"].Value;
                    Folio = nodeLst[i].Attributes["Folio"]?.Value ?? "";
                    Serie = nodeLst[i].Attributes["Serie"]?.Value ?? "";
                }
                catch (Exception)
                {

                }
            }

            /*EMISOR*/
            nodeLst = myxml.GetElementsByTagName("cfdi:Emisor");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    // Rfc is assigned before Nombre, so an emisor without Nombre still gives its
                    // RFC.
                    EmisorRfc = nodeLst[i].Attributes["Rfc"].Value;
                    EmisorNombre = nodeLst[i].Attributes["Nombre"].Value;
                }
                catch (Exception)
                {
                }
            }

            /*RECEPTOR*/
            nodeLst = myxml.GetElementsByTagName("cfdi:Receptor");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    ReceptorRfc = nodeLst[i].Attributes["Rfc"].Value;
                    ReceptorNombre = nodeLst[i].Attributes["Nombre"].Value;
                }
                catch (Exception)
                {

                }
            }

            /*COMPLEMENTO*/
            nodeLst = myxml.GetElementsByTagName("pago10:Pago");
            // Only elements with the pago10 prefix are read. With several payments, FechaPago,
            // FormaDePagoP, MonedaP and Monto come from the last one.
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    FechaPago = nodeLst[i].Attributes["FechaPago"].Value;
                    FormaDePagoP = nodeLst[i].Attributes["FormaDePagoP"].Value;
                    MonedaP = nodeLst[i].Attributes["MonedaP"].Value;
                    Monto = nodeLst[i].Attributes["Monto"].Value;
                }
                catch (Exception)
                {

                }
            }

            /*TIMBRE*/
            nodeLst = myxml.GetElementsByTagName("tfd:TimbreFiscalDigital");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    // UUID is read first, so it is kept even when a later stamp attribute is
                    // missing.
                    UUID = nodeLst[i].Attributes["UUID"].Value;
                    FechaTimbrado = nodeLst[i].Attributes["FechaTimbrado"].Value;
                    NoCertificadoSAT = nodeLst[i].Attributes["NoCertificadoSAT"].Value;
                    RfcProvCertif = nodeLst[i].Attributes["RfcProvCertif"].Value;
                    SelloCFD = nodeLst[i].Attributes["SelloCFD"].Value;
                    NoCertificadoSAT = nodeLst[i].Attributes["NoCertificadoSAT"].Value;
                }
                catch (Exception)
                {

                }
            }

            nodeLst = myxml.GetElementsByTagName("ext:CadenaOriginal");
            for (int i = 0; i < nodeLst.Count; i++)
            {
               
            }
        }
    }
}
