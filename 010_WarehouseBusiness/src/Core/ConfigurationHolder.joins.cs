namespace Warehouse.Business
{
	public abstract partial class ConfigurationHolder
	{
		/// <summary>Whether the setup assistant was finished; until then it opens at each start.</summary>
		[ConfigurationMember ("false")]
		public bool AppSetupFinished { get; set; }

		/// <summary>The class name of the page the main window opens at the start, as a setup purpose chose it.</summary>
		[ConfigurationMember ("")]
		public string StartupPageClass { get; set; }
	}
}
