using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;

namespace VSE
{
    /// <summary>
    /// Scales a fraction for display as a percentage and back, e.g. 0.25 shows as 25 and 25
    /// converts back to 0.25. Null passes through as null.
    /// </summary>
    public class FloatToPercentageConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert from a float to a percentage by multiplying by 100.
        /// </summary>
        public object Convert(object value, Type TargetType, object param, CultureInfo Culture)
        {
            if (value != null)
            {
                // Unboxing requires the value to be a boxed double; any other numeric type throws
                // InvalidCastException.
                return (double)value * 100.0;
            }
            return null;
        }

        /// <summary>
        /// Convert back from a percentage to a float by dividing by 100.
        /// </summary>
        public object ConvertBack(object value, System.Type TargetType, object param, CultureInfo Culture)
        {
            if (value != null)
            {
                // The same unboxing rule applies here, so the bound target must supply a double.
                return ((double)value) / 100.0;
            }
            return null;
        }
    }
}
