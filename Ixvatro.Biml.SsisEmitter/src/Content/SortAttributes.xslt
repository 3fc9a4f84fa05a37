<?xml version="1.0" encoding="utf-8"?>
<!-- Second pass: writes the attributes of every element ordered by qualified name, so the same
     model always gives the same text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8" indent="no" />
  <xsl:template match="*">
    <xsl:copy>
      <xsl:apply-templates select="@*">
        <xsl:sort select="name()" data-type="text" order="ascending" />
      </xsl:apply-templates>
      <xsl:apply-templates select="node()" />
    </xsl:copy>
  </xsl:template>
  <xsl:template match="@*|text()|comment()|processing-instruction()">
    <xsl:copy />
  </xsl:template>
</xsl:stylesheet>
