/*
 * Defines a configuration section whose properties are declared in code rather than by attributes:
 * the constructor builds the ConfigurationPropertyCollection that Properties returns, and the
 * typed accessors read and write through the indexer. The three flags are stored as strings and
 * parsed on every read, while ObjectID and SectionName are cast directly.
 */
using System;
using System.Collections;
using System.Configuration;

namespace Warehouse.Business
{
	public sealed class ConfigurationPart : ConfigurationSection
	{
		private ConfigurationPropertyCollection properties;
		private ConfigurationProperty еditPriceOutIsAllowed;
		private ConfigurationProperty importAsRequest;
		private ConfigurationProperty autoBalance;
		private ConfigurationProperty objectID;
		private ConfigurationProperty serverVersion;
		private ConfigurationProperty selectedServerVersion;
		private ConfigurationProperty sectionName;

		public ConfigurationPart()
        {
			// Each default applies when the configuration file omits the attribute: the flags
			// default to "true", "true" and "false", and ObjectID defaults to 1.
			еditPriceOutIsAllowed = new ConfigurationProperty("еditpriceoutisallowed", typeof(string), "true");
			
			importAsRequest = new ConfigurationProperty("importasrequest", typeof(string), "true");

			autoBalance = new ConfigurationProperty("autobalance", typeof(string), "false");

			objectID = new ConfigurationProperty("objectid", typeof(int), 1);

			sectionName = new ConfigurationProperty("humanName", typeof(string), "Служебная конфигурация");

			// Create the collection which holds all the
			// ConfigurationProperty instances.
			properties = new ConfigurationPropertyCollection();

			// Add the ConfigurationProperty instance to the collection.
			properties.Add(еditPriceOutIsAllowed);
			properties.Add(importAsRequest);
			properties.Add(autoBalance);
			properties.Add(objectID);
			// serverVersion and selectedServerVersion are never assigned in the constructor, so
			// they are added only when set.
			if (serverVersion != null)
				properties.Add(serverVersion);
			if (selectedServerVersion != null)
				properties.Add(selectedServerVersion);
			properties.Add(sectionName);
        }

        /// <summary>
        /// The base class takes the section's schema from this override, so only keys added in the
        /// constructor can be read or written, and ClearCollection or RemoveCollectionElement
        /// change that schema for this instance.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties { get { return properties; } }
		
		public void ClearCollection()
        {
			Properties.Clear();

        }

		public void RemoveCollectionElement(string elName)
		{
			Properties.Remove(elName);
		}

		public IEnumerator GetCollectionEnumerator()
		{
			return Properties.GetEnumerator();
		}

		internal object this[string key]
		{
		  get
		  {
			return base[key];
		  }
		  set
		  {
			try
			{
			  // An exception thrown by the base setter is caught here and does not reach the
			  // caller.
			  base[key] = value;
			}
			catch (Exception ex)
			{
			  ex.ToString();
			}
		  }
		}

		public bool EditPriceOutIsAllowed
         {
			// Boolean.Parse accepts "true" or "false" in any letter case; any other stored text
			// throws FormatException when the property is read.
			get { return Boolean.Parse(this["еditpriceoutisallowed"].ToString()); }
			set { this["еditpriceoutisallowed"] = value; }
         }
		
		public bool ImportAsRequest
        {
			get { return Boolean.Parse(this["importasrequest"].ToString()); }
			set { this["importasrequest"] = value; }
		}

		public bool AutoBalance
		{
			get { return Boolean.Parse(this["autobalance"].ToString()); }
			set { this["autobalance"] = value; }
		}

		public int ObjectID
		{
			get { return (int)this["objectid"]; }
			set { this["objectid"] = value; }
		}

		public string SectionName
		{
			get { return (string)this["humanName"]; }
			set { this["humanName"] = value; }
		}
	}
}
