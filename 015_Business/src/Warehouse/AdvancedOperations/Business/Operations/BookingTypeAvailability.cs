/*
 * Pairs a location tag with one availability count; the name is copied from the tag when built and
 * can be replaced later, while the tag and count stay fixed.
 */
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class BookingTypeAvailability
    {
        private readonly LocationsTag type;
        private string name;
        private readonly int availability;

        public BookingTypeAvailability(LocationsTag tag, int availability)
        {
            type = tag;
            // The tag must not be null, because its Name is read here.
            Name = tag.Name;
            this.availability = availability;
        }

        public LocationsTag Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Availability
        {
            get { return availability; }
        }
    }
}
