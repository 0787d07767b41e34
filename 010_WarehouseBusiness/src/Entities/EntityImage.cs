using System.Collections.Concurrent;
using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The pictures of one kind of entity, in a table of their own: each the full image or the
	/// thumbnail of a picture at a position among the entity's pictures, the one at 0 the primary.
	/// </summary>
	public abstract class EntityImage<T> : IEntityImage where T : EntityImage<T>, new ()
	{
		private static readonly T sample = new T ();
		private static readonly EntityTable<T> table = new EntityTable<T> (sample.TableName,
			new [] { sample.EntityColumn + "=EntityId", "Position", "IsThumbnail", "Description", "Format", "Image=Data" }.Concat (sample.OtherColumns).ToArray ());

		public static EntityImageCache<T> Cache { get; } = new EntityImageCache<T> ();

		protected abstract string TableName { get; }
		/// <summary>The column of the entity's id.</summary>
		protected abstract string EntityColumn { get; }
		protected virtual string [] OtherColumns => new string [0];

		public long Id { get; set; } = -1;
		public long EntityId { get; set; }
		public int Position { get; set; }
		public bool IsThumbnail { get; set; }
		public string Description { get; set; }
		/// <summary>The picture format of Data ("png", "jpeg" ...).</summary>
		public string Format { get; set; }
		public byte [] Data { get; set; }

		public void CommitChanges ()
		{
			table.Save ((T) this);
			Cache.ClearRequest ();
		}

		/// <summary>The entity's picture at the position: the full image with <paramref name="detail"/>, else the thumbnail.</summary>
		public static T Get (long entityId, int position, bool detail)
		{
			return table.GetFirst ($"{sample.EntityColumn} = @entity AND Position = @position AND IsThumbnail = @thumbnail",
				new DbParam ("entity", entityId), new DbParam ("position", position), new DbParam ("thumbnail", detail ? 0 : 1));
		}

		/// <summary>The entity's thumbnails (or full images), by position.</summary>
		public static List<T> GetAll (long entityId, bool thumbnails = true)
		{
			return table.GetAll ($"{sample.EntityColumn} = @entity AND IsThumbnail = @thumbnail",
				new DbParam ("entity", entityId), new DbParam ("thumbnail", thumbnails ? 1 : 0)).OrderBy (i => i.Position).ToList ();
		}

		public static void Delete (long id)
		{
			table.Delete (id);
			Cache.ClearRequest ();
		}

		/// <summary>
		/// Makes the picture at the position the primary one (position 0), the others following in
		/// their order, so that the positions run from 0 without gaps.
		/// </summary>
		public static void Reorder (long entityId, int position)
		{
			List<T> all = table.GetAll ($"{sample.EntityColumn} = @entity", new DbParam ("entity", entityId));
			List<int> order = all.Select (i => i.Position).Distinct ().OrderBy (p => p == position ? -1 : p).ToList ();
			foreach (T image in all.Where (i => i.Position != order.IndexOf (i.Position))) {
				image.Position = order.IndexOf (image.Position);
				table.Save (image);
			}
			Cache.ClearRequest ();
		}
	}

	/// <summary>The pictures of one kind of entity read so far, by entity, position and kind.</summary>
	public class EntityImageCache<T> where T : EntityImage<T>, new ()
	{
		private readonly ConcurrentDictionary<(long, int, bool), T> images = new ConcurrentDictionary<(long, int, bool), T> ();

		/// <summary>The entity's picture at the position, its thumbnail with <paramref name="thumbnail"/>, read once; null when it has none.</summary>
		public T Get (long entityId, int position = 0, bool thumbnail = false)
		{
			return images.GetOrAdd ((entityId, position, thumbnail), key => EntityImage<T>.Get (key.Item1, key.Item2, !key.Item3));
		}

		/// <summary>Reads ahead the first picture of each entity named (entity, picture index, full size); the cache keeps the full-size first one.</summary>
		public void EnsureByIds (ObjectsContainer<long, int, bool> [] keys)
		{
			foreach (long entityId in keys.Select (k => k.Value1).Distinct ())
				Get (entityId);
		}

		/// <summary>Forgets what was read (the table was changed, here or elsewhere by a sync).</summary>
		public void ClearRequest (bool clear = true)
		{
			if (clear)
				images.Clear ();
		}
	}
}
