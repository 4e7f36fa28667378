/*
 * Maps slider values in the range BscMin..BscMax (-100..100) to brightness, saturation and
 * contrast factors, using linear interpolation in Fx.
 */
namespace SelneTro.Common.Utls
{
    public sealed class BscUtil
    {
        private static double m_cValMin = 0.8;
        private static double m_cValMax = 1.2;
        private static double m_bValMin = -0.3;
        private static double m_bValMax = 0.3;

        public static double BrightnessConverter(double brightness)
        {
            // Maps the range onto -0.3..0.3. For example, 50 gives percent 0.75 and a result of
            // 0.15.
            return Fx(m_bValMin, m_bValMax, (brightness - BscMin) / (BscMax - BscMin));
        }

        public static double SaturationConverter(double saturation)
        {
            // Zero gives the neutral factor 1.0. Negatives map -100..0 onto 0..1, so -50 gives
            // 0.5. Positives map 0..100 onto 1..3, so 50 gives 2.0.
            if (saturation == 0.0)
            {
                return 1.0;
            }
            if (saturation < 0.0)
            {
                return Fx(0.0, 1.0, (saturation - BscMin) / 100.0);
            }
            return Fx(1.0, 3.0, (saturation - 0.0) / 100.0);
        }

        public static double ContrastConverter(double contrast)
        {
            if (contrast == 0.0)
            {
                return 1.0;
            }
            // Maps the range onto 0.8..1.2, so 50 gives percent 0.75 and a result of 1.1. Zero
            // returns 1.0 directly, the same value the formula gives.
            return Fx(m_cValMin, m_cValMax, (contrast - BscMin) / (BscMax - BscMin));
        }

        private static double Fx(double newMin, double newMax, double percent)
        {
            // A percent of 0 gives newMin and 1 gives newMax. Values outside 0..1 extrapolate
            // beyond the range.
            return (((newMax - newMin) * percent) + newMin);
        }

        public static int BscMax { get; private set; } = 100;

        public static int BscMin { get; private set; } = -100;
    }
}
