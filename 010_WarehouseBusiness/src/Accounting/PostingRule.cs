using System.Collections.Generic;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// One rule of the posting matrix, as a plain record (Guide III.U.2.1): for a document type,
	/// <see cref="AmountKind"/> of the document is posted on <see cref="Leg"/> to
	/// <see cref="AccountId"/>. Rules naming a <see cref="PaymentMethod"/> and/or a
	/// <see cref="CurrencyId"/> win the tenders that match them; the plain rule of each leg
	/// takes the rest.
	/// </summary>
	public class PostingRule
	{
		/// <summary>
		/// Id -1 marks a rule not yet stored, for AddUpdatePostingRule to insert.
		/// </summary>
		long id = -1;
		int operType;
		PostingLeg leg;
		long accountId;
		AmountKind amountKind;
		/// <summary>
		/// Priority is stored but plays no part in choosing a rule for a tender; BestRuleFor goes
		/// by specificity and list order only.
		/// </summary>
		int priority;
		bool isActive = true;
		string elementCode = string.Empty;
		long costCenterId;
		int paymentMethod;
		long currencyId;

		[DbColumn(DataField.POSTING_RULE_ID)]
		public long Id { get => id; set => id = value; }

		[DbColumn(DataField.POSTING_RULE_OPER_TYPE)]
		public int OperType { get => operType; set => operType = value; }

		[DbColumn(DataField.POSTING_RULE_LEG)]
		public PostingLeg Leg { get => leg; set => leg = value; }

		[DbColumn(DataField.POSTING_RULE_ACCT)]
		public long AccountId { get => accountId; set => accountId = value; }

		[DbColumn(DataField.POSTING_RULE_AMOUNT_KIND)]
		public AmountKind AmountKind { get => amountKind; set => amountKind = value; }

		[DbColumn(DataField.POSTING_RULE_PRIORITY)]
		public int Priority { get => priority; set => priority = value; }

		[DbColumn(DataField.POSTING_RULE_PAYMENT_TYPE)]
		public int PaymentMethod { get => paymentMethod; set => paymentMethod = value; }

		[DbColumn(DataField.POSTING_RULE_CURRENCY)]
		public long CurrencyId { get => currencyId; set => currencyId = value; }

		[DbColumn(DataField.POSTING_RULE_IS_ACTIVE)]
		public bool IsActive { get => isActive; set => isActive = value; }

		[DbColumn(DataField.POSTING_RULE_ELEMENT)]
		public string ElementCode { get => elementCode ?? string.Empty; set => elementCode = value ?? string.Empty; }

		[DbColumn(DataField.POSTING_RULE_COST_CENTER_ID)]
		public long CostCenterId { get => costCenterId; set => costCenterId = value; }

		/// <summary>
		/// Returns this so a save can be chained onto a construction.
		/// </summary>
		public PostingRule CommitChanges()
		{
			BusinessDomain.DataAccessProvider.AddUpdatePostingRule(this);
			return this;
		}

		public static Data.Model.LazyListModel<PostingRule> GetAll()
		{
			return BusinessDomain.DataAccessProvider.GetAllPostingRules<PostingRule>();
		}

		public static List<PostingRule> GetForOperType(int operType)
		{
			return BusinessDomain.DataAccessProvider.GetPostingRulesByOperType<PostingRule>(operType);
		}

		public static void Delete(long postingRuleId)
		{
			BusinessDomain.DataAccessProvider.DeletePostingRule(postingRuleId);
		}
	}
}
