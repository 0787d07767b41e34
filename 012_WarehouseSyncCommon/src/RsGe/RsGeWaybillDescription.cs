/*
 * Carries one waybill as a plain data object: identifiers, type and status strings, buyer, seller
 * and driver identity, route addresses, lifecycle timestamps, an overall total and its item lines.
 * Every property is a direct get/set over its backing field with no validation or conversion.
 * Values are stored exactly as assigned, and nothing in the class ties one field to another.
 */
using System;

using Warehouse.Business;

namespace Warehouse.Sync.Common.RsGe
{
    public class RsGeWaybillDescription
    {
        /// <summary>
        /// Id is numeric while ParentId is held as a string; no conversion between them happens
        /// here.
        /// </summary>
        private Int32 _Id;
        private String _Number;
        private String _Type;
        /// <summary>
        /// The five timestamps are nullable, so one that was never assigned reads as null rather
        /// than DateTime.MinValue.
        /// </summary>
        private DateTime? _CreatedAt;
        private DateTime? _ActivatedAt;
        private DateTime? _BeganAt;
        private DateTime? _DeliveredAt;
        private DateTime? _ClosedAt;
        private String _BuyerName;
        private String _BuyerTin;
        private String _SellerName;
        private String _SellerTin;
        private String _DriverName;
        private String _DriverTin;
        private String _DriverCarNumber;
        private String _StartAddress;
        private String _EndAddress;
        /// <summary>
        /// Total is stored on its own and is not summed from Details, so a caller that changes the
        /// lines must update it separately.
        /// </summary>
        private Decimal _Total;
        private String _ParentId;
        /// <summary>
        /// ConfirmationStatus is an integer code while Status is a free string; the class
        /// interprets neither of them.
        /// </summary>
        private int _ServiceUserId;
        private int _ConfirmationStatus;
        private String _Status;
        private String _Note;
        private String _DeliveryType;
        /// <summary>
        /// Details is not initialised, so code reading it must handle a null array as well as an
        /// empty one.
        /// </summary>
        private RsGeWaybillDetailDescription[] _Details;

        /// <summary>
        /// Sets nothing, so strings, dates and Details start null, and Id, ServiceUserId,
        /// ConfirmationStatus and Total start at 0.
        /// </summary>
        public RsGeWaybillDescription()
        {
        }

        public Int32 Id

        {
            get
            { return _Id; }
            set
            { _Id = value; }
        }

        public String Number

        {
            get
            { return _Number; }
            set
            { _Number = value; }
        }

        public String Type

        {
            get
            { return _Type; }
            set
            { _Type = value; }
        }

        public DateTime? CreatedAt

        {
            get
            { return _CreatedAt; }
            set
            { _CreatedAt = value; }
        }

        public DateTime? ActivatedAt

        {
            get
            { return _ActivatedAt; }
            set
            { _ActivatedAt = value; }
        }

        public DateTime? BeganAt

        {
            get
            { return _BeganAt; }
            set
            { _BeganAt = value; }
        }

        public DateTime? DeliveredAt

        {
            get
            { return _DeliveredAt; }
            set
            { _DeliveredAt = value; }
        }

        public DateTime? ClosedAt

        {
            get
            { return _ClosedAt; }
            set
            { _ClosedAt = value; }
        }

        public String BuyerName

        {
            get
            { return _BuyerName; }
            set
            { _BuyerName = value; }
        }

        public String BuyerTin

        {
            get
            { return _BuyerTin; }
            set
            { _BuyerTin = value; }
        }

        public String SellerName

        {
            get
            { return _SellerName; }
            set
            { _SellerName = value; }
        }

        public String SellerTin

        {
            get
            { return _SellerTin; }
            set
            { _SellerTin = value; }
        }

        public String DriverName

        {
            get
            { return _DriverName; }
            set
            { _DriverName = value; }
        }

        public String DriverTin

        {
            get
            { return _DriverTin; }
            set
            { _DriverTin = value; }
        }

        public String DriverCarNumber

        {
            get
            { return _DriverCarNumber; }
            set
            { _DriverCarNumber = value; }
        }

        public String StartAddress

        {
            get
            { return _StartAddress; }
            set
            { _StartAddress = value; }
        }

        public String EndAddress

        {
            get
            { return _EndAddress; }
            set
            { _EndAddress = value; }
        }

        public Decimal Total

        {
            get
            { return _Total; }
            set
            { _Total = value; }
        }

        public String ParentId

        {
            get
            { return _ParentId; }
            set
            { _ParentId = value; }
        }

        public Int32 ServiceUserId

        {
            get
            { return _ServiceUserId; }
            set
            { _ServiceUserId = value; }
        }

        public Int32 ConfirmationStatus

        {
            get
            { return _ConfirmationStatus; }
            set
            { _ConfirmationStatus = value; }
        }

        public String Status

        {
            get
            { return _Status; }
            set
            { _Status = value; }
        }

        public String Note

        {
            get
            { return _Note; }
            set
            { _Note = value; }
        }

        public String DeliveryType

        {
            get
            { return _DeliveryType; }
            set
            { _DeliveryType = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so changes made to its elements through the getter
        /// affect this waybill.
        /// </summary>
        public RsGeWaybillDetailDescription[] Details

        {
            get
            { return _Details; }
            set
            { _Details = value; }
        }
    }
}
