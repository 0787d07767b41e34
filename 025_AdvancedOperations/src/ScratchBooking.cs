namespace Warehouse.AdvancedOperations.Business.Operations { public class Booking : Warehouse.Business.Operations.Operation<BookingDetail> { } public class BookingDetail : Warehouse.Business.Operations.OperationDetail {} }
namespace Warehouse.AdvancedOperations.Business.Bookings { public class BookingRegistrationCard {} }
