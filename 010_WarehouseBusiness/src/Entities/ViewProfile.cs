using System.Collections.Generic;
using System.IO;
using System.Threading;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The look of a work book page, kept under a name in the user's viewProfiles file (as
	/// ShiftLocalProfile keeps its profiles); a page with none stored makes an unsaved one.
	/// </summary>
	public partial class ViewProfile : XmlEntityBase<ViewProfile>
	{
		private static ViewProfile [] entityCache;
		private static readonly Mutex fileLock = new Mutex (false);
		private static readonly ViewProfile staticEntity = new ViewProfile ();

		protected override string EntitiesFile =>
			Path.Combine (StoragePaths.UserAppDataFolder, "viewProfiles" + StoragePaths.ConfigFileSufix + ".xml");

		protected override ViewProfile [] EntityCache { get => entityCache; set => entityCache = value; }

		protected override Mutex FileLock => fileLock;

		[DbColumn ("Name")]
		public string Name { get; set; }

		[DbColumn ("ShowTabs")]
		public bool ShowTabs { get; set; } = true;

		[DbColumn ("ShowToolbar")]
		public bool ShowToolbar { get; set; } = true;

		[DbColumn ("ShowStatusBar")]
		public bool ShowStatusBar { get; set; } = true;

		public static ViewProfile GetByName (string name)
		{
			return staticEntity.GetSingleEntity (new Dictionary<string, object> { { "Name", name } });
		}
	}
}
