/*
 * Concrete library that supplies the BimlFiles collection LibraryBase requires, as one readonly
 * ObservableCollection created in the constructor.
 */
using System.Collections.ObjectModel;

namespace Ixvatro.Flow.FlowFramework.Files
{
	public class Library : LibraryBase
	{
	    private readonly ObservableCollection<BimlFile> _bimlFiles;

	    public Library ()
	    {
	        _bimlFiles = new ObservableCollection<BimlFile>();
	    }

	    public override ObservableCollection<BimlFile> BimlFiles
		{
			get
			{
				return _bimlFiles;
			}
		}
	}
}
