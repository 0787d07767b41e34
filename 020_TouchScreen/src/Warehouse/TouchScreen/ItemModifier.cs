/*
 * Defines a named modifier that touch-screen items can carry, stored through XmlEntityBase, which
 * this class sets up by overriding its hooks: an XML file in the user app data folder, the
 * "ItemModifiers" database category, per-workstation data, lazy commit and a list of 21 default
 * modifiers. Every hook's backing state is a static field, so all instances share one cache, one
 * refresh deadline, one write lock and one commit debouncer. The static methods send their calls
 * through one private instance, _default, so that they can reach the base class's instance
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;

namespace Warehouse.TouchScreen
{
	public class ItemModifier : XmlEntityBase<ItemModifier>
	{
		private string name;

		/// <summary>
		/// Used only as the receiver for the static GetAll, GetByName, Delete and Flush calls into
		/// the base class.
		/// </summary>
		private static readonly ItemModifier _default = new ItemModifier();

		/// <summary>
		/// Returned as DefaultEntities. The ids run from 1 to 21, and each name is translated once,
		/// when the type is initialized.
		/// </summary>
		private static readonly ItemModifier[] defaultModifiers = new ItemModifier[]{
			new ItemModifier(){Id=1, Name=Translator.GetString ("Add cheese")},
			new ItemModifier(){Id=2, Name=Translator.GetString ("Add meat topping")},
			new ItemModifier(){Id=3, Name=Translator.GetString ("Add mushrooms")},
			new ItemModifier(){Id=4, Name=Translator.GetString ("Add onion")},
			new ItemModifier(){Id=5, Name=Translator.GetString ("Add tomato sauce")},
			new ItemModifier(){Id=6, Name=Translator.GetString ("Hot dog with onion")},
			new ItemModifier(){Id=7, Name=Translator.GetString ("Hot dog with mayo")},
			new ItemModifier(){Id=8, Name=Translator.GetString ("Hot dog with mustard")},
			new ItemModifier(){Id=9, Name=Translator.GetString ("Hot dog with ketchup")},
			new ItemModifier(){Id=10, Name=Translator.GetString ("Add gravy")},
			new ItemModifier(){Id=11, Name=Translator.GetString ("Add tikka sauce")},
			new ItemModifier(){Id=12, Name=Translator.GetString ("Kebab with lettuce")},
			new ItemModifier(){Id=13, Name=Translator.GetString ("Kebab with onion")},
			new ItemModifier(){Id=14, Name=Translator.GetString ("Kebab with spicy")},
			new ItemModifier(){Id=15, Name=Translator.GetString ("Kebab with garlic sauce")},
			new ItemModifier(){Id=16, Name=Translator.GetString ("Kebab with yogurt sauce")},
			new ItemModifier(){Id=17, Name=Translator.GetString ("Kebab with tomatoes")},
			new ItemModifier(){Id=18, Name=Translator.GetString ("Kebab with pickle")},
			new ItemModifier(){Id=19, Name=Translator.GetString ("Burger with lettuce")},
			new ItemModifier(){Id=20, Name=Translator.GetString ("Burger with onions")},
			new ItemModifier(){Id=21, Name=Translator.GetString ("Burger with mushrooms")},
		};

		/// <summary>
		/// Being static, these fields are shared by every ItemModifier instance rather than held
		/// per object.
		/// </summary>
		private static long? lastDatabaseWorkstationId;
		private static ItemModifier[] entityCache;
		private static DateTime? nextCacheRefresh;
		private static readonly object lockObject = new object();

		protected override ItemModifier[] DefaultEntities => defaultModifiers;
		protected override string DatabaseCategory => "ItemModifiers";
		protected override bool WorkstationSpecific => true;
		protected override long? LastDatabaseWorkstationId {
			get {
				return lastDatabaseWorkstationId;
			}
			set {
				lastDatabaseWorkstationId = value;
			}
		}
		protected override string EntitiesFile {
			get {
				return Path.Combine(StoragePaths.UserAppDataFolder, "ItemModifiers.xml");
			}
		}
		protected override ItemModifier[] EntityCache {
			get {
				// The lock reads the cache and its refresh time together, so a setter running at
				// the same moment cannot pair a new array with an old deadline.
				lock (lockObject) {
					return base.GetEntityCache(entityCache, nextCacheRefresh);
				}
			}
			set {
				lock (lockObject) {
					entityCache = value;
					// Each assignment also resets the refresh deadline, which the base class
					// computes from 100000.
					nextCacheRefresh = base.GetNextCacheRefresh(100000);
				}
			}
		}
		private static readonly object writeLock = new object();
		protected override object WriteLock => writeLock;
		protected override bool LazyCommit => true;
		private static DebounceHelper commitDebouncer;
		protected override DebounceHelper CommitDebouncer {
			get {
				return commitDebouncer;
			}
			set {
				commitDebouncer = value;
			}
		}

		public string Name {
			get {
				return name;
			}
			set {
				// The early return keeps PropertyChanged from firing when an equal string is
				// assigned.
				if (name == value) {
					return;
				}
				name = value;
				OnPropertyChanged("Name");
			}
		}

		public static IEnumerable<ItemModifier> GetAll()
		{
			return _default.GetAllEntities(true);
		}

		public static ItemModifier GetByName(string name)
		{
			// The name must match exactly and is case-sensitive; the result is null when no
			// modifier matches.
			return _default.GetAllEntities(true).FirstOrDefault(x => x.name == name);
		}

		public static void Delete(long id)
		{
			_default.DeleteEntity(id);
		}

		public static void Flush()
		{
			_default.FlushCache();
		}

		public override string ToString()
		{
			return String.Format("[ItemModifier: Id={0}, Name={1}]",
				Id, name);
		}
	}
}
