using Dial.PlugIns.Standard.Offline.Abstractions;

namespace Dial.PlugIns.Standard.Offline.Services
{
    /// <inheritdoc />
    public class CompareService : ICompareService
    {
        /// <summary>
        /// Null counts as zero. The range ±0.0001 is inclusive, so 0.00005 is zero and 0.0002 is
        /// not.
        /// </summary>
        public bool IsZero(double? value)
        {
            if(value == null)
            {
                return true;
            }

            // To avoid floating point issues a small epsilon around zero is used.
            const double epsilon = 0.0001;
            return value.Value >= -epsilon && value.Value <= epsilon;
        }

        /// <summary>
        /// Null is not "not zero", so for any non-NaN input this is the exact opposite of IsZero.
        /// NaN is false in both methods.
        /// </summary>
        public bool IsNotZero(double? value)
        {
            if (value == null)
            {
                return false;
            }

            // To avoid floating point issues a small epsilon around zero is used.
            var epsilon = 0.0001;
            return value.Value < -epsilon || value.Value > epsilon;
        }
    }
}
