using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	public abstract partial class Operation
	{
		/// <summary>The number of the document this operation belongs to, such as the production of its expenses.</summary>
		public long ReferenceDocumentId { get; set; }

		/// <summary>Whether the operation was changed since it was read or saved.</summary>
		public bool IsDirty { get; set; }

		/// <summary>Checks the operation before it is saved; an operation has no rule of its own, the kinds that do check theirs.</summary>
		public virtual bool Validate (ValidateCallback callback, StateHolder state)
		{
			return true;
		}
	}
}
