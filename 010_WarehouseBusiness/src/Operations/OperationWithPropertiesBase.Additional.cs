using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// An operation with properties and a second list of lines beside its own (a booking's rooms
	/// beside the lines of its sales), saved with it.
	/// </summary>
	public abstract class OperationWithPropertiesBase<T, TAdditional> : OperationWithPropertiesBase<T>
		where T : OperationDetail, new ()
		where TAdditional : OperationDetail, new ()
	{
		protected BindList<TAdditional> additionalDetails = new BindList<TAdditional> ();

		protected OperationWithPropertiesBase ()
		{
			additionalDetails.ListChanged += (sender, e) => {
				if (e.ListChangedType == ListChangedType.ItemDeleted && e is CustomListChangedEventArgs { DeletedObject: TAdditional removed })
					RemovedAdditionalDetails.Add (removed);
			};
		}

		/// <summary>The lines taken out of the second list since the operation was made or read.</summary>
		public List<TAdditional> RemovedAdditionalDetails { get; } = new List<TAdditional> ();

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged (string property)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (property));
		}

		/// <summary>Saves the values of the operation and of the lines of the second list; a whole return changes nothing more here.</summary>
		protected void CommitProperties (bool operationExisted, bool completelyReturned, Func<OperationDetail, OperationProperty, bool> trackDetailIdChange)
		{
			CommitPropertiesAndFinalize (operationExisted);
			CommitDetailProperties (true, completelyReturned, trackDetailIdChange);
		}

		/// <summary>Records the operation as it stands in its change log (LogChanges), as an edit or, with <paramref name="cancellingOperation"/>, a cancellation.</summary>
		protected void LogCorrections (bool cancellingOperation)
		{
			base.LogChanges (cancellingOperation);
		}

		public BindList<TAdditional> AdditionalDetails => additionalDetails;

		public override IEnumerable<OperationDetail> AdditionalDetailsBase
		{
			get => additionalDetails;
			set {
				additionalDetails.Clear ();
				foreach (OperationDetail detail in value ?? Enumerable.Empty<OperationDetail> ())
					if (detail is TAdditional line)
						additionalDetails.Add (line);
			}
		}
	
		/// <summary>Saves the values of the lines of the second list under their rows.</summary>
		protected virtual void CommitDetailProperties (bool trackChanges, bool annulling, Func<OperationDetail, OperationProperty, bool> trackDetailIdChange)
		{
			foreach (TAdditional detail in additionalDetails)
				detail.CommitProperties (this, trackChanges, annulling, trackDetailIdChange);
		}

		/// <summary>The row of the first line, under which the operation is found.</summary>
		protected virtual long GetFirstDetailId ()
		{
			return additionalDetails.Count > 0 ? additionalDetails [0].DetailId : details.Count > 0 ? details [0].DetailId : -1;
		}

		/// <summary>The log's line telling that the operation was cancelled.</summary>
		protected virtual string LogCancelledOperation ()
		{
			return string.Format (Translator.GetString ("Cancelled {0} No. {1}"), Translator.GetOperationTypeGlobalName (operationType), GetFormattedOperationNumber ());
		}

		/// <summary>The log's line telling that the operation was voided.</summary>
		protected virtual string GetVoidOperationLogMessage ()
		{
			return string.Format (Translator.GetString ("Voided {0} No. {1}"), Translator.GetOperationTypeGlobalName (operationType), GetFormattedOperationNumber ());
		}
	}
}
