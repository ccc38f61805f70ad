using System;
using System.Collections.Generic;
using System.Data;

using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// Task that discerns the privilege for the given entity.
	/// </summary>
	/// <exclude/>
	internal class TaskPrivilege : DataHubTask
	{
		/// <summary>
		/// Deep initialization.
		/// </summary>
		private void _init()
		{
			// Table and entity start empty, so ValidForSelect is false until an Entity is
			// assigned.
			m_table   = null;
			m_entity  = null;
			m_results = new PrivilegeResults();
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TaskPrivilege()
		{
			_init();
		}

		/// <summary>
		/// Initialization constructor.
		/// </summary>
		public TaskPrivilege(FedServerAdmin admin) : base(admin)
		{
			_init();
		}

		#region Main Accessors

		/// <summary>
		/// Only these item types have an entity phrase in GetEntityPhrase; any other type cannot be
		/// selected.
		/// </summary>
		private static bool IsValid(ItemType itemType)
		{
			return itemType switch
			{
				ItemType.DataService => true,
				ItemType.Catalog     => true,
				ItemType.Schema      => true,
				ItemType.DataSource  => true,
				ItemType.User        => true,
				_ => false,
			};
		}

		/// <summary>
		/// Indicator that this has enough data to execute.
		/// </summary>
		public override bool Valid
		{
			get { return this.AdminHub != null; }
		}

		/// <summary>
		/// Whether this is valid for select
		/// </summary>
		public bool ValidForSelect
		{
			get
			{
				// A null Entity yields ItemType.None, which IsValid rejects, so this also guards
				// the Entity dereferences in Where and Apply.
				return this.Valid && this.Entity != null && TaskPrivilege.IsValid(this.EntityType);
			}
		}


		private bool m_effective;
		/// <summary>
		/// Whether the privilege info should be the effective privileges.
		/// </summary>
		public bool Effective
		{
			get { return m_effective; }
			set { m_effective = value; }
		}

		private DataTable m_table;
		/// <summary>
		/// Table built directly from execution phase;
		/// We dump this out to the privilege items, that are more efficient
		/// </summary>
		public DataTable Table
		{
			get { return m_table; }
			set { m_table = value; }
		}

		private DataHubItem m_entity;
		/// <summary>
		/// The item to manage privileges for
		/// </summary>
		public DataHubItem Entity
		{
			get { return m_entity; }
			set { m_entity = value; }
		}

		/// <summary>
		/// The type of the item to perform privilege operations on
		/// </summary>
		public ItemType EntityType
		{
			get { return m_entity != null ? m_entity.ItemType : ItemType.None; }
		}

		/// <summary>
		/// The user to manage privileges for
		/// </summary>
		public User Grantee
		{
			get;
			set;
		}

		/// <summary>
		/// Whether the grantee is a group
		/// </summary>
		public bool GranteeIsGroup
		{
			get	{ return Grantee != null ? Grantee.IsGroup : false; }
		}

		private PrivilegeResults m_results;
		/// <summary>
		/// The results determined from this task
		/// </summary>
		public PrivilegeResults Results
		{
			get { return m_results; }
		}

		private Privilege m_privilege;
		/// <summary>
		/// Privilege combines a specific item and grantee with the privilgege items of that grantee relative to that item
		/// </summary>
		public Privilege Privilege
		{
			get { return m_privilege; }
			set { m_privilege = value; }
		}

		private IList<PrivilegeItem> _privilegeItems;
		/// <summary>
		/// These are the items used when interacting with the GUI.
		/// This is duplicated into the list in Privilege.PrivilegeItems.
		/// These are set if the Grantee is null, meaning that the UI is (possibly) displaying all privileges.
		/// </summary>
		public IList<PrivilegeItem> PrivilegeItems
		{
			get { return _privilegeItems; }
			private set { _privilegeItems = value; }
		}

		/// <summary>
		/// This represents the privilege task.
		/// </summary>
		public override DataHubAction DataHubAction
		{
			get { return DataHubAction.Privilege; }
		}

		#endregion

		#region Helpers

		public static string GetOrderBy(ItemType entityType)
		{
			// Every ordering ends in GRANTEE, so rows for one entity stay grouped with one row per
			// grantee.
			return entityType switch
			{
				ItemType.DataService => "DATA_SERVICE, GRANTEE",
				ItemType.Catalog     => "CATALOG_NAME, GRANTEE",
				ItemType.Schema      => "CATALOG_NAME, SCHEMA_NAME, GRANTEE",
				ItemType.DataSource  => "DSN_NAME, GRANTEE",
				_                    => "DATA_SERVICE, CATALOG_NAME, SCHEMA_NAME, GRANTEE"
			};
		}

		/// <summary>
		/// Selector for this entity's privilege
		/// </summary>
		public static string GetEntityPhrase(DataHubItem entity)
		{
			// The name goes inside single quotes, so each single quote is doubled; for example
			// O'Brien becomes O''Brien.
			var	    name  = Attr.DoubleUpSingle(entity.Name);
			var	    where = string.Empty;
			switch (entity.ItemType)
			{
				case ItemType.DataService:
					where = $"DATA_SERVICE = '{name}' AND  CATALOG_NAME IS NULL AND SCHEMA_NAME IS NULL";
					break;
				case ItemType.Catalog:
					where = $"CATALOG_NAME = '{name}' AND  SCHEMA_NAME IS NULL";
					break;
				case ItemType.Schema:
					// A schema name is unique only within its catalog, so the parent catalog name
					// is matched as well.
					var parentName = Attr.DoubleUpSingle(entity.ParentName);
					where = $"CATALOG_NAME = '{parentName}' AND SCHEMA_NAME = '{name}'";
					break;
				case ItemType.DataSource:
					where = $"DSN_NAME = '{name}'";
					break;
			}

			// Item types with no case here, User included, return an empty phrase, and Where then
			// begins with " AND".
			return where;
		}

		/// <summary>
		/// The SQL where phrase
		/// </summary>
		public string Where
		{
			get
			{
				if (Grantee != null)
				{
					// With a grantee, the filter narrows to that grantee's rows; without one, all
					// grantees of the entity are returned.
					return $"{GetEntityPhrase(Entity)} AND GRANTEE = '{Attr.DoubleUpSingle(Grantee.Name)}'";
				}

				return GetEntityPhrase(Entity);
			}
		}

		public static InfoView GetInfoView(ItemType entityType, bool isEffective)
		{
			return entityType switch
			{
				ItemType.DataSource => isEffective ? InfoView.Effective_DSN_Privileges : InfoView.DSN_Privileges,
				_ => isEffective ? InfoView.Effective_Privileges : InfoView.Privileges
			};
		}

		public InfoView InfoView
		{
			get
			{
				return GetInfoView(this.EntityType, this.Effective);
			}
		}

		public string OrderBy
		{
			get
			{
				return GetOrderBy(this.EntityType);
			}
		}

		private bool Matches(PrivilegeItem item)
		{
			// A schema is compared by its full name, because its bare name is not unique across
			// catalogs.
			var entityFullName = Entity.IsSchema ? Entity.FullName : Entity.Name;
			// For a user entity, the item's grantee is compared instead of the item's name.
			var itemFullName = Entity.IsUser ? item.Grantee : item.FullName;
			return Valid && string.Compare(entityFullName, itemFullName) == 0;
		}

		public void Refresh(string sql)
		{
		}

		/// <summary>
		/// Get a list of privilege type names
		/// </summary>
		public static string GetPrivilegeNameList(Privilege privilege, PrivilegeType privType)
		{
			var itemCount = 0;
			var nameList = new System.Text.StringBuilder();
			foreach (var entry in privilege.PrivilegeItems)
			{
				var item = entry.Value;
				if (item.Changed 
				    && item.PrivilegeType == privType)
				{
					// The result is a comma-separated list with no spaces, for example
					// "SELECT,INSERT". It is empty when no item of this type has changed.
					if (itemCount > 0)
					{
						nameList.Append(',');
					}

					nameList.Append(item.PrivilegeNameName.ToUpper());

					itemCount++;
				}
			}

			return nameList.ToString();
		}

		public static string PrepareSubmitAll(Privilege privilege, PrivilegeType typePrivilege)
		{
			// None (the revoke pass) is written as REVOKE ... FROM; Grant and Deny use their own
			// keyword with TO.
			var grantType = PrivilegeItem.GetPrivilegeType(typePrivilege).ToUpper();
			var from      = "TO";
			
			if (typePrivilege == PrivilegeType.None)
			    {
			        grantType = KeyWords.AttrRevoke;
			        from = "FROM";
			    }
			    
			// Server-level privileges use "ON SERVER" and have no entity name.
			if (privilege.EntityType == ItemType.FedServerConnect)
			{
				return $"{grantType} ALL ON SERVER {from} \"{Attr.DoubleUpDouble(privilege.Grantee)}\"";
			}    
			
			var entityTypeName = privilege.EntityType.ToString();
			if (privilege.EntityType == ItemType.DataSource)
			{
				// A data source is named Dsn in the statement; the name is then formatted in
				// delimited lower title case.
				entityTypeName = "Dsn";
			}
			entityTypeName = StringUtil.FormatString(entityTypeName, TextFormat.DelimitedLowerTitle);
			return $"{grantType} ALL ON {entityTypeName}  {privilege.QuotedFullName} {from} \"{Attr.DoubleUpDouble(privilege.Grantee)}\"";
		}
		
		public static string PrepareSubmit(Privilege privilege, PrivilegeType typePrivilege)
		{
			var nameList = GetPrivilegeNameList(privilege, typePrivilege);
			// An empty list means nothing changed, and the empty string is returned so that no
			// statement is sent.
			if (!string.IsNullOrEmpty(nameList))
			{
				var from      = "TO";
				var grantType = PrivilegeItem.GetPrivilegeType(typePrivilege).ToUpper();
				
				if (typePrivilege == PrivilegeType.None)
				    {
				        grantType = KeyWords.AttrRevoke;
				        from = "FROM";
				    }
				    
				if (privilege.EntityType == ItemType.FedServerConnect)
				{
					return $"{grantType} {nameList} ON SERVER {from} \"{Attr.DoubleUpDouble(privilege.Grantee)}\"";
				}
				
				var entityTypeName = privilege.EntityType.ToString();
				if (privilege.EntityType == ItemType.DataSource)
				{
					entityTypeName = "Dsn";
				}
				entityTypeName = StringUtil.FormatString(entityTypeName, TextFormat.DelimitedLowerTitle);
				return $"{grantType} {nameList} ON {entityTypeName} {privilege.QuotedFullName} {from} \"{Attr.DoubleUpDouble(privilege.Grantee)}\"";
			}

			return string.Empty;
		}

		public void ApplySubmit(PrivilegeType privType, bool success)
		{
			if (this.Privilege != null)
			{
				foreach (var entry in this.Privilege.PrivilegeItems)
				{
					var privilegeItem = entry.Value;
					// Only changed items of the submitted type are affected: on success they keep
					// the new state, on failure they go back to the stored original.
					if (privilegeItem.PrivilegeType == privType && privilegeItem.Changed)
					{
						if (success)
						{
							privilegeItem.StoreOriginal();
							AdjustStatus(privilegeItem);
						}
						else
						{
							privilegeItem.RevertToOriginal();
						}
					}
				}
			}
		}

		public static void AdjustStatus(PrivilegeItem item)
		{
			// A grant makes Default become Direct, and makes Inherited or AboutToOverride become
			// Overridden. A revoke reverses these: Overridden goes back to Inherited, and Direct
			// or AboutToOverride go back to Default.
			if (item.PrivilegeType != PrivilegeType.None)
			{
				switch (item.Status)
				{
					case PrivilegeStatus.Direct:
					case PrivilegeStatus.Overridden:
						break;
					case PrivilegeStatus.Inherited:
					case PrivilegeStatus.AboutToOverride:
						item.Status = PrivilegeStatus.Overridden;
						break;
					case PrivilegeStatus.Default:
						item.Status = PrivilegeStatus.Direct;
						break;
					default:
						break;
				}
			}
			else
			{
				switch (item.Status)
				{
					case PrivilegeStatus.Overridden:
						item.Status = PrivilegeStatus.Inherited;
						break;
					case PrivilegeStatus.AboutToOverride:
					case PrivilegeStatus.Direct:
						item.Status = PrivilegeStatus.Default;
						break;
					case PrivilegeStatus.Default:
					case PrivilegeStatus.Inherited:
						break;
					default:
						break;
				}
			}
		}
		#endregion

		#region DataHubTask Members

		public override void Apply()
		{
			// Delegate apply.
			this.Table          = this.AdminHub.DataSet.Tables[this.InfoView.ToString()];
			this.m_results      = new PrivilegeResults();

			var itemsFromTable = Mapping.GetPrivilegeItems(this.Table, this.InfoView);

			// Without a grantee the UI may show every grantee's privileges, so the raw item list
			// is kept for it.
			if (this.Grantee == null)
			{
				this.PrivilegeItems = itemsFromTable; 
			}

			this.Privilege = new Privilege
			                 {
				                 EntityType       = this.EntityType,
				                 EntityName       = this.Entity.Name,
				                 EntityParentName = this.Entity.ParentName
			                 };

			if (this.Grantee != null)
			{
				this.Privilege.Grantee = this.Grantee.Name;
			}

			// The entity name "__SERVER__" marks server-wide privileges, which are then built with
			// ON SERVER.
			if (string.Compare(this.Privilege.EntityName, KeyWords.AttrDataHubServiceName) == 0)
			{
				this.Privilege.EntityType = ItemType.FedServerConnect;
			}
			this.Privilege.SetDataHub(this.AdminHub);

			foreach (var item in itemsFromTable)
			{
				// Each item stores its original value first, so Changed and RevertToOriginal
				// compare against the loaded state.
				item.StoreOriginal();
				this.Privilege.Set(item.PrivilegeName, item);
			}

			if (this.Grantee != null && this.Grantee.IsGroup)
			{
				this.Privilege.GranteeIsGroup();
			}

			this.Results.Add(this.Privilege);
		}

		#endregion
	}
}
