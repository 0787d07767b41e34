using System.ComponentModel;
using System.Runtime.CompilerServices;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>The line's notices of its changed values, and its values saved with it (a booking's room lines).</summary>
	public partial class OperationDetail : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged ([CallerMemberName] string property = null)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (property));
		}

		/// <summary>The whole number kept for the line under the key, or null.</summary>
		public long? GetIntPropertyValue (string key)
		{
			return new OperationProperty { StringValue = GetStringPropertyValue (key) }.IntValue;
		}

		/// <summary>The whole numbers kept for the line under a key that holds several values (a room's guests).</summary>
		public long [] GetIntPropertiesValues (string key)
		{
			IEnumerable<OperationProperty> values = Properties.Any (p => p.Key == key) || Id < 0 ? Properties.Where (p => p.Key == key) :
				OperationProperty.GetAll (null, Id, key: key).Where (p => p.OperationType == null);
			return values.Select (p => p.IntValue).Where (v => v.HasValue).Select (v => v.Value).ToArray ();
		}

		/// <summary>Keeps the values under the key, one property each, dropping the stored ones not given; true when they changed.</summary>
		public bool SetPropertiesValues (string key, long [] values)
		{
			values = values ?? new long [0];
			if (GetIntPropertiesValues (key).SequenceEqual (values))
				return false;
			if (!Properties.Any (p => p.Key == key) && Id >= 0)
				Properties.AddRange (OperationProperty.GetAll (null, Id, key: key).Where (p => p.OperationType == null));
			List<OperationProperty> old = Properties.Where (p => p.Key == key).ToList ();
			for (int i = 0; i < old.Count; i++)
				if (i < values.Length)
					old [i].IntValue = values [i];
				else
					old [i].IntValue = null;
			for (int i = old.Count; i < values.Length; i++)
				Properties.Add (new OperationProperty { Key = key, IntValue = values [i] });
			IsDirty = true;
			return true;
		}

		/// <summary>Saves the line's values under the operation given, its changes logged (as the booking sheet's card saves a stay checked in or out).</summary>
		public void CommitProperties (Operation operation)
		{
			CommitProperties (operation, true, false);
		}

		/// <summary>
		/// Saves the values given to the line under its row, once the operation saved it; a value
		/// left empty is deleted (trackChanges, annulling and trackDetailIdChange leave the values as they are here).
		/// </summary>
		public virtual void CommitProperties (Operation operation, bool trackChanges, bool annulling, Func<OperationDetail, OperationProperty, bool> trackDetailIdChange = null)
		{
			foreach (OperationProperty property in Properties.ToList ()) {
				if (property.StringValue == null) {
					if (property.Id > 0)
						OperationProperty.Delete (property.Id);
					Properties.Remove (property);
					continue;
				}
				property.OperationType = null;
				property.OperationNumber = Id;
				property.CommitChanges ();
			}
		}

		/// <summary>A copy of the line as a line of the type TDetail: under the same row unless <paramref name="newIdentity"/>, with copies of its values when asked.</summary>
		public TDetail Clone<TDetail> (bool newIdentity, bool withProperties) where TDetail : OperationDetail, new ()
		{
			var copy = new TDetail ();
			copy.Populate (this, true);
			copy.Id = newIdentity ? -1 : Id;
			copy.OriginalPriceOut = OriginalPriceOut;
			copy.ManualSalePrice = ManualSalePrice;
			copy.ReferenceDocumentId = ReferenceDocumentId;
			copy.LocationId = LocationId;
			if (withProperties)
				copy.Properties = Properties.Select (p => p.Clone ()).ToList ();
			return copy;
		}

		/// <summary>The line's values given again as new ones, saved under the row the line gets.</summary>
		public void SetPropertiesAsNew ()
		{
			foreach (OperationProperty property in Properties)
				property.Id = -1;
		}

		/// <summary>Whether price rules may change the line's price when its operation is saved, though it was priced by hand.</summary>
		public bool AllowPriceRuleApplyWhenSaved { get; set; }

		/// <summary>Whether the line keeps its item's own price whatever the rates and rules say; kept with the line.</summary>
		public bool UsesConstantPrice
		{
			get => GetIntPropertyValue ("UsesConstantPrice") == 1;
			set => SetPropertyValue ("UsesConstantPrice", value ? 1 : (long?) null);
		}

		/// <summary>
		/// Takes back what price rules did to the line (one not priced by hand): it goes back to
		/// the price it had before them (PriceGroup.Quantities), else to its item's price of the groups given.
		/// </summary>
		public void UndoPriceRuleChanges (Operation operation, PriceGroup partnerPriceGroup, PriceGroup locationPriceGroup)
		{
			if (ManualSalePrice && !AllowPriceRuleApplyWhenSaved)
				return;
			if (partnerPriceGroup == PriceGroup.Quantities || Item == null)
				PriceOut = OriginalPriceOut;
			else
				PriceOut = Item.GetPriceGroupPrice (Operation.GetPriceGroup (partnerPriceGroup, locationPriceGroup));
			Discount = 0;
			VATEvaluate ();
		}
	}
}
