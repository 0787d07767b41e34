/*
 * Holds the settings for a Kolkostruva export: the id of the main category tag and the list of
 * per-location settings, both as read-write properties.
 */
using System.Collections.Generic;

namespace Warehouse.Exchange
{
	public class KolkostruvaExportConfig
	{
		/// <summary>The format name the settings are stored under.</summary>
		public const string CurrentConfigurationVersion = "1.0";

		private long mainCategoryTagId;
		/// <summary>
		/// Starts as an empty list, so Locations is not null on a new instance, though the setter
		/// can replace it.
		/// </summary>
		private List<LocationConfig> locations = new List<LocationConfig>();

		public KolkostruvaExportConfig() {}

		public long MainCategoryTagId
		{
			get { return mainCategoryTagId; }
			set { mainCategoryTagId = value; }
		}

		public List<LocationConfig> Locations
		{
			get { return locations; }
			set { locations = value; }
		}
	}
}
