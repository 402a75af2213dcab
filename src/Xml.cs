/*
 * Reads a CFDI XML file into public string fields: comprobante data, emisor and receptor RFCs, and
 * the stamp UUID and certificate data. When the file has no ready-made original string, it builds
 * one from the stamp. LeeXml is the reader used by the validation flow. It accepts both the 3.2
 * lower-case attribute names and the capitalized names of later versions, and it keeps the value
 * of the last matching element. Two more readers are separate: one takes the cancellation status
 * from a Folios element, and one lists concepts with their product and unit keys.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace ZalreDex
{
    class Xml
    {
        public string Serie = "";
        public string Factura = "";
        public string FechaEmision = "";
        public string Sello = "";
        public string noCertificado = "";
        public string certificado = "";
        public string Total = "";
        public string RFCEmisor = "";
        public string RFCReceptor = "";
        public string UUID = "";
        public string FechaTimbrado = "";
        public string selloCFD = "";
        public string noCertificadoSAT = "";
        public string versionTimbre;
        public string RfcProvCertif = "";
        public string selloSAT = "";
        /// <summary>
        /// Either the text of an ext:CadenaOriginal element, or the stamp string that LeeXml builds
        /// when that element is absent.
        /// </summary>
        public string CadenaOriginal = "";
        /// <summary>
        /// Read first, because every section below uses it to choose between lower-case (3.2) and
        /// capitalized attribute names.
        /// </summary>
        public string Version = "";
        /// <summary>
        /// Filled only by LeeXmlCanc.
        /// </summary>
        public string EstatusUUID = "";
        /// <summary>
        /// Set only by LeeXmlClaveProdServ when a concept or the whole file cannot be read.
        /// </summary>
        public string Error = "";

        public string Paso = "";

        
        /// <summary>
        /// Load errors propagate to the caller. After that, each element is read in its own try
        /// block, so a missing attribute leaves that element's later fields unset and no exception
        /// is raised. Tag names are matched including the cfdi:, tfd: and ext: prefixes as written
        /// in the file.
        /// </summary>
        public void LeeXml(string ruta)
        {
            XmlDocument myxml = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external DTDs or entities while
            // loading.
            myxml.XmlResolver = null;
            myxml.Load(ruta);

            XmlNodeList nodeLst;

            /*COMPROBANTE*/
            nodeLst = myxml.GetElementsByTagName("cfdi:Comprobante");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    // Both spellings are tried; a missing attribute gives null, .Value throws and
                    // the catch ignores it. If neither exists, Version stays empty and the
                    // capitalized branch is used.
                    try
                    {
                        Version = nodeLst[i].Attributes["version"].Value;
                    }
                    catch (Exception) { }

                    try
                    {
                        Version = nodeLst[i].Attributes["Version"].Value;
                    }
                    catch (Exception) { }

                    if (Version == "3.2")
                    {
                        FechaEmision = nodeLst[i].Attributes["fecha"].Value;
                        Sello = nodeLst[i].Attributes["sello"].Value;
                        noCertificado = nodeLst[i].Attributes["noCertificado"].Value;
                        certificado = nodeLst[i].Attributes["certificado"].Value;
                        Total = nodeLst[i].Attributes["total"].Value;
                        // Serie is optional and becomes empty; the other comprobante attributes
                        // are required, and the first one missing stops the assignments that
                        // follow it.
                        Serie = nodeLst[i].Attributes["serie"]?.Value ?? "";
                        Factura = nodeLst[i].Attributes["folio"].Value;
                    }
                    else
                    {
                        FechaEmision = nodeLst[i].Attributes["Fecha"].Value;
                        Sello = nodeLst[i].Attributes["Sello"].Value;
                        noCertificado = nodeLst[i].Attributes["NoCertificado"].Value;
                        certificado = nodeLst[i].Attributes["Certificado"].Value;
                        Total = nodeLst[i].Attributes["Total"].Value;
                        Serie = nodeLst[i].Attributes["Serie"]?.Value ?? "";
                        Factura = nodeLst[i].Attributes["Folio"].Value;
                    }
                }
                catch (Exception)
                {
 
                }
            }

            /*EMISOR*/
            nodeLst = myxml.GetElementsByTagName("cfdi:Emisor");
            // With several matching elements, the last one read sets the RFC.
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    if (Version == "3.2")
                    {
                        RFCEmisor = nodeLst[i].Attributes["rfc"].Value;
                    }
                    else
                    {
                        RFCEmisor = nodeLst[i].Attributes["Rfc"].Value;
                    }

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
                    if (Version == "3.2")
                    {
                        RFCReceptor = nodeLst[i].Attributes["rfc"].Value;
                    }
                    else
                    {
                        RFCReceptor = nodeLst[i].Attributes["Rfc"].Value;
                    }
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
                    // The 3.2 stamp has no RfcProvCertif, so that field stays empty for 3.2 files.
                    if (Version == "3.2")
                    {
                        UUID = nodeLst[i].Attributes["UUID"].Value;
                        FechaTimbrado = nodeLst[i].Attributes["FechaTimbrado"].Value;
                        noCertificadoSAT = nodeLst[i].Attributes["noCertificadoSAT"].Value;
                        selloSAT = nodeLst[i].Attributes["selloSAT"].Value;
                        selloCFD = nodeLst[i].Attributes["selloCFD"].Value;
                        versionTimbre = nodeLst[i].Attributes["version"].Value;
                    }
                    else
                    {
                        UUID = nodeLst[i].Attributes["UUID"].Value;
                        FechaTimbrado = nodeLst[i].Attributes["FechaTimbrado"].Value;
                        noCertificadoSAT = nodeLst[i].Attributes["NoCertificadoSAT"].Value;
                        selloSAT = nodeLst[i].Attributes["SelloSAT"].Value;
                        selloCFD = nodeLst[i].Attributes["SelloCFD"].Value;
                        versionTimbre = nodeLst[i].Attributes["Version"].Value;
                        RfcProvCertif = nodeLst[i].Attributes["RfcProvCertif"].Value;
                    }
                }
                catch (Exception)
                {
 
                }
                }

            nodeLst = myxml.GetElementsByTagName("ext:CadenaOriginal");
            for (int i = 0; i < nodeLst.Count; i++)
            {
                try
                {
                    CadenaOriginal = nodeLst[i].InnerXml;
                }
                catch (Exception)
                {
                }
            }

            // Built in the order version, UUID, stamp date, provider RFC (only for stamp version
            // 1.1), CFD seal, SAT certificate number; for example "||1.1|U|F|P|S|N||".
            if (CadenaOriginal == "")
            {
                CadenaOriginal = "||" + versionTimbre + "|" + UUID + "|" + FechaTimbrado + "|" + (versionTimbre == "1.1" ? RfcProvCertif + "|" : "") + selloCFD + "|" + noCertificadoSAT + "||";
            }
        }

        /// <summary>
        /// Keeps the EstatusUUID text of the last Folios element. A Folios element without that
        /// child makes the indexer return null and throws, and the exception is not caught here.
        /// </summary>
        public void LeeXmlCanc(string ruta)
        {
            XmlDocument myxml = new XmlDocument();
            myxml.XmlResolver = null;
            myxml.Load(ruta);

            XmlNodeList Folios = myxml.GetElementsByTagName("Folios");
            foreach (XmlNode Folio in Folios)
            {
                EstatusUUID = Folio["EstatusUUID"].InnerText;
            }
        }

        /// <summary>
        /// Never throws. A concept without ClaveProdServ or ClaveUnidad is logged and skipped, and
        /// Error is set, while the remaining concepts are still added. If the file cannot be
        /// loaded, an empty list is returned.
        /// </summary>
        public List<ClassConceptos> LeeXmlClaveProdServ(string ruta)
        {
            StrWrite Str = new StrWrite();
            string R = Globales.R;

            List<ClassConceptos> XmlConceptos = new List<ClassConceptos>();
            try
            {
                XmlDocument myxml = new XmlDocument();
                myxml.XmlResolver = null;
                myxml.Load(ruta);

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(myxml.NameTable);
                // The XPath only matches elements in the CFDI 3 namespace under the root
                // Comprobante, so a file in another namespace gives an empty list.
                xmlnsManager.AddNamespace("ns", "http://www.sat.gob.mx/cfd/3");

                XmlNodeList Conceptos = myxml.SelectNodes("ns:Comprobante/ns:Conceptos/ns:Concepto", xmlnsManager);
                foreach (XmlNode Concepto in Conceptos)
                {
                    try
                    {
                        ClassConceptos DatosConceptos = new ClassConceptos();

                        DatosConceptos.ClaveProdServ = Concepto.Attributes["ClaveProdServ"].InnerText;
                        DatosConceptos.ClaveUnidad = Concepto.Attributes["ClaveUnidad"].InnerText;

                        // NoIdentificacion and Descripcion are optional; when missing, they keep
                        // the ClassConceptos defaults.
                        try
                        {
                            DatosConceptos.NoIdentificacion = Concepto.Attributes["NoIdentificacion"].InnerText;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            DatosConceptos.Descripcion = Concepto.Attributes["Descripcion"].InnerText;
                        }
                        catch (Exception)
                        {
                        }

                        XmlConceptos.Add(DatosConceptos);
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr("LeeXmlClaveProdServ. Error: " + ex.Message, R);
                        Error = "Error: " + ex.Message;
                    }
                }

                return XmlConceptos;
            }
            catch (Exception ex)
            {
                Str.WriteStr("LeeXmlClaveProdServ. Error: " + ex.Message, R);
                Error = "Error: " + ex.Message;
                return XmlConceptos;
            }
        }
    }
}
