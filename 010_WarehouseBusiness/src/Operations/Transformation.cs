using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A transformation of the goods of one operation into those of another, known by its id.
	/// </summary>
	public class Transformation : IIdentifiableEntity
	{
		private static readonly EntityTable<Transformation> table = new EntityTable<Transformation> ("transformations",
			"FromOperationID=FromOperationId", "ToOperationID=ToOperationId", "RootOperationID=RootOperationId", "RootOperationType",
			"FromOperationType", "ToOperationType", "UserID=UserId");

		public long Id { get; set; } = -1;

		/// <summary>The number of the operation the goods came from.</summary>
		public long FromOperationId { get; set; }

		/// <summary>The number of the operation they went into.</summary>
		public long ToOperationId { get; set; }

		/// <summary>The operation the chain of transformations started from, and its kind.</summary>
		public long RootOperationId { get; set; }

		public OperationType RootOperationType { get; set; }

		public OperationType FromOperationType { get; set; }

		public OperationType ToOperationType { get; set; }

		/// <summary>The user who made the new operation.</summary>
		public long UserId { get; set; }

		public static Transformation GetById (long id)
		{
			return table.GetById (id);
		}

		/// <summary>
		/// The transformations of the operation of the type and number: those that made it
		/// (Backward, its sources), those made from it (Child) or both, in the order they were made.
		/// </summary>
		public static List<Transformation> GetAll (OperationType operationType, long operationId, TransformationDirection direction)
		{
			const string made = "(ToOperationType = @type AND ToOperationID = @id)", madeFrom = "(FromOperationType = @type AND FromOperationID = @id)";
			string where = direction == TransformationDirection.Backward ? made : direction == TransformationDirection.Child ? madeFrom : made + " OR " + madeFrom;
			return table.GetAll (where, new DbParam ("type", (int) operationType), new DbParam ("id", operationId));
		}

		public Transformation CommitChanges ()
		{
			table.Save (this);
			return this;
		}
	}
}
