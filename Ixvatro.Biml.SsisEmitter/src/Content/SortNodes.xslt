<?xml version="1.0" encoding="utf-8"?>
<!-- First pass over an emitted package: copies every node in document order (child order carries
     meaning in a package, e.g. executables, paths and column lists). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8" indent="no" />
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()" />
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
