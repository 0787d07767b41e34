namespace Warehouse.Business.Entities
{
	public abstract partial class XmlEntityBase<T>
	{
		/// <summary>True when a value changed since the entity was loaded or last committed.</summary>
		[Newtonsoft.Json.JsonIgnore]
		public virtual bool IsDirty { get => isDirty; set => isDirty = value; }

		/// <summary>A setter calls this after it changed a value; the entity is then dirty.</summary>
		protected void OnPropertyChanged (string propertyName)
		{
			isDirty = true;
		}

		/// <summary>Two entities are the same when they are one object or carry one Id; a derived class compares its own values too.</summary>
		public virtual bool Equals (T x, T y)
		{
			if (ReferenceEquals (x, y))
				return true;
			return x != null && y != null && x.id == y.id;
		}

		public virtual object Clone ()
		{
			return MemberwiseClone ();
		}
	}

	/// <summary>The column names of an XmlEntityBase; each entity's own fields class adds its names.</summary>
	public class XmlEntityFields
	{
	}
}
