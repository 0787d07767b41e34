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
		private readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		/// <summary>The type of the operations an import makes.</summary>
		public OperationType OperationType { get; set; }

		/// <summary>The progress dialog a long check runs under, which its messages hide behind; null when none.</summary>
		public object MessageProgress { get; set; }

		/// <summary>A value the caller keeps by name for the callback; null when none is kept.</summary>
		public object this [string key]
		{
			get => values.TryGetValue (key, out object value) ? value : null;
			set => values [key] = value;
		}
	}
}
