<?xml version="1.0" encoding="utf-8"?>
<!--
  Revision list
  1. Version 2019.01, 10. January 2019, First release
  2. Version 2020.03, 02. March 2020, Tool table
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:msxsl="urn:schemas-microsoft-com:xslt" xmlns:MCS-Scripts="urn:MCS-Scripts" exclude-result-prefixes="msxsl MCS-Scripts">
  <xsl:output method="text"/>
  <msxsl:script implements-prefix="MCS-Scripts" language="C#">
    <![CDATA[
    public string MetaDataLine(string key, string value)
    {
        return key + "=" + value + "\n";
    }

    public string Tool(string name)
    {
        return "T" + name + " M6\n";
    }
    ]]>
  </msxsl:script>

  <xsl:template match="/">
    <xsl:apply-templates select="Root"/>
  </xsl:template>

  <xsl:template match="Root">
    <xsl:call-template name="TemplateCodeProduction"/>
  </xsl:template>

  <xsl:template match="Root-Configuration">
    <xsl:element name="Parameters" namespace="urn:MCS-IEParameters">
      <xsl:element name="CategoryNcSpecificatons" namespace="urn:MCS-IEParameters"/>
      <xsl:element name="CategoryTools" namespace="urn:MCS-IEParameters"/>
    </xsl:element>
  </xsl:template>

  <xsl:template name="TemplateToolChange">
    <xsl:if test="Database"/>
    <xsl:text>(MIRROR NO)&#10;</xsl:text>
  </xsl:template>

  <xsl:template name="TemplateCodeProduction">
    <xsl:text>(MIRROR NO)&#10;</xsl:text>
    <xsl:value-of select="MCS-Scripts:Tool(string(/Root/Info/@Tool))"/>
    <xsl:choose>
      <xsl:when test="/Root/Parameter[@ID='0x0012']/@value='1'">
        <xsl:text>M30&#10;</xsl:text>
      </xsl:when>
      <xsl:otherwise>
        <xsl:text>M2&#10;</xsl:text>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="Root/Info">
    <xsl:text>(INFO)&#10;</xsl:text>
  </xsl:template>
</xsl:stylesheet>
