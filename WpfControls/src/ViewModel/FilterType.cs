/*
 * Two filter modes, keyed to Name and ScopedName.
 */
using System.Web;

namespace Ixvatro.Windows.Controls.ViewModel
{
  public enum FilterType
  {
    Name,
    ScopedName,
  }
}
