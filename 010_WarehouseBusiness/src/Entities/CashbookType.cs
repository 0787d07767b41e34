/*
 * Represents one cashbook type record, whose properties are mapped to database columns by the
 * DbColumn attributes, and offers static lookups over all such records. Every save and every
 * single-record read goes through BusinessDomain.DataAccessProvider and then stores the result in
 * the shared static cache, so the cache holds what was last written or fetched. RequestDelete only
 * answers whether deleting is allowed; Delete removes the record from the store and the cache
 * without asking. The pair helpers turn types into id and name pairs for selection lists. The
 * interface members at the end forward to the static lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
    public class CashbookType : ICacheableEntity<CashbookType>, ICloneable, IIdentifiableEntity
    {
        /// <summary>
        /// Code and Name both read and write the single name field, so setting either one changes
        /// both; an id of -1 marks a type that has not been stored.
        /// </summary>
        long id = -1; string name = string.Empty, name2 = string.Empty;
        TurnoverType baseType = TurnoverType.Expense;
        CashbookTypeOption _typeOption;

        [DbColumn(DataField.CashbookTypeId)]
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Code
        {
            get { return name; }
            set { name = value; }
        }

        [DbColumn(DataField.CashbookTypeName, 255)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DbColumn(DataField.CashbookTypeName2, 255)]
        public string Name2
        {
            get { return name2; }
            set { name2 = value; }
        }

        [DbColumn(DataField.CashbookTypeBaseType)]
        public TurnoverType BaseType
        {
            get { return baseType; }
            set { baseType = value; }
        }

        [DbColumn(DataField.CashbookTypeTypeOption)]
        public CashbookTypeOption TypeOption
        {
            get { return _typeOption; }
            set { _typeOption = value; }
        }

        /// <summary>
        /// One cache is shared by every instance and thread, filled by CommitChanges and the GetBy
        /// lookups and emptied per id by Delete.
        /// </summary>
        static readonly CacheEntityCollection<CashbookType> cache = new CacheEntityCollection<CashbookType>();
        public static CacheEntityCollection<CashbookType> Cache { get { return cache; } }

        /// <summary>
        /// The store is written first and the cache second, so if the data access call throws, the
        /// cache keeps its previous entry.
        /// </summary>
        public CashbookType CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateCashbookType(this);
            cache.Set(this);
            return this;
        }

        /// <summary>
        /// Ids up to and including 10 are refused here without asking the database; for example, id
        /// 10 gives DeletionProhibited, and id 11 is decided by CanDeleteCashbookType.
        /// </summary>
        public static DeletePermission RequestDelete(long cashbookTypeId)
        {
            if (cashbookTypeId <= 10)
                return DeletePermission.DeletionProhibited;

            return BusinessDomain.DataAccessProvider.CanDeleteCashbookType(cashbookTypeId);
        }

        /// <summary>
        /// Does not consult RequestDelete, so callers wanting that check must make it before
        /// calling this.
        /// </summary>
        public static void Delete(long cashbookTypeId)
        {
            BusinessDomain.DataAccessProvider.DeleteCashbookType(cashbookTypeId);
            cache.Remove(cashbookTypeId);
        }

        public static LazyListModel<CashbookType> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllCashbookTypes<CashbookType>();
        }

        /// <summary>The sign a payment of this type takes: +1 for money in, -1 for money out.</summary>
        public int DefaultPaymentSign => CashBookEntry.GetSign(BaseType) ?? 1;

        /// <summary>
        /// Each call goes to the database rather than reading the cache, then overwrites the cached
        /// entry with the fetched record.
        /// </summary>
        public static CashbookType GetById(long cashbookTypeId)
        {
            CashbookType cashbookType = BusinessDomain.DataAccessProvider.GetCashbookTypesById<CashbookType>(cashbookTypeId);
            cache.Set(cashbookType);
            return cashbookType;
        }

        public static CashbookType GetByName(string cashbookTypeName)
        {
            CashbookType cashbookType = BusinessDomain.DataAccessProvider.GetCashbookTypesByName<CashbookType>(cashbookTypeName);
            cache.Set(cashbookType);
            return cashbookType;
        }

        public static CashbookType GetByName2(string cashbookTypeName)
        {
            CashbookType cashbookType = BusinessDomain.DataAccessProvider.GetCashbookTypesByName<CashbookType>(cashbookTypeName);
            cache.Set(cashbookType);
            return cashbookType;
        }

        public override string ToString()
        {
            return $"CashbookType: Id: {id}, Name: {name}, Method: {baseType}";
        }

        /// <summary>
        /// A shallow copy is enough here because every field is a value type or an immutable
        /// string, so editing the copy leaves the cached original unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Asks the data layer for the types under the given parent type and casts each long id to
        /// int to build the pair list.
        /// </summary>
        public static KeyValuePair<int, string>[] GetPairsByBaseType(long parentType)
        {
            LazyListModel<CashbookType> lazyList = BusinessDomain.DataAccessProvider.GetAllCashbookTypesByParentType<CashbookType>(parentType);
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            foreach (CashbookType type in lazyList)
                list.Add(new KeyValuePair<int, string>((int)type.Id, type.Name));
            return list.ToArray();
        }

        /// <summary>
        /// Builds a fixed list from the TurnoverType values rather than reading stored records,
        /// with each label passed through Translator.
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllBaseTypePairs()
        {
            return new KeyValuePair<int, string>[] {
                new KeyValuePair<int, string>((int)TurnoverType.ExpensePurchase, Translator.GetString("Expense (purchase)")),
                new KeyValuePair<int, string>((int)TurnoverType.ExpenseConsumation, Translator.GetString("Expense (consumation)")),
                new KeyValuePair<int, string>((int)TurnoverType.ExpenseSalary, Translator.GetString("Expense (salary)")),
                new KeyValuePair<int, string>((int)TurnoverType.ExpenseRent, Translator.GetString("Expense (rent)")),
                new KeyValuePair<int, string>((int)TurnoverType.Expense, Translator.GetString("Expense")),
                new KeyValuePair<int, string>((int)TurnoverType.ExpenseFuel, Translator.GetString("Expense (fuel)")),
                new KeyValuePair<int, string>((int)TurnoverType.Income, Translator.GetString("Income")),
                new KeyValuePair<int, string>((int)TurnoverType.IncomeSale, Translator.GetString("Income (sale)")),
                new KeyValuePair<int, string>((int)TurnoverType.IncomeDeposit, Translator.GetString("Income (advance deposit)")),
                new KeyValuePair<int, string>((int)TurnoverType.Unknown, Translator.GetString("Unknown"))
            };
        }

        /// <summary>
        /// Lists every stored type as an id and name pair, in the order GetAll returns them.
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllFilters()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            list.AddRange(GetAll().Select(type => new KeyValuePair<int, string>((int)type.Id, type.Name)));
            return list.ToArray();
        }

        /// <summary>
        /// A type is kept when its options include the Shift flag or its base type is one of five
        /// expense kinds; ExpensePurchase is not among them. For example, an Income type with Shift
        /// set is kept, while an ExpensePurchase type without Shift is left out.
        /// </summary>
        public static KeyValuePair<int, string>[] GetShiftTypes()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            CashbookType[] types = GetAll().FindAll(t =>
                (t.TypeOption & CashbookTypeOption.Shift) != 0 ||
                t.BaseType == TurnoverType.ExpenseConsumation ||
                t.BaseType == TurnoverType.ExpenseFuel ||
                t.BaseType == TurnoverType.Expense ||
                t.BaseType == TurnoverType.ExpenseRent ||
                t.BaseType == TurnoverType.ExpenseSalary);
            list.AddRange(types.Select(type => new KeyValuePair<int, string>((int)type.Id, type.Name)));
            return list.ToArray();
        }

        #region IIdentifiableEntity

        /// <summary>
        /// These instance members ignore the instance they are called on and forward to the static
        /// lookups; the code lookup searches by name because Code and Name share one field.
        /// </summary>
        public CashbookType GetEntityById(long entityId) => GetById(entityId);
        public CashbookType GetEntityByCode(string entityCode) => GetByName(entityCode);
        public CashbookType GetEntityByName(string entityName) => GetByName(entityName);
        public CashbookType GetEntityByName2(string entityName) => GetByName2(entityName);
        public IEnumerable<CashbookType> GetAllEntities() => GetAll();

        #endregion
    }
}
