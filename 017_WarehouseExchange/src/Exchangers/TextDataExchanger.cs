using Warehouse.Business;
using Warehouse.Business.Exchange;

namespace Warehouse.Exchange.Exchangers
{
	/// <summary>
	/// No add-in attribute is shown here, so it is not discovered through that path. It only sets
	/// id, name and file mask over ExchangerBase.
	/// </summary>
	class TextDataExchanger : ExchangerBase
	{
		public TextDataExchanger()
		{
		}
		
		#region IDataExchanger implementation
		public override string ExchangeId
		{
			get
			{
				return "Text";
			}
		}
		
		public override string ExchangeType
		{
			get
			{
				return Warehouse.Business.Translator.GetString("Text");
			}
		}
		
		/// <summary>
		/// Mask of used files
		/// </summary>
		public override string[] FileMasks
		{
			get
			{
				return new [] { "*.txt" };
			}
		}
		
		/// <summary>
		/// Default extension to add to selected filename
		/// </summary>
		public override string DefaultFileExtension
		{
			get
			{
				return FileMasks[0].TrimStart('*');
			}
		}
		#endregion
	}
}
