/*
 * Base for entities whose properties map to database columns named in EntityBaseFields and
 * serialize with Newtonsoft.Json, which leaves out the optional properties when they are null.
 * Each setter compares the new value with the stored one and raises OnPropertyChanged only when
 * they differ, so assigning the same value sends no notice. Equals(x, y) first runs the base
 * comparison and then compares every property declared here.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using p = Newtonsoft.Json.JsonPropertyAttribute;

namespace Warehouse.Widgets {
	
	public abstract class EntityBase<T> : XmlEntityBase<T> where T : EntityBase<T>, new() {

		/// <summary>
		/// Starts at -1 until a value is assigned.
		/// </summary>
		private long entityId = -1;
		private long? parentEntityId;
		private string type;
		private string name;
		private int? x;
		private int? y;
		private int? width;
		private int? height;
		private int? order;
		private string icon;
		private ColorSetting? color;

		protected EntityBase() {
		}

		[DbColumn(EntityBaseFields.EntityId)]
		public long EntityId {
			get => entityId;
			set {
				if (entityId == value) {
					return;
				}
				entityId = value;
				OnPropertyChanged(nameof(EntityId));
			}
		}

		/// <summary>
		/// p is an alias for JsonPropertyAttribute; NullValueHandling.Ignore leaves the property
		/// out of the JSON while it is null.
		/// </summary>
		[DbColumn(EntityBaseFields.ParentEntityId), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public long? ParentEntityId {
			get => parentEntityId;
			set {
				if (parentEntityId == value) {
					return;
				}
				parentEntityId = value;
				OnPropertyChanged(nameof(ParentEntityId));
			}
		}
		
		[DbColumn(EntityBaseFields.Type), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Type {
			get => type;
			set {
				if (type == value) {
					return;
				}
				type = value;
				OnPropertyChanged(nameof(Type));
			}
		}
		
		[DbColumn(EntityBaseFields.Name), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Name {
			get => name;
			set {
				if (name == value) {
					return;
				}
				name = value;
				OnPropertyChanged(nameof(Name));
			}
		}
		
		[DbColumn(EntityBaseFields.X), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? X {
			get => x;
			set {
				if (x == value) {
					return;
				}
				x = value;
				OnPropertyChanged(nameof(X));
			}
		}
		
		[DbColumn(EntityBaseFields.Y), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? Y {
			get => y;
			set {
				if (y == value) {
					return;
				}
				y = value;
				OnPropertyChanged(nameof(Y));
			}
		}
		
		[DbColumn(EntityBaseFields.Width), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? Width {
			get => width;
			set {
				if (width == value) {
					return;
				}
				width = value;
				OnPropertyChanged(nameof(Width));
			}
		}
		
		[DbColumn(EntityBaseFields.Height), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? Height {
			get => height;
			set {
				if (height == value) {
					return;
				}
				height = value;
				OnPropertyChanged(nameof(Height));
			}
		}
		
		[DbColumn(EntityBaseFields.Order), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? Order {
			get => order;
			set {
				if (order == value) {
					return;
				}
				order = value;
				OnPropertyChanged(nameof(Order));
			}
		}
		
		[DbColumn(EntityBaseFields.Icon), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Icon {
			get => icon;
			set {
				if (icon == value) {
					return;
				}
				icon = value;
				OnPropertyChanged(nameof(Icon));
			}
		}
		
		[DbColumn(EntityBaseFields.Color), p(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ColorSetting? Color {
			get => color;
			set {
				// Treats the values as unchanged when both are null, or when both are set and
				// their GetHashCode results match; in every other case the value is stored and a
				// notice is raised.
				if (color.HasValue && value.HasValue && color.Value.GetHashCode() == value.Value.GetHashCode() || (!color.HasValue && !value.HasValue)) {
					return;
				}
				color = value;
				OnPropertyChanged(nameof(Color));
			}
		}

		public override bool Equals(T x, T y) {

			if (!base.Equals(x, y)) {
				return false;
			}

			// The right-hand colour values are read only when both have a value, because a
			// difference in HasValue returns false first. Colours are compared on Red, Green and
			// Blue only.
			if (x.EntityId != y.EntityId ||
				x.ParentEntityId != y.ParentEntityId ||
				x.Type != y.Type ||
				x.Name != y.Name ||
				x.X != y.X ||
				x.Y != y.Y ||
				x.Width != y.Width ||
				x.Height != y.Height ||
				x.Order != y.Order ||
				x.Icon != y.Icon ||
				x.Color.HasValue != y.Color.HasValue ||
				x.Color.HasValue && (
					x.Color.Value.Red != y.Color.Value.Red ||
					x.Color.Value.Green != y.Color.Value.Green ||
					x.Color.Value.Blue != y.Color.Value.Blue) 
				) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Example: with id 3, type "Shelf" and entityId 12, the result is "3. Shelf (12)".
		/// </summary>
		public override string ToString() => $"{id}. {type} ({entityId})";

		public override object Clone() {
			// MemberwiseClone is shallow, so the clone shares its string references with the
			// original.
			return MemberwiseClone();
		}
	}
}
