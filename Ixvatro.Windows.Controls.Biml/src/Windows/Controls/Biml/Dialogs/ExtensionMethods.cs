/*
 * Turns a BimlFlexBundleUpgradeLocation value into a short phrase naming that bundle location, for
 * use in user-facing text.
 */
using System;
using System.Xml.XPath;

namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
	public static class ExtensionMethods
	{
		public static String EnumValue(this BimlFlexBundleUpgradeLocation e)
		{
			switch(e)
			{
				case BimlFlexBundleUpgradeLocation.BimlStudioBundle:
					return "BimlStudio bundle for new projects";
				case BimlFlexBundleUpgradeLocation.CurrentProjectBundle:
					return "current project bundle";
				case BimlFlexBundleUpgradeLocation.BimlFlexDatabase:
					return "BimlFlex database";
				case BimlFlexBundleUpgradeLocation.BimlCatalogDatabase:
					return "BimlCatalog database";
				// Values outside the four listed cases, such as an out-of-range cast integer, get
				// a generic label instead of an exception.
				default:
					return "Unknown bundle";
			}
		}
	}
}
