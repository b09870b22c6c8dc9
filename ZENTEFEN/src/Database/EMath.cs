/*
 * Integer and floating-point greatest common divisor by the Euclidean algorithm, and least common
 * multiple derived from it.
 */
namespace ZENTEFEN.Database
{
    public static class EMath
    {
        /// <summary>
        /// Divides before multiplying to delay overflow: lcm(4, 6) = 4 / 2 * 6 = 12. Both inputs 0
        /// make gcd 0 and the division throws DivideByZeroException.
        /// </summary>
        public static int lcm(int a, int b) { return System.Math.Abs(a / gcd(a, b) * b); }
        public static int gcd(int a, int b)
        {
            int q, r;
            int aa = a, bb = b;
            int x = 1, y = 0;
            int lastX = 0, lastY = 0;

            while (bb != 0)
            {
                q = aa / bb;    // integer quotient (truncation)
                r = aa % bb;    // remainder
                aa = bb;
                bb = r;

                int newLastX = x - (q * lastX);
                int newLastY = y - (q * lastY);
                x = lastX;
                y = lastY;
                lastX = newLastX;
                lastY = newLastY;
            }
            return aa;
        }

        public static double lcm(double a, double b) { return (System.Math.Abs(a * b) / gcd(a, b)); }
        public static double gcd(double a, double b)
        {
            double r;
            double aa = a, bb = b;
            int x = 1, y = 0;
            int lastX = 0, lastY = 0;

            while (bb != 0)
            {
                int q = (int)(aa / bb);    // integer quotient (truncation)
                // Rounding the remainder to 10 decimals lets floating noise reach 0: gcd(0.3, 0.2)
                // gets 0.3 % 0.2 ≈ 0.0999999…, rounded to 0.1, then 0.2 % 0.1 = 0, giving 0.1, so
                // lcm is about 0.6.
                r = System.Math.Round(aa % bb, 10);    // remainder
                aa = bb;
                bb = r;

                int newLastX = x - (q * lastX);
                int newLastY = y - (q * lastY);
                x = lastX;
                y = lastY;
                lastX = newLastX;
                lastY = newLastY;
            }
            return aa;
        }
    }
}
