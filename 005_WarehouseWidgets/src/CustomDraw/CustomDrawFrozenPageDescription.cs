/*
 * Holds a book page together with a position and two integer weights, one for the frozen state and
 * one for the unfrozen state.
 */
namespace Warehouse.Widgets.CustomDraw
{
    using System;
    using Business;
    using Business.Geometry;

    public class CustomDrawFrozenPageDescription<T> : IDisposable
        where T : CustomDrawBookPage
    {
        WidgetPosition position;
        int unfrozenWeight;
        int frozenWeight;
        T page;

        public WidgetPosition Position
        {
            get { return position; }
            set { position = value; }
        }

        public int UnfrozenWeight
        {
            get { return unfrozenWeight; }
            set { unfrozenWeight = value; }
        }

        public int FrozenWeight
        {
            get { return frozenWeight; }
            set { frozenWeight = value; }
        }

        public T Page
        {
            get { return page; }
            set { page = value; }
        }

        /// <summary>
        /// Disposing the description disposes the held page when one is set.
        /// </summary>
        public void Dispose()
        {
            Page?.Dispose();
        }
    }
}
