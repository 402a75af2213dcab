// Stand-in for the Scisa eFact SDK: the CFDI 3.3 model and the complements ZalreDex adds, with
// only the members the program uses. Each class is written as the SAT's XML by Xml.cs: fields in
// declaration order, values as attributes, objects and lists as child elements, "…Specified"
// flags honoured, empty strings left out.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Scisa.eFact.SDK3.CFDI
{
    public class Comprobante
    {
        public string Version = "3.3";
        public string Serie;
        public string Folio;
        public DateTime Fecha;
        public string Sello;
        public string FormaPago;
        public string NoCertificado;
        public string Certificado;
        public string CondicionesDePago;
        public decimal SubTotal;
        public decimal Descuento;
        public bool DescuentoSpecified;
        public string Moneda;
        public decimal TipoCambio;
        public bool TipoCambioSpecified;
        public decimal Total;
        public string TipoDeComprobante;
        public string MetodoPago;
        public string LugarExpedicion;
        public string Confirmacion;
        public ComprobanteCfdiRelacionados CfdiRelacionados;
        public ComprobanteEmisor Emisor;
        public ComprobanteReceptor Receptor;
        [Elemento("Concepto")] public List<ComprobanteConcepto> Conceptos = new List<ComprobanteConcepto>();
        public ComprobanteImpuestos Impuestos = new ComprobanteImpuestos();
        public ComprobanteComplemento Complemento;
        public ComprobanteAddenda Addenda;

        public string Serialize(bool Identado) { return Xml.Escribe(this, Identado); }

        public void GuardarArchivo(string Ruta, bool Identado) { System.IO.File.WriteAllText(Ruta, Serialize(Identado), new System.Text.UTF8Encoding(false)); }

        public static Comprobante CargarArchivo(string Ruta) { return Deserialize(System.IO.File.ReadAllText(Ruta)); }

        public static Comprobante Deserialize(string Texto)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(Texto);
            return (Comprobante)Xml.Lee(Doc.DocumentElement, typeof(Comprobante));
        }

        void Agrega(object Complemento)
        {
            if (this.Complemento == null) this.Complemento = new ComprobanteComplemento();
            this.Complemento.Items.Add(Complemento);
        }

        public void AgregarComplementoComercioExterior(ComercioExterior c) { Agrega(c); }
        public void AgregarComplementoleyendas(LeyendasFiscales c) { Agrega(c); }
        public void AgregarComplementoImpuestosLocal(ImpuestosLocales c) { Agrega(c); }
        public void AgregarComplementoPagos(Pagos c) { Agrega(c); }
        public void AgregarComplementoTimbre(TimbreFiscalDigital c) { Agrega(c); }
    }

    public class ComprobanteCfdiRelacionados
    {
        public string TipoRelacion;
        public List<ComprobanteCfdiRelacionadosCfdiRelacionado> CfdiRelacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
    }

    public class ComprobanteCfdiRelacionadosCfdiRelacionado
    {
        public string UUID;
    }

    public class ComprobanteEmisor
    {
        public string Rfc;
        public string Nombre;
        public string RegimenFiscal;
    }

    public class ComprobanteReceptor
    {
        public string Rfc;
        public string Nombre;
        public string ResidenciaFiscal;
        public string NumRegIdTrib;
        public string UsoCFDI;
    }

    public class ComprobanteConcepto
    {
        public string ClaveProdServ;
        public string NoIdentificacion;
        public decimal Cantidad;
        public string ClaveUnidad;
        public string Unidad;
        public string Descripcion;
        public decimal ValorUnitario;
        public decimal Importe;
        public decimal Descuento;
        public bool DescuentoSpecified;
        public ComprobanteConceptoImpuestos Impuestos;
        public ComprobanteConceptoCuentaPredial CuentaPredial;
    }

    public class ComprobanteConceptoImpuestos
    {
        [Elemento("Traslado")] public List<ComprobanteConceptoImpuestosTraslado> Traslados;
        [Elemento("Retencion")] public List<ComprobanteConceptoImpuestosRetencion> Retenciones;
    }

    public class ComprobanteConceptoImpuestosTraslado
    {
        public decimal Base;
        public string Impuesto;
        public string TipoFactor;
        public string TasaOCuota;
        public decimal Importe;
        public bool ImporteSpecified;
    }

    public class ComprobanteConceptoImpuestosRetencion
    {
        public decimal Base;
        public string Impuesto;
        public string TipoFactor;
        public decimal TasaOCuota;
        public decimal Importe;
    }

    public class ComprobanteConceptoCuentaPredial
    {
        public string Numero;
    }

    public class ComprobanteImpuestos
    {
        public decimal TotalImpuestosRetenidos;
        public bool TotalImpuestosRetenidosSpecified;
        public decimal TotalImpuestosTrasladados;
        public bool TotalImpuestosTrasladadosSpecified;
        [Elemento("Retencion")] public List<ComprobanteImpuestosRetencion> Retenciones;
        [Elemento("Traslado")] public List<ComprobanteImpuestosTraslado> Traslados;
    }

    public class ComprobanteImpuestosRetencion
    {
        public string Impuesto;
        public decimal Importe;
    }

    public class ComprobanteImpuestosTraslado
    {
        public string Impuesto;
        public string TipoFactor;
        public string TasaOCuota;
        public decimal Importe;
    }

    public class ComprobanteComplemento
    {
        public List<object> Items = new List<object>();
    }

    public class ComprobanteAddenda
    {
        public List<XmlElement> Any = new List<XmlElement>();
    }

    public class TimbreFiscalDigital
    {
        public string Version = "1.1";
        public string UUID;
        public string FechaTimbrado;
        public string RfcProvCertif;
        public string Leyenda;
        public string SelloCFD;
        public string NoCertificadoSAT;
        public string SelloSAT;

        public string CadenaOriginalTimbreFiscalDigital
        {
            get { return Cadena.DeTimbre(this); }
        }

        public static TimbreFiscalDigital Deserialize(Comprobante c)
        {
            if (c.Complemento != null)
                foreach (object o in c.Complemento.Items)
                    if (o is TimbreFiscalDigital) return (TimbreFiscalDigital)o;
            throw new InvalidOperationException("El comprobante no tiene TimbreFiscalDigital.");
        }
    }

    public class Pagos
    {
        public string Version = "1.0";
        public List<PagosPago> Pago = new List<PagosPago>();
    }

    public class PagosPago
    {
        public DateTime FechaPago;
        public string FormaDePagoP;
        public string MonedaP;
        public decimal TipoCambioP;
        public bool TipoCambioPSpecified;
        public decimal Monto;
        public string NumOperacion;
        public string RfcEmisorCtaOrd;
        public string NomBancoOrdExt;
        public string CtaOrdenante;
        public string RfcEmisorCtaBen;
        public string CtaBeneficiario;
        public List<PagosPagoDoctoRelacionado> DoctoRelacionado = new List<PagosPagoDoctoRelacionado>();
    }

    public class PagosPagoDoctoRelacionado
    {
        public string IdDocumento;
        public string Serie;
        public string Folio;
        public string MonedaDR;
        public decimal TipoCambioDR;
        public bool TipoCambioDRSpecified;
        public string MetodoDePagoDR;
        public string NumParcialidad;
        public decimal ImpSaldoAnt;
        public bool ImpSaldoAntSpecified;
        public decimal ImpPagado;
        public bool ImpPagadoSpecified;
        public decimal ImpSaldoInsoluto;
        public bool ImpSaldoInsolutoSpecified;
    }

    public class ComercioExterior
    {
        public string Version = "1.1";
        public string MotivoTraslado;
        public string TipoOperacion;
        public string ClaveDePedimento;
        public bool ClaveDePedimentoSpecified;
        public int CertificadoOrigen;
        public bool CertificadoOrigenSpecified;
        public string NumCertificadoOrigen;
        public string NumeroExportadorConfiable;
        public string Incoterm;
        public bool IncotermSpecified;
        public int Subdivision;
        public bool SubdivisionSpecified;
        public string Observaciones;
        public decimal TipoCambioUSD;
        public bool TipoCambioUSDSpecified;
        public decimal TotalUSD;
        public bool TotalUSDSpecified;
        public ComercioExteriorEmisor Emisor;
        public ComercioExteriorReceptor Receptor;
        [Elemento("Mercancia")] public ComercioExteriorMercancia[] Mercancias;
    }

    public class ComercioExteriorEmisor
    {
        public ComercioExteriorEmisorDomicilio Domicilio;
    }

    public class ComercioExteriorEmisorDomicilio
    {
        public string Calle;
        public string Localidad;
        public bool LocalidadSpecified;
        public string Municipio;
        public bool MunicipioSpecified;
        public string Estado;
        public string Pais;
        public string CodigoPostal;
    }

    public class ComercioExteriorReceptor
    {
        public ComercioExteriorReceptorDomicilio Domicilio;
    }

    public class ComercioExteriorReceptorDomicilio
    {
        public string Calle;
        public string Localidad;
        public string Municipio;
        public string Estado;
        public string Pais;
        public string CodigoPostal;
    }

    public class ComercioExteriorMercancia
    {
        public string NoIdentificacion;
        public string FraccionArancelaria;
        public bool FraccionArancelariaSpecified;
        public decimal CantidadAduana;
        public bool CantidadAduanaSpecified;
        public string UnidadAduana;
        public bool UnidadAduanaSpecified;
        public decimal ValorUnitarioAduana;
        public bool ValorUnitarioAduanaSpecified;
        public decimal ValorDolares;
    }

    public class LeyendasFiscales
    {
        public string version = "1.0";
        public List<LeyendasFiscalesLeyenda> Leyenda = new List<LeyendasFiscalesLeyenda>();
    }

    public class LeyendasFiscalesLeyenda
    {
        public string disposicionFiscal;
        public string norma;
        public string textoLeyenda;
    }

    public class ImpuestosLocales
    {
        public string version = "1.0";
        public decimal TotaldeRetenciones;
        public decimal TotaldeTraslados;
        public ImpuestosLocalesRetencionesLocales RetencionesLocales;
    }

    public class ImpuestosLocalesRetencionesLocales
    {
        public string ImpLocRetenido;
        public decimal TasadeRetencion;
        public decimal Importe;
    }

    // Marks a list written inside a wrapper element, one child per item with this name.
    [AttributeUsage(AttributeTargets.Field)]
    public class ElementoAttribute : Attribute
    {
        public readonly string Nombre;
        public ElementoAttribute(string Nombre) { this.Nombre = Nombre; }
    }
}
