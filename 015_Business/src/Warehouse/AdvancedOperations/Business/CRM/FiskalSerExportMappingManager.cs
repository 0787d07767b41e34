/*
 * Keeps the single stored FiskalSer export mapping, reading it as JSON from one fixed CustomConfig
 * record and caching it statically. Get reloads when nothing is cached or the collection is marked
 * changed. Load substitutes an empty mapping when no record or no JSON exists, so Get does not
 * return null.
 */
using System.Linq;
using Warehouse.Business.Entities;
using Newtonsoft.Json;

namespace Warehouse.AdvancedOperations.Business.CRM
{
	public static class FiskalSerExportMappingManager
	{
		private static FiskalSerExportMapping mMapping;

		public static FiskalSerExportMapping Get()
		{
			if (mMapping == null || CustomConfig.CheckCollectionChanged(ResourceStrings.GetString(-936572762)))
				Load();

			return mMapping;
		}

		/// <summary>
		/// False for an empty mapping, which is what Load returns when nothing is stored.
		/// </summary>
		public static bool HasMapping()
		{
			FiskalSerExportMapping mapping = Get();
			return mapping != null && mapping.FieldLabelMappings.Count > 0;
		}

		public static void Save(FiskalSerExportMapping mapping)
		{
			CustomConfig config = CustomConfig.GetOrNew(
				ResourceStrings.GetString(-936572762),
				string.Empty,
				ResourceStrings.GetString(-936572711),
				string.Empty,
				null,
				null,
				ResourceStrings.GetString(-936574120));

			config.SetJsonData(mapping);
			config.CommitChanges();

			CustomConfig.SetCollectionHasChanged(ResourceStrings.GetString(-936572762));
			// The saved instance becomes the cached one, so later changes the caller makes to it
			// show through Get without a reload.
			mMapping = mapping;
		}

		private static void Load()
		{
			CustomConfig config = CustomConfig.Get(ResourceStrings.GetString(-936572762), string.Empty, ResourceStrings.GetString(-936572711), string.Empty, null, null, true)
				.FirstOrDefault();

			mMapping = config?.GetJsonData<FiskalSerExportMapping>() ?? new FiskalSerExportMapping();
		}
	}
}
