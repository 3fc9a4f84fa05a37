/*
 * Object with a settable Path, a parent-path change method and a last path fragment, which raises
 * property change notifications.
 */
using System.ComponentModel;
using System.Web;

namespace Ixvatro.Windows.Controls.PathGrouper
{
  public interface IPathProvider : INotifyPropertyChanged
  {
    string Path { get; set; }
    void ChangeParentPath(string parentPath);
    string LastPathFragment { get; }
  }
}
