/*
 * Snapshot is a bindable view model for one snapshot: its identity, customer, version, type,
 * description, author and date. Each setter assigns the field and raises PropertyChanged only when
 * the new value differs from the stored one, so assigning an equal value refreshes no bindings.
 * SnapshotData is a plain record that links a snapshot Uid to a table schema and name, a solve
 * order and an XML string.
 */
using System;

using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Biml.Dialogs
{
	public class Snapshot : ViewModelBase
	{
		private Guid _uid;
		private string _name;
		private Guid _customerUid;
		private string _customerName;
		private Guid _versionUid;
		private string _versionName;
		private short _snapshotTypeId;
		private string _description;
		private string _snapshotBy;
		private DateTime _snapshotDate;

		/// <summary>
		/// Passes null to the ViewModelBase constructor, which decides what that argument means.
		/// </summary>
		public Snapshot()
			: base(null)
		{
		}

		public Guid Uid
		{
			get { return _uid; }
			set
			{
				// Guid compares by value, so assigning an equal Guid is a no-op and raises
				// nothing.
				if(_uid != value)
				{
					_uid = value;
					OnPropertyChanged("Uid");
				}
			}
		}
		public string Name
		{
			get { return _name; }
			set
			{
				// String != compares contents, not references, so an equal string or null over
				// null changes nothing and raises no notification.
				if(_name != value)
				{
					_name = value;
					OnPropertyChanged("Name");
				}
			}
		}
		public Guid CustomerUid 
		{
			get { return _customerUid; }
			set
			{
				if(_customerUid != value)
				{
					_customerUid = value;
					OnPropertyChanged("CustomerUid");
				}
			}
		}
		public string CustomerName 
		{
			get { return _customerName; }
			set
			{
				if(_customerName != value)
				{
					_customerName = value;
					OnPropertyChanged("CustomerName");
				}
			}
		}
		public Guid VersionUid 
		{
			get { return _versionUid; }
			set
			{
				if(_versionUid != value)
				{
					_versionUid = value;
					OnPropertyChanged("VersionUid");
				}
			}
		}
		public string VersionName 
		{
			get { return _versionName; }
			set
			{
				if(_versionName != value)
				{
					_versionName = value;
					OnPropertyChanged("VersionName");
				}
			}
		}
		public short SnapshotTypeId 
		{
			get { return _snapshotTypeId; }
			set
			{
				if(_snapshotTypeId != value)
				{
					_snapshotTypeId = value;
					OnPropertyChanged("SnapshotTypeId");
				}
			}
		}
		public string Description
		{
			get { return _description; }
			set
			{
				if(_description != value)
				{
					_description = value;
					OnPropertyChanged("Description");
				}
			}
		}
		public string SnapshotBy
		{
			get { return _snapshotBy; }
			set
			{
				if(_snapshotBy != value)
				{
					_snapshotBy = value;
					OnPropertyChanged("SnapshotBy");
				}
			}
		}
		public DateTime SnapshotDate
		{
			get { return _snapshotDate; }
			set
			{
				// DateTime inequality compares ticks only, so a value that differs just in Kind
				// counts as equal and is not stored.
				if(_snapshotDate != value)
				{
					_snapshotDate = value;
					OnPropertyChanged("SnapshotDate");
				}
			}
		}
	}

	public class SnapshotData
	{
		public Guid SnapshotUID { get; set; }
		public string TableSchema { get; set; }
		public string TableName { get; set; }
		public int SolveOrder { get; set; }
		public string SnapshotDataXml { get; set; }
	}
}
