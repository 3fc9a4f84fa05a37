using System.Text;

namespace Ixvatro.Utility.VisualStudioProject
{
    public class AssemblyInfo
    {
        public string AssemblyTitle { get; set; }
        public string AssemblyDescription { get; set; }
        public string AssemblyConfiguration { get; set; }
        public string AssemblyCompany { get; set; }
        public string AssemblyProduct { get; set; }
        public string AssemblyCopyright { get; set; }
        public string AssemblyTrademark { get; set; }
        public string AssemblyCulture { get; set; }
        public string AssemblyVersion { get; set; }

        public string EmitFile()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("using System.Reflection;");
            sb.AppendLine("using System.Runtime.CompilerServices;");
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyTitle(\"{0}\")]", AssemblyTitle));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyDescription(\"{0}\")]", AssemblyDescription));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyConfiguration(\"{0}\")]", AssemblyConfiguration));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyCompany(\"{0}\")]", AssemblyCompany));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyProduct(\"{0}\")]", AssemblyProduct));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyCopyright(\"{0}\")]", AssemblyCopyright));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyTrademark(\"{0}\")]", AssemblyTrademark));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyCulture(\"{0}\")]", AssemblyCulture));
            sb.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[assembly: AssemblyVersion(\"{0}\")]", AssemblyVersion));
            return sb.ToString();
        }
    }
}
