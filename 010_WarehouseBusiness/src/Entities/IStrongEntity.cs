using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>An entity that checks itself before it is saved.</summary>
	public interface IStrongEntity
	{
		bool Validate (ValidateCallback callback, StateHolder state);
	}

	/// <summary>An entity that saves itself.</summary>
	public interface IPersistableEntity<T>
	{
		T CommitChanges ();
	}

	/// <summary>Told of each problem a check finds; false stops the check.</summary>
	public delegate bool ValidateCallback (ValidationErrorArgs args);

	public class ValidationErrorArgs : EventArgs
	{
		/// <param name="conflicting">The entity the check found in the way (a name in use), where there is one.</param>
		public ValidationErrorArgs (string message, ErrorSeverity severity, int fieldIndex, StateHolder state, object conflicting = null)
		{
			Message = message;
			Severity = severity;
			FieldIndex = fieldIndex;
			State = state;
		}

		public string Message { get; }
		public ErrorSeverity Severity { get; }
		/// <summary>The field the problem is in.</summary>
		public int FieldIndex { get; }
		public StateHolder State { get; }
		/// <summary>What the problem is, in the entity's own list of codes.</summary>
		public int Code { get; set; }
	}

	/// <summary>What a check hands on from one call of the callback to the next.</summary>
	public class StateHolder
	{
	}
}
