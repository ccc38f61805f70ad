/*
 * Holds the federation server admins known to the application and keeps them in step with two
 * sources: an XML file in the per-user or shared application data folder, and the system's
 * registered data sources. Each admin added through AddConnect gets a fresh FedServerID from
 * IDGen. Delete and Update look admins up by that ID and remove or re-create the matching
 * registered DSN. Name lookups ignore case, and Clear and Load close open connections before the
 * list is emptied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using FendeVel.Platform.General;
using FendeVel.Unity.DataAccess;

namespace FendeVel.Platform.FedServer
{
	public class FedServerList : ObservableCollection<FedServerAdmin>
	{
		const string DefaultFileName = "FedServerInfo.xml";

		// Class variables
		public const bool CaseInsensitive = true; //Boolean attribute value indicating case sensitive mode is disabled
		private void _init() 
		{
			IDGen = new IDGenerator(5, 499);
			LastError = string.Empty;
			FileName =  DefaultFileName;
			IsPersonal = true;
		}
		
		public FedServerList() 
		{
			_init();
		}
		
		/// <summary>
		/// Hides the base Clear in order to close connections before emptying the list; because it
		/// is declared with new, it runs only when called through a FedServerList reference.
		/// </summary>
		public new void Clear () 
		{
			CloseAllConnections();
			base.Clear();
		}

		public bool AreAnyConnected 
		{
			get 
			{
				foreach (FedServerAdmin fs in this) 
				{
					if (fs.Connected) 
					{
						return true;
					}
				}
				return false;
			}
		}
		
		public int CountConnected 
		{
			get 
			{
				int result = 0;
				foreach (FedServerAdmin fs in this) 
				{
					if (fs.Connected) 
					{
						result++;
					}
				}
				return result;
			}
		}

		public bool IsUniqueName(string name) 
		{
			return (null == FindByName(name));
		}
		
		/// <summary>
		/// Unlike FindByName, which returns null, this indexer throws ArgumentException when no
		/// admin has the name.
		/// </summary>
		public FedServerAdmin this[string name]
		{
			get 
			{
				FedServerAdmin fs = FindByName(name);
				if (null == fs) 
				{
					throw new ArgumentException(string.Format("'{0}' not found", name));
				}
				return fs;
			}
		}


		/// <summary>
		/// Returns the first admin whose Name matches ignoring case, or null; with duplicate names
		/// the earlier one wins.
		/// </summary>
		public FedServerAdmin FindByName(string name) 
		{
			foreach (FedServerAdmin fs in this) 
			{
				if (string.Compare(fs.Name, name, CaseInsensitive) == 0) 
				{
					return fs;
				}
			}
			return null;
		}

		private FedServerAdmin FindByDacName(string name) 
		{
			foreach (FedServerAdmin fs in this) 
			{
				if (string.Compare(fs.DacName, name, CaseInsensitive) == 0) 
				{
					return fs;
				}
			}
			return null;
		}

		public FedServerAdmin FindSameSource(FedServerConnect connect) 
		{
			foreach (FedServerAdmin fs in this) 
			{
				if (fs.IsSameSource(connect)) 
				{
					return fs;
				}
			}
			return null;
		}
		
		public FedServerAdmin FindByID(int id) 
		{
			foreach (FedServerAdmin fs in this) 
			{
				if (fs.FedServerID == id) 
				{
					return fs;
				}
			}
			return null;
		}



		// File
		private IDGenerator IDGen {get; set;}
		public string FileName {get; set;}
		public bool IsPersonal {get; set;}
		public string PathName {
			get 
			{
				// IsPersonal selects the per-user ApplicationData folder instead of
				// CommonApplicationData, and FileName is joined to that folder with a backslash.
				Environment.SpecialFolder folder = IsPersonal ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData; 
				return string.Format ("{0}\\{1}", General.GetSpecialFolder(folder), FileName);
			}
		}
		
		public string LastError {get; private set;}

		private bool ListContains(List<FedServerAdmin> list ,string name) 
		{
			foreach (var fsa in list) 
			{
				if (string.Compare(fsa.Name, name, CaseInsensitive) == 0) 
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the list from the registered data sources of type FederationServer. An existing
		/// admin with the same DacName is reused and updated through Assign, so it keeps its object
		/// identity and its connection; any others are created new. Admins that are not kept are
		/// closed if they are connected.
		/// </summary>
		public void DacRefresh() 
		{
			List<FedServerAdmin> keepers = new  List<FedServerAdmin>();
			
			FedServerAdmin fs = null;
			List<DataSourceEntry> dl = DataSourceInfo.GetDftkDataSources();
			foreach (DataSourceEntry d in dl) 
			{
				if (d.SourceType == SourceTypes.FederationServer) 
				{
					fs = FindByDacName(d.Name);
					if (null == fs) 
					{
						fs = new FedServerAdmin(d) ;
					}
					else 
					{
						fs.Assign(d);
					}
					keepers.Add(fs);
				}
			}
			foreach (FedServerAdmin fsa in this) 
			{
				// Only admins that are no longer registered are closed; reused keepers stay connected.
				if (fsa.Connected && !keepers.Exists(keeper => object.ReferenceEquals(keeper, fsa))) 
				{
					fsa.Close();
				}
			}
			// base.Clear is used because this class's Clear would also close the kept admins. The
			// keepers are re-added with Add, so they get no new FedServerID.
			base.Clear();
			foreach (FedServerAdmin keeper in keepers) 
			{
				Add(keeper);
			}
		}

		public bool Load()
		{
			return Load(PathName);
		}
		
		/// <summary>
		/// A missing file is not an error: the list is left empty and true is returned. A file that
		/// fails to deserialize sets LastError and returns false, also leaving the list empty.
		/// </summary>
		public bool Load(string pathName)
		{
			bool notError = true;
			Clear();
			
			if (!System.IO.File.Exists(pathName)) 
			{
				// There is no data file.  This is ok.
				FedServerAdmin.Log("Load: No garteno files found");
				return true;
			}
			
			
			XmlSerializer xs = null;
			TextReader tr = null;
			List<FedServerAdmin> temp = null;
			try
			{
				tr = new StreamReader(pathName);
				xs = new XmlSerializer(typeof(List<FedServerAdmin>));
				temp = (List<FedServerAdmin> )xs.Deserialize(tr);
			}
			catch (Exception e) 
			{
				notError = false;
				LastError = e.Message;
				temp = null;
				FedServerAdmin.Log("Load: No garteno files found");
			}
			finally 
			{
				if (tr != null) 
				{
					tr.Close();
				}
			}
			if (temp != null) 
			{
				foreach (var d in temp) 
				{
					// DacName is set from Name, and only entries reporting IsValid are added;
					// AddConnect gives each one a new FedServerID, so IDs are assigned afresh on
					// every load.
					d.DacName = d.Name;
					if (d.IsValid) 
					{
						AddConnect(d);
					}
				}
			}
			return notError;
		}
		
		public bool Save()
		{
			return SaveAs(PathName);
		}
		
		public bool SaveAs(string pathName)
		{
			bool noError = true;
			
			XmlSerializer xs = null;
			TextWriter tw = null;
			// The items are copied into a List because the serializer is built for
			// List<FedServerAdmin>, the same type Load reads back.
			List<FedServerAdmin> temp = new List<FedServerAdmin>();
			foreach(FedServerAdmin fs in this)
			{
				temp.Add(fs);
			}
			
			try
			{
				tw = new StreamWriter(pathName);
				xs = new XmlSerializer(typeof(List<FedServerAdmin>));
				xs.Serialize(tw, temp);
				
			}
			catch(Exception e) 
			{
				LastError = e.Message;
				noError = false;
				FedServerAdmin.Log("SaveAs" ,e);
			}
			finally 
			{
				if (tw != null) 
				{
					tw.Close();
				}
			}
			return noError;
		}

		public void CloseAllConnections() 
		{
			CloseAllConnections(true);
		}

		/// <summary>
		/// clearData chooses Close over CloseConnection, and only connected admins are touched.
		/// </summary>
		public void CloseAllConnections(bool clearData)
		{
			foreach (FedServerAdmin dhs in this) 
			{
				if (dhs.Connected) 
				{
					if (clearData)
					{
						dhs.Close();
					}
					else 
					{
						dhs.CloseConnection();
					}
				}
			}
		}


		/// <summary>
		/// Adds an existing admin under a new ID but registers no DSN, unlike the FedServerConnect
		/// overload.
		/// </summary>
		public bool AddConnect(FedServerAdmin tAdmin)
		{
			if (tAdmin != null)
			{
				tAdmin.FedServerID = IDGen.NextID;
				Add(tAdmin);
				return true;
			}
			return false;
		}

		
		public bool AddConnect(FedServerConnect fsc)
		{
			if (fsc != null)
			{
				FedServerAdmin tAdmin = new FedServerAdmin(fsc);
				tAdmin.FedServerID = IDGen.NextID;
				// The ID is copied back so the caller's connect object matches the admin that was
				// added.
				fsc.FedServerID = tAdmin.FedServerID; // duplicate
				Add(tAdmin);
				DataSourceEntry dse = fsc.CreateDataSourceEntry();
				dse.CreateRegisteredDSN();
				return true;
			}
			return false;
		}

		
		private bool IsValidID(int id)
		{
			return (id >= IDGen.Minimum) && (id < IDGen.Maximum);
		}
		
		/// <summary>
		/// Returns true for any ID within IDGen's range, even when no admin has that ID; it returns
		/// false only for an out-of-range ID.
		/// </summary>
		public bool Delete(int id)
		{
			if (IsValidID(id)) 
			{
				FedServerAdmin item = FindByID(id);
				if (item != null) 
				{
					DataSourceEntry dse = item.CreateDataSourceEntry(true);
					dse.DeleteRegisteredDSN();
					Remove(item);
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the result of removing the registered DSN, or false when no admin has the name;
		/// once found, the admin is removed from the list whatever that result is.
		/// </summary>
		public bool Delete(string strName)
		{
			bool result = false;
			FedServerAdmin item = FindByName(strName);
			if (item != null) 
			{
				DataSourceEntry dse = item.CreateDataSourceEntry(true);
				result = dse.DeleteRegisteredDSN();
				Remove(item);
			}
			return result;
		}
		
		/// <summary>
		/// Returns true whenever fsConnect is non-null, even if no admin has its ID.
		/// </summary>
		public bool Update(FedServerConnect fsConnect) {
			if (fsConnect != null) 
			{
				FedServerAdmin item = FindByID(fsConnect.ID);
				if (item != null) 
				{
					// The DSN is deleted through an entry built before Assign and re-created
					// through one built after it, so removal uses the old settings and
					// registration uses the new ones.
					DataSourceEntry dse = item.CreateDataSourceEntry(true);
					dse.DeleteRegisteredDSN();
					
					item.Assign(fsConnect);
					
					dse = item.CreateDataSourceEntry();
					dse.CreateRegisteredDSN();
				}
				return true;
			}
			return false;
		}
	}
}
