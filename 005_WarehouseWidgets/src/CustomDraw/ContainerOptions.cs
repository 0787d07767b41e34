/*
 * Holds a container's layout direction flags and spacing values.
 */
namespace Warehouse.Widgets.CustomDraw
{
    public class ContainerOptions
    {
        private double? spacing, horizontalSpacing, verticalSpacing;        
        public ContainerOptions()
        {
        }
        private bool isHorizontal, isVertical;
        public bool IsHorizontal { get => isHorizontal; set => isHorizontal = value; }
        public bool IsVertical { get => isVertical; set => isVertical = value; }
        public double Spacing { get => spacing.GetValueOrDefault(); set => spacing = value; }
        /// <summary>
        /// Falls back to Spacing when unset, then to 0; Spacing 4 with VerticalSpacing 2 gives
        /// horizontal 4 and vertical 2.
        /// </summary>
        public double HorizontalSpacing { get => horizontalSpacing ?? spacing.GetValueOrDefault(); set => horizontalSpacing = value; }
        public double VerticalSpacing { get => verticalSpacing ?? spacing.GetValueOrDefault(); set => verticalSpacing = value; }
    }
}
