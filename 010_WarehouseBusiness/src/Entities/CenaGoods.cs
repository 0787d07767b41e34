/*
 * Holds one goods price record whose properties map to database columns through DbColumn
 * attributes, and passes saving, updating, deleting and loading to
 * BusinessDomain.DataAccessProvider. Both prices are stored exactly as assigned but rounded as
 * sale prices each time they are read.
 */
using System;
using Warehouse.Data;
namespace Warehouse.Business.Entities
{
    public class CenaGoods
    {		
	

        [DbColumn(DataField.CenaGoodsId)]
        public int Id {
            get {
                return id;
            }
            set {
                id = value;
            }
        }
		
        [DbColumn(DataField.tradePrice)]
        public double TradePrice {
            get {
                // Rounding happens only in the getter, so the field keeps full precision and
                // repeated reads never compound rounding.
                return Currency.Round(tradePrice, PriceType.Sale);
            }
            set {
                tradePrice = value;
            }
        }

		
        [DbColumn(DataField.regularPrice)]
        public double RegularPrice {
            get {
                return Currency.Round(regularPrice, PriceType.Sale);
            }
            set {
                regularPrice = value;
            }
        }

		
        [DbColumn(DataField.planDate)]
        public DateTime PlanDate {
            get {
                return planDate;
            }
            set {
                planDate = value;
            }
        }

		
        [DbColumn(DataField.NomRev)]
        public int Nomrev {
            get {
                return nomrev;
            }
            set {
                nomrev = value;
            }
        }

		
        [DbColumn(DataField.Peredal)]
        public int Peredal {
            get {
                return peredal;
            }
            set {
                peredal = value;
            }
        }

		
		
        private int id = -1;		
        /// <summary>
        /// BusinessDomain.Today is read when the object is constructed, not when it is committed.
        /// </summary>
        private DateTime planDate = BusinessDomain.Today;
        private double tradePrice = 0;
        private double regularPrice = 0;
		private int nomrev = 0;
		private int peredal = 0;
		
        /// <summary>
        /// Returns the fixed id 1 on every call.
        /// </summary>
        public static int DefaultCenaGoodsId {
            get {
                return 1;
            }
        }        


        /// <summary>
        /// Uses the provider's add-or-update call and returns the same instance so calls can be
        /// chained.
        /// </summary>
        public CenaGoods CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateCenaGoods(this);
            return this;
        }

        /// <summary>
        /// Unlike CommitChanges, this calls only the provider's update method.
        /// </summary>
        public CenaGoods CommitUpdate()
        {
           BusinessDomain.DataAccessProvider.UpdateCenaGoods(this);
            return this;
        }


        public static void Delete(int CenaGoodsId)
        {
            BusinessDomain.DataAccessProvider.DeleteCenaGoods(CenaGoodsId);
        }

        public static CenaGoods GetById(int CenaGoodsId)
        {
            return BusinessDomain.DataAccessProvider.GetCenaGoodsById<CenaGoods>(CenaGoodsId);
        }

    }
}
