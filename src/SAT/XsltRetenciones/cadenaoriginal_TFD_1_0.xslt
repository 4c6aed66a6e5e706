<?xml version="1.0" encoding="UTF-8"?>
<!-- Written for MiteRia in place of SAT's stylesheet of the same name (plainest working form).
     Original string of a TimbreFiscalDigital 1.0:
     ||version|UUID|FechaTimbrado|selloCFD|noCertificadoSAT||
     The tfd:TimbreFiscalDigital template writes the whole string, so it is complete both when the
     transform is handed that node itself and when it is handed a document that holds it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="/">
    <xsl:apply-templates select="(//tfd:TimbreFiscalDigital)[1]"/>
  </xsl:template>
  <xsl:template match="tfd:TimbreFiscalDigital">|<xsl:apply-templates select="@version"/>
    <xsl:apply-templates select="@UUID"/>
    <xsl:apply-templates select="@FechaTimbrado"/>
    <xsl:apply-templates select="@selloCFD"/>
    <xsl:apply-templates select="@noCertificadoSAT"/>||</xsl:template>
  <xsl:template match="@*">|<xsl:value-of select="normalize-space(.)"/></xsl:template>
</xsl:stylesheet>
