/*
 * Sets a Cairo context's source to one of thirteen fixed two-colour vertical gradients, chosen
 * from a number's digit sum, so equal numbers always get the same colours. Callers draw
 * afterwards; nothing is painted here.
 */
using System;
using Cairo;
using Warehouse.Business.Geometry;

static class GradientPainter
{
    private static readonly Tuple<Color, Color>[] gradients =
    {
        CreateGradient(236, 95, 41, 232, 73, 24),
        CreateGradient(0, 231, 102, 0, 226, 80),
        CreateGradient(0, 152, 217, 0, 134, 210),
        CreateGradient(237, 199, 54, 233, 188, 34),
        CreateGradient(0, 217, 120, 0, 210, 99),
        CreateGradient(90, 26, 119, 68, 14, 98),
        CreateGradient(142, 0, 92, 123, 0, 70),
        CreateGradient(157, 119, 97, 140, 98, 57),
        CreateGradient(173, 0, 79, 158, 0, 57),
        CreateGradient(173, 0, 114, 158, 0, 93),
        CreateGradient(68, 78, 162, 49, 46, 146),
        CreateGradient(165, 165, 165, 149, 149, 149),
        CreateGradient(247, 166, 140, 246, 150, 121)
    };

    private static Tuple<Color, Color> CreateGradient(int red1, int green1, int blue1, int red2, int green2, int blue2)
    {
        // Converts 0–255 channel values to Cairo's 0–1 range.
        return new Tuple<Color, Color>(
            new Color(red1 / 255d, green1 / 255d, blue1 / 255d),
            new Color(red2 / 255d, green2 / 255d, blue2 / 255d));
    }

    public static void DrawGradientByDigitSum(Context context, RectangleD rectangle, long value)
    {
        long digitSum = 0;
        // Example: 1234 gives 1+2+3+4 = 10, so index 10 of 13; zero and negative values give sum 0
        // and the first gradient.
        for (; value > 0; value /= 10) {
            digitSum += value % 10;
        }

        Tuple<Color, Color> colors = gradients[digitSum % gradients.Length];
        using (LinearGradient gradient = new LinearGradient(rectangle.X, rectangle.Y, rectangle.X, rectangle.Y + rectangle.Height)) {
            // Stops at 0.2 and 0.8 leave the top and bottom fifth of the rectangle in solid
            // colour.
            gradient.AddColorStop(0.2, colors.Item1);
            gradient.AddColorStop(0.8, colors.Item2);
            context.SetSource(gradient);
        }
    }
}
