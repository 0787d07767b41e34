using System.Collections.Concurrent;
using System.Reflection;

namespace Warehouse.Business.Entities
{
	public interface IIdentifiableEntity
	{
		long Id { get; }
	}

	/// <summary>
	/// An entity kept in a CacheEntityCollection; the class loads itself with a static GetById(long).
	/// </summary>
	public interface ICacheableEntity<T> : IIdentifiableEntity
	{
	}

	/// <summary>
	/// The entities of one class read so far, by id. An entity not cached yet is read with the
	/// class's static GetById.
	/// </summary>
	public class CacheEntityCollection<T> where T : class, ICacheableEntity<T>
	{
		private readonly ConcurrentDictionary<long, T> entities = new ConcurrentDictionary<long, T> ();

		public void Set (T entity)
		{
			if (entity != null)
				entities [entity.Id] = entity;
		}

		public void Remove (long id)
		{
			entities.TryRemove (id, out _);
		}

		public T GetById (long id)
		{
			if (entities.TryGetValue (id, out T entity))
				return entity;

			MethodInfo load = typeof (T).GetMethod ("GetById", BindingFlags.Public | BindingFlags.Static, null, new [] { typeof (long) }, null);
			entity = (T) load?.Invoke (null, new object [] { id });
			Set (entity);
			return entity;
		}

		/// <summary>The entity of the name, read with the class's static GetByName and kept by its id.</summary>
		public T GetByName (string name)
		{
			MethodInfo load = typeof (T).GetMethod ("GetByName", BindingFlags.Public | BindingFlags.Static, null, new [] { typeof (string) }, null);
			T entity = (T) load?.Invoke (null, new object [] { name });
			Set (entity);
			return entity;
		}

		/// <summary>Reads every entity of the class with its static GetAll() into the cache, so lookups by id are hits.</summary>
		public void EnsureCompleteLoad ()
		{
			MethodInfo load = typeof (T).GetMethod ("GetAll", BindingFlags.Public | BindingFlags.Static, null, System.Type.EmptyTypes, null);
			if (load?.Invoke (null, null) is System.Collections.Generic.IEnumerable<T> all)
				foreach (T entity in all)
					Set (entity);
		}

		/// <summary>Reads the entities of the ids that are not kept yet, so that lookups by them are hits.</summary>
		public void EnsureByIds (long [] ids)
		{
			foreach (long id in ids.Distinct ())
				GetById (id);
		}

		public void Clear ()
		{
			entities.Clear ();
		}

		/// <summary>Forgets what was read (the table was changed elsewhere, by a sync).</summary>
		public void ClearRequest (bool clear = true)
		{
			if (clear)
				Clear ();
		}
	}
}
