<?xml version="1.0" encoding="UTF-8"?>
<!-- Written for MiteRia in place of SAT's stylesheet of the same name (plainest working form).
     Original string of a withholding receipt 1.0 in SAT's form: "||" + the values "|"-separated + "||".
     Every attribute of every element, in document order (the schema's order, as the documents
     are written), with whitespace collapsed (normalize-space). Left out: the root's Sello and Cert,
     namespaced attributes (xsi:schemaLocation), the Addenda and the TimbreFiscalDigital. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:retenciones="http://www.sat.gob.mx/esquemas/retencionpago/1" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="/">|<xsl:apply-templates select="retenciones:Retenciones"/>||</xsl:template>
  <xsl:template match="/retenciones:Retenciones">
    <xsl:apply-templates select="@*[name()!='Sello' and name()!='Cert']"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="retenciones:Addenda|tfd:TimbreFiscalDigital"/>
  <xsl:template match="*">
    <xsl:apply-templates select="@*"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="@*[namespace-uri()='']">|<xsl:value-of select="normalize-space(.)"/></xsl:template>
  <xsl:template match="@*"/>
</xsl:stylesheet>
