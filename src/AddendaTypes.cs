using System;
using System.Xml.Serialization;

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public enum DescripcionType
{
    Factura,

    [XmlEnum("Nota de Credito")]
    NotadeCredito,

    [XmlEnum("Nota de Cargo")]
    NotadeCargo,

    [XmlEnum("Recibo de Honorarios")]
    RecibodeHonorarios,

    [XmlEnum("Recibo de Arrendamiento")]
    RecibodeArrendamiento,

    [XmlEnum("Carta Porte")]
    CartaPorte,

    [XmlEnum("Comprobante Simplificado")]
    ComprobanteSimplificado,

    [XmlEnum("Donativo Deducible")]
    DonativoDeducible,

    [XmlEnum("Estado de Cuenta")]
    EstadodeCuenta,

    [XmlEnum("Comprobante Fiscal Digital para el Sector Primario")]
    ComprobanteFiscalDigitalparaelSectorPrimario,
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public enum NombreCortoType
{
    FAC,
    NCR,
    NCA,
    RHO,
    RAR,
    CPO,
    CSI,
    DDE,
    SP,
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(AnonymousType = true, Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public enum RetencionTypeImpuesto
{
    ISR,
    IVA,
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
[XmlRoot("AddendaBuzonFiscal", Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2", IsNullable = false)]
public class AddendaBuzonFiscalType
{
    [XmlElement("Extra")]
    public ExtraType[] Extra;

    [XmlAttribute]
    public string version = "2.0";
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.3038")]
[XmlType(Namespace = "http://www.buzonfiscal.com/ns/addenda/bf/2")]
public class ExtraType
{
    [XmlAttribute]
    public string atributo;

    [XmlAttribute]
    public string valor;
}
