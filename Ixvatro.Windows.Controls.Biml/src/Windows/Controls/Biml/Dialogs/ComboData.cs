/*
 * Holds a Uid and Name string pair, with no logic of its own.
 */
using System.Xml.XPath;

namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
	public class ComboData
	{
		public string Uid
		{
			get;set;
		}
		public string Name
		{
			get; set;
		}
	}
}
