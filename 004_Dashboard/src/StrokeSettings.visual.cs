internal sealed partial class StrokeSettings
{
    /// <summary>When the callout lines and texts of the slices are drawn.</summary>
    public enum StrokeStyle
    {
        None,
        Normal,
        Always,
        FitOnly,
        ExpandWithFade
    }
}
