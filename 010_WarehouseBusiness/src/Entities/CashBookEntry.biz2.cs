using System.Globalization;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Entities
{
	public partial class CashBookEntry
	{
		private string partnerName;

		/// <summary>The number of the operation the money was for, kept as the source document.</summary>
		public long OperationNumber
		{
			get { return long.TryParse (SrcDocId, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number) ? number : 0; }
			set { SrcDocId = value.ToString (CultureInfo.InvariantCulture); }
		}

		/// <summary>Who paid or was paid: the partner of that name.</summary>
		public string PartnerName
		{
			get { return partnerName ?? Partner.Cache.GetById (PartnerId)?.Name; }
			set
			{
				partnerName = value;
				PartnerId = value == null ? 0 : Partner.GetByName (value)?.Id ?? 0;
			}
		}

		/// <summary>Makes the description: {0} is the operation's number, {1} the partner's name.</summary>
		public string DescriptionTemplate
		{
			set { Description = string.Format (value, Operation.GetFormattedOperationNumber (OperationNumber), PartnerName); }
		}
	}
}
