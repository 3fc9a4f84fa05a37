/*
 * Pairs a check, given the root asset's original name, with a parameterless rename of the Biml
 * file.
 */
using System.Web;

namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    public interface IRenameBimlFileViewModel
    {
        bool CanRenameBimlFileToMatchAsset(string rootAssetOriginalName);
        void RenameBimlFileToMatchAsset();
    }
}
