/*
 * Two build engine options, with explicit values 0 and 1 and a display string on each for the type
 * converter.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Windows.Controls.Settings.Options
{
    [TypeConverter(typeof(EnumFriendlyValueConverter<BimlStudioBuildEngine>))]
  public enum BimlStudioBuildEngine
  {
    [EnumFriendlyValue("MSBuild")]
    MSBuild = 0,

    [EnumFriendlyValue("Bimlc.exe")]
    BimlcExe = 1
  }
}
