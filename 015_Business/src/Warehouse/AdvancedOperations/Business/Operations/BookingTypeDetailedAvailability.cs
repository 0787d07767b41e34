/*
 * Pairs a location tag with a list of availability counts; the name is copied from the tag when
 * built and can be changed later, while the tag and the list reference stay fixed.
 */
using System.Collections.Generic;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class BookingTypeDetailedAvailability
    {
        private readonly LocationsTag type;
        private string name;
        private readonly List<int> availability;

        public BookingTypeDetailedAvailability(LocationsTag tag, List<int> availability)
        {
            type = tag;
            Name = tag.Name;
            // The caller's list is kept by reference, so later changes to it show through
            // Availability.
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

        public List<int> Availability
        {
            get { return availability; }
        }
    }
}
