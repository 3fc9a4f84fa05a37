/*
 * Contract for asset view models to report whether they are the root asset; Browsable(false) hides
 * the flag from property grids.
 */
using System.ComponentModel;
using System.Security.Cryptography;
using System.Web;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Utility.Naming;

namespace Ixvatro.Windows.Controls.ViewModel
{
  public interface IAssetViewModel
  {
    [Browsable(false)]
    bool IsRootAsset { get; }
  }
}
