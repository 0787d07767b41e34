using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A table booked for a time: a restaurant order of its own type whose lines, if any, are the
	/// guests' pre-order. Its arrival, departure and party size are kept beside it (its operation
	/// properties); one without lines is kept as its header row alone (no item, no quantity), the way
	/// the operations without lines keep theirs.
	/// </summary>
	public class Reservation : RestaurantOrder
	{
		private const string ArrivalKey = "Arrival";
		private const string DepartureKey = "Departure";
		private const string PersonsKey = "Persons";

		public Reservation ()
		{
			operationType = OperationType.Reservation;
		}

		public DateTime Arrival
		{
			get => GetDateTimePropertyValue (ArrivalKey) ?? DateTime.MinValue;
			set => SetPropertyValue (ArrivalKey, value);
		}

		public DateTime Departure
		{
			get => GetDateTimePropertyValue (DepartureKey) ?? DateTime.MinValue;
			set => SetPropertyValue (DepartureKey, value);
		}

		/// <summary>The size of the party.</summary>
		public int Persons
		{
			get => (int) (GetIntPropertyValue (PersonsKey) ?? 0);
			set => SetPropertyValue (PersonsKey, value);
		}

		/// <summary>How long the party stays: from its arrival to its departure.</summary>
		public TimeSpan Stay => Departure > Arrival ? Departure - Arrival : TimeSpan.Zero;

		public OperationOption Options { get; set; }

		/// <summary>Saves the reservation with its pre-order, or its header row alone when it has none, and its times and party size.</summary>
		public override void Commit ()
		{
			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				bool existed = id >= 0;
				if (details.Count > 0)
					base.Commit ();
				else
					CommitOperation (new [] { new RestaurantOrderDetail () });
				CommitPropertiesAndFinalize (existed);
				transaction.Complete ();
			}
		}

		/// <summary>Reads the pre-order's lines, without the header row.</summary>
		protected override void LoadDetailsInternal (bool loadCorrections)
		{
			base.LoadDetailsInternal (loadCorrections);
			foreach (RestaurantOrderDetail header in details.Where (d => d.ItemId <= 0).ToList ())
				details.Remove (header);
		}

		public new static Reservation GetById (long id)
		{
			Reservation reservation = GetById<Reservation> (OperationType.Reservation, id);
			reservation?.LoadAllProperties ();
			return reservation;
		}

		/// <summary>
		/// The reservations of a table, a customer and a waiter where they are given, arriving within the
		/// times given, by arrival. The root location of each table (<paramref name="calculateLocations"/>)
		/// is kept by the touch screen's layout, which sets ChildLocationId itself.
		/// </summary>
		public static LazyListModel<Reservation> GetAll (long? locationId = null, long? partnerId = null, long? userId = null,
			DateTime? startArrivalTime = null, DateTime? endArrivalTime = null, bool calculateLocations = false)
		{
			return new LazyListModel<Reservation> (() => BusinessDomain.DataAccessProvider.ExecuteList<long> (
					@"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND Acct > 0 AND (@location IS NULL OR ObjectID = @location)
  AND (@partner IS NULL OR PartnerID = @partner) AND (@user IS NULL OR UserID = @user) ORDER BY Acct",
					new DbParam ("type", OperationType.Reservation), new DbParam ("location", locationId),
					new DbParam ("partner", partnerId), new DbParam ("user", userId))
				.Select (GetById)
				.Where (r => r != null && (startArrivalTime == null || r.Arrival >= startArrivalTime) && (endArrivalTime == null || r.Arrival <= endArrivalTime))
				.OrderBy (r => r.Arrival));
		}
	}
}
