<?xml version="1.0" encoding="UTF-8"?>
<!-- Representación impresa del CFDI 3.3 (factura, venta, factura diaria, pago): una línea de texto por renglón del PDF.
     EspecialesPdf.ActualizaXsl llena los *_REPLACE. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cfdi="http://www.sat.gob.mx/cfd/3" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:variable name="n" select="'&#10;'"/>
  <xsl:template match="/cfdi:Comprobante">
    <xsl:value-of select="concat('TIPODOCUMENTO_REPLACE ', @Serie, '-', @Folio, $n)"/>
    <xsl:value-of select="concat('Folio fiscal: ', cfdi:Complemento/tfd:TimbreFiscalDigital/@UUID, $n)"/>
    <xsl:value-of select="concat('Fecha: ', @Fecha, '   Lugar de expedición: ', @LugarExpedicion, '   Tipo: ', @TipoDeComprobante, $n)"/>
    <xsl:value-of select="concat('Emisor: ', cfdi:Emisor/@Nombre, '  RFC: ', cfdi:Emisor/@Rfc, '  Régimen: ', cfdi:Emisor/@RegimenFiscal, '  Tel: TELEFONO_REPLACE TELEFONO1_REPLACE', $n)"/>
    <xsl:value-of select="concat('Receptor: CLIENTE_REPLACE ', cfdi:Receptor/@Nombre, '  RFC: ', cfdi:Receptor/@Rfc, '  Uso CFDI: ', cfdi:Receptor/@UsoCFDI, $n)"/>
    <xsl:value-of select="concat('Vendedor: VENDEDOR_REPLACE   Referencia: REFERENCIA_REPLACE   Orden de compra: OCC_REPLACE   Documento: FOLIO_REPLACE', $n)"/>
    <xsl:value-of select="concat('Forma de pago: ', @FormaPago, '   Método de pago: ', @MetodoPago, '   Moneda: ', @Moneda, '   Condiciones: ', @CondicionesDePago, $n, $n)"/>
    <xsl:value-of select="concat('Cantidad | Unidad | Clave | Código | Descripción | Precio | Importe', $n)"/>
    <xsl:for-each select="cfdi:Conceptos/cfdi:Concepto">
      <xsl:value-of select="concat(@Cantidad, ' | ', @ClaveUnidad, ' ', @Unidad, ' | ', @ClaveProdServ, ' | ', @NoIdentificacion, ' | ', @Descripcion, ' | ', @ValorUnitario, ' | ', @Importe, $n)"/>
    </xsl:for-each>
    <xsl:value-of select="concat($n, 'Subtotal: ', @SubTotal, '   DESCUENTO_REPLACE', $n)"/>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado">
      <xsl:value-of select="concat('Traslado ', @Impuesto, ' ', @TipoFactor, ' ', @TasaOCuota, ': ', @Importe, $n)"/>
    </xsl:for-each>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion">
      <xsl:value-of select="concat('Retención ', @Impuesto, ': ', @Importe, $n)"/>
    </xsl:for-each>
    <xsl:value-of select="concat('Total: ', @Total, $n, 'TOTALLETRA_REPLACE', $n, 'REGALOS_REPLACE', $n, 'COMENTARIO_REPLACE', $n)"/>
    <xsl:value-of select="concat('Cliente: TIPOCLIENTE_REPLACE CLASIFICACIONCLIENTE_REPLACE', $n, $n)"/>
    <xsl:value-of select="concat('Certificado del emisor: ', @NoCertificado, '   Certificado del SAT: ', cfdi:Complemento/tfd:TimbreFiscalDigital/@NoCertificadoSAT, $n)"/>
    <xsl:value-of select="concat('Fecha de timbrado: ', cfdi:Complemento/tfd:TimbreFiscalDigital/@FechaTimbrado, $n)"/>
    <xsl:value-of select="concat('Sello digital del CFDI: ', @Sello, $n)"/>
    <xsl:value-of select="concat('Sello del SAT: ', cfdi:Complemento/tfd:TimbreFiscalDigital/@SelloSAT, $n)"/>
    <xsl:value-of select="concat('Este documento es una representación impresa de un CFDI. UUID_REPLACE', $n)"/>
  </xsl:template>
</xsl:stylesheet>
