<?xml version="1.0" encoding="UTF-8"?>
<!-- Written for MiteRia in place of SAT's stylesheet of the same name (plainest working form).
     Original string of a CFDI 4.0 in SAT's form: "||" + the values "|"-separated + "||".
     Every attribute of every element, in document order (the schema's order, as the documents
     are written), with whitespace collapsed (normalize-space). Left out: the root's Sello and Certificado,
     namespaced attributes (xsi:schemaLocation), the Addenda and the TimbreFiscalDigital.
     The root-level Impuestos keep SAT's order: retentions, their total, transfers, their total. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cfdi="http://www.sat.gob.mx/cfd/4" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="/">|<xsl:apply-templates select="cfdi:Comprobante"/>||</xsl:template>
  <xsl:template match="/cfdi:Comprobante">
    <xsl:apply-templates select="@*[name()!='Sello' and name()!='Certificado']"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="/cfdi:Comprobante/cfdi:Impuestos">
    <xsl:apply-templates select="cfdi:Retenciones"/>
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:apply-templates select="cfdi:Traslados"/>
    <xsl:apply-templates select="@TotalImpuestosTrasladados"/>
  </xsl:template>
  <xsl:template match="cfdi:Addenda|tfd:TimbreFiscalDigital"/>
  <xsl:template match="*">
    <xsl:apply-templates select="@*"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="@*[namespace-uri()='']">|<xsl:value-of select="normalize-space(.)"/></xsl:template>
  <xsl:template match="@*"/>
</xsl:stylesheet>
