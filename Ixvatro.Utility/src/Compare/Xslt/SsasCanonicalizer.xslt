<?xml version="1.0" encoding="utf-8"?>
<!--
  Canonical form of SSAS (ASSL) documents for comparison: a copy without the values that change on
  every deployment or processing run (timestamps and processing state) and without white space
  between elements.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" omit-xml-declaration="yes" />
  <xsl:strip-space elements="*" />

  <xsl:template match="@* | node()">
    <xsl:copy>
      <xsl:apply-templates select="@* | node()" />
    </xsl:copy>
  </xsl:template>

  <xsl:template match="*[local-name() = 'CreatedTimestamp' or local-name() = 'LastSchemaUpdate' or local-name() = 'LastProcessed' or local-name() = 'LastUpdate' or local-name() = 'State']" />
</xsl:stylesheet>
