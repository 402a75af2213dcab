// Stand-in for the Scisa eFact SDK: writes the model as the SAT's XML and reads it back, and
// builds the cadena original of CFDI 3.3 and of the TimbreFiscalDigital 1.1 from the SAT's rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Scisa.eFact.SDK3.CFDI
{
    static class Xml
    {
        const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        // Prefix, namespace and schema of each family of classes, by the start of the class name.
        static readonly string[][] Espacios =
        {
            new[] { "TimbreFiscalDigital", "tfd", "http://www.sat.gob.mx/TimbreFiscalDigital", "http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd" },
            new[] { "Pagos", "pago10", "http://www.sat.gob.mx/Pagos", "http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd" },
            new[] { "ComercioExterior", "cce11", "http://www.sat.gob.mx/ComercioExterior11", "http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd" },
            new[] { "LeyendasFiscales", "leyendasFisc", "http://www.sat.gob.mx/leyendasFiscales", "http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd" },
            new[] { "ImpuestosLocales", "implocal", "http://www.sat.gob.mx/implocal", "http://www.sat.gob.mx/sitio_internet/cfd/implocal/implocal.xsd" },
            new[] { "Comprobante", "cfdi", "http://www.sat.gob.mx/cfd/3", "http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd" },
        };

        static string[] Espacio(Type t) { return Espacios.First(e => t.Name.StartsWith(e[0])); }

        public static IEnumerable<FieldInfo> Campos(Type t)
        {
            return t.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken);
        }

        static bool EsValor(Type t) { return t == typeof(string) || t == typeof(decimal) || t == typeof(int) || t == typeof(DateTime); }

        // The value of an attribute as the SAT writes it, or null when it is left out.
        public static string Valor(object o, FieldInfo f)
        {
            FieldInfo Especificado = o.GetType().GetField(f.Name + "Specified");
            if (Especificado != null && !(bool)Especificado.GetValue(o)) return null;
            object v = f.GetValue(o);
            if (v == null) return null;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
            return s == "" ? null : s;
        }

        public static string Escribe(Comprobante c, bool Identado)
        {
            MemoryStream m = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(m, new XmlWriterSettings { Indent = Identado, Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("cfdi", "Comprobante", Espacio(typeof(Comprobante))[2]);
                w.WriteAttributeString("xmlns", "xsi", null, Xsi);
                string Esquemas = Espacio(typeof(Comprobante))[2] + " " + Espacio(typeof(Comprobante))[3];
                if (c.Complemento != null)
                    foreach (object o in c.Complemento.Items.Where(i => !(i is TimbreFiscalDigital)))
                        Esquemas += " " + Espacio(o.GetType())[2] + " " + Espacio(o.GetType())[3];
                w.WriteAttributeString("xsi", "schemaLocation", Xsi, Esquemas);
                if (c.Complemento != null)
                    foreach (object o in c.Complemento.Items.Where(i => !(i is TimbreFiscalDigital)))
                        w.WriteAttributeString("xmlns", Espacio(o.GetType())[1], null, Espacio(o.GetType())[2]);
                Contenido(w, c);
                w.WriteEndElement();
            }
            return Encoding.UTF8.GetString(m.ToArray());
        }

        // A complement declares its namespace after its own attributes, as the PAC's XML does.
        static void Elemento(XmlWriter w, string Nombre, object o, bool Complemento = false)
        {
            string[] e = Espacio(o.GetType());
            w.WriteStartElement(e[1], Nombre, e[2]);
            if (o is TimbreFiscalDigital) w.WriteAttributeString("xsi", "schemaLocation", Xsi, e[2] + " " + e[3]);
            Atributos(w, o);
            if (Complemento) w.WriteAttributeString("xmlns", e[1], null, e[2]);
            Contenido(w, o);
            w.WriteEndElement();
        }

        static void Atributos(XmlWriter w, object o)
        {
            foreach (FieldInfo f in Campos(o.GetType()).Where(f => EsValor(f.FieldType)))
            {
                string v = Valor(o, f);
                if (v != null) w.WriteAttributeString(f.Name, v);
            }
        }

        static void Contenido(XmlWriter w, object o)
        {
            if (o is Comprobante) Atributos(w, o);
            if (o is ComprobanteComplemento)
            {
                foreach (object i in ((ComprobanteComplemento)o).Items) Elemento(w, i.GetType().Name, i, true);
                return;
            }
            if (o is ComprobanteAddenda)
            {
                foreach (XmlElement x in ((ComprobanteAddenda)o).Any) x.WriteTo(w);
                return;
            }
            foreach (FieldInfo f in Campos(o.GetType()).Where(f => !EsValor(f.FieldType) && f.FieldType != typeof(bool)))
            {
                object v = f.GetValue(o);
                if (v == null) continue;
                if (v is IList)
                {
                    ElementoAttribute Envoltura = f.GetCustomAttribute<ElementoAttribute>();
                    IList Lista = (IList)v;
                    if (Lista.Count == 0) continue;
                    if (Envoltura != null)
                    {
                        string[] e = Espacio(o.GetType());
                        w.WriteStartElement(e[1], f.Name, e[2]);
                    }
                    foreach (object i in Lista) Elemento(w, Envoltura != null ? Envoltura.Nombre : f.Name, i);
                    if (Envoltura != null) w.WriteEndElement();
                }
                else if (!Vacio(v)) Elemento(w, f.Name, v);
            }
        }

        // An element with no value and no child is left out (a payment's empty Impuestos).
        static bool Vacio(object o)
        {
            if (o is ComprobanteComplemento) return ((ComprobanteComplemento)o).Items.Count == 0;
            if (o is ComprobanteAddenda) return ((ComprobanteAddenda)o).Any.Count == 0;
            foreach (FieldInfo f in Campos(o.GetType()).Where(f => f.FieldType != typeof(bool)))
            {
                object v = f.GetValue(o);
                if (v == null) continue;
                if (EsValor(f.FieldType)) { if (Valor(o, f) != null) return false; }
                else if (v is IList) { if (((IList)v).Count > 0) return false; }
                else if (!Vacio(v)) return false;
            }
            return true;
        }

        static readonly Type[] Complementos = { typeof(TimbreFiscalDigital), typeof(Pagos), typeof(ComercioExterior), typeof(LeyendasFiscales), typeof(ImpuestosLocales) };

        public static object Lee(XmlElement x, Type t)
        {
            object o = Activator.CreateInstance(t);
            List<XmlElement> Hijos = x.ChildNodes.OfType<XmlElement>().ToList();
            if (o is ComprobanteComplemento)
            {
                foreach (XmlElement h in Hijos)
                {
                    Type c = Complementos.FirstOrDefault(k => k.Name == h.LocalName);
                    if (c != null) ((ComprobanteComplemento)o).Items.Add(Lee(h, c));
                }
                return o;
            }
            if (o is ComprobanteAddenda)
            {
                ((ComprobanteAddenda)o).Any.AddRange(Hijos);
                return o;
            }
            foreach (FieldInfo f in Campos(t))
            {
                if (EsValor(f.FieldType))
                {
                    if (!x.HasAttribute(f.Name)) continue;
                    string s = x.GetAttribute(f.Name);
                    object v = f.FieldType == typeof(string) ? s
                        : f.FieldType == typeof(DateTime) ? DateTime.Parse(s, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(s, f.FieldType, CultureInfo.InvariantCulture);
                    f.SetValue(o, v);
                    FieldInfo Especificado = t.GetField(f.Name + "Specified");
                    if (Especificado != null) Especificado.SetValue(o, true);
                }
                else if (f.FieldType != typeof(bool))
                {
                    ElementoAttribute Envoltura = f.GetCustomAttribute<ElementoAttribute>();
                    bool EsLista = typeof(IList).IsAssignableFrom(f.FieldType);
                    if (!EsLista)
                    {
                        XmlElement h = Hijos.FirstOrDefault(k => k.LocalName == f.Name);
                        if (h != null) f.SetValue(o, Lee(h, f.FieldType));
                        continue;
                    }
                    Type Item = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
                    IEnumerable<XmlElement> Items = Envoltura == null ? Hijos.Where(k => k.LocalName == f.Name)
                        : Hijos.Where(k => k.LocalName == f.Name).SelectMany(k => k.ChildNodes.OfType<XmlElement>());
                    IList Lista = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(Item));
                    foreach (XmlElement h in Items) Lista.Add(Lee(h, Item));
                    if (Envoltura != null && Lista.Count == 0) continue;
                    if (f.FieldType.IsArray)
                    {
                        Array a = Array.CreateInstance(Item, Lista.Count);
                        Lista.CopyTo(a, 0);
                        f.SetValue(o, a);
                    }
                    else f.SetValue(o, Lista);
                }
            }
            return o;
        }
    }

    // The cadena original, per the SAT's published rules (cadenaoriginal_3_3 and
    // cadenaoriginal_TFD_1_1): every present value in the standard's order, "|" between them,
    // "||" at each end, white space folded.
    public static class Cadena
    {
        public static string DeComprobante(Comprobante c)
        {
            StringBuilder b = new StringBuilder("|");
            Agrega(b, c);
            return b.Append("||").ToString();
        }

        public static string DeTimbre(TimbreFiscalDigital t)
        {
            StringBuilder b = new StringBuilder("|");
            foreach (FieldInfo f in Xml.Campos(typeof(TimbreFiscalDigital)).Where(f => f.Name != "SelloSAT")) Valor(b, Xml.Valor(t, f));
            return b.Append("||").ToString();
        }

        static void Valor(StringBuilder b, string v)
        {
            if (v != null) b.Append("|").Append(Regex.Replace(v.Trim(), @"\s+", " "));
        }

        static void Agrega(StringBuilder b, object o)
        {
            if (o is ComprobanteAddenda || o is TimbreFiscalDigital) return;
            if (o is ComprobanteComplemento)
            {
                foreach (object i in ((ComprobanteComplemento)o).Items) Agrega(b, i);
                return;
            }
            if (o is ComprobanteImpuestos)
            {
                // Here the standard puts each total after its list.
                ComprobanteImpuestos i = (ComprobanteImpuestos)o;
                if (i.Retenciones != null) foreach (object r in i.Retenciones) Agrega(b, r);
                Valor(b, Xml.Valor(i, typeof(ComprobanteImpuestos).GetField("TotalImpuestosRetenidos")));
                if (i.Traslados != null) foreach (object t in i.Traslados) Agrega(b, t);
                Valor(b, Xml.Valor(i, typeof(ComprobanteImpuestos).GetField("TotalImpuestosTrasladados")));
                return;
            }
            foreach (FieldInfo f in Xml.Campos(o.GetType()))
            {
                if (f.FieldType == typeof(bool) || (o is Comprobante && (f.Name == "Sello" || f.Name == "Certificado"))) continue;
                object v = f.GetValue(o);
                if (v == null) continue;
                if (v is IList) { foreach (object i in (IList)v) Agrega(b, i); }
                else if (v is string || v is decimal || v is int || v is DateTime) Valor(b, Xml.Valor(o, f));
                else Agrega(b, v);
            }
        }
    }
}
