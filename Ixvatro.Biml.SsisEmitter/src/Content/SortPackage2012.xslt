<?xml version="1.0" encoding="utf-8"?>
<!-- Last pass for the 2012 and later formats: properties live in attributes there, so the remaining
     DTS:Property elements (property expressions and design-time values) are ordered by DTS:Name
     ahead of the other children, whose order is kept. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:DTS="www.microsoft.com/SqlServer/Dts">
  <xsl:output method="xml" encoding="utf-8" indent="no" />
  <xsl:template match="*">
    <xsl:copy>
      <xsl:apply-templates select="@*" />
      <xsl:apply-templates select="DTS:Property">
        <xsl:sort select="@DTS:Name" data-type="text" order="ascending" />
      </xsl:apply-templates>
      <xsl:apply-templates select="node()[not(self::DTS:Property)]" />
    </xsl:copy>
  </xsl:template>
  <xsl:template match="@*|text()|comment()|processing-instruction()">
    <xsl:copy />
  </xsl:template>
</xsl:stylesheet>
