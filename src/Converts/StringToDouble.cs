/*
 * Turns entered text into a double through one shared instance. The text is parsed as a decimal
 * first, and that decimal's string is then parsed as a double. When the DecimalPoint setting is
 * off, the result is rounded to a whole number.
 */
using System;
using BarcodeScanner.Helpers;

namespace BarcodeScanner.Converts
{
    public class StringToDouble
    {
        public double ConvertToDouble(string inputValue)
        {
            decimal convertedValue;
            // Unparsable, empty or null text falls back to 0.
            if (!decimal.TryParse(inputValue, out convertedValue))
            {
                convertedValue = 0;
            }
            double doubleVal = 0;
            if (!double.TryParse(convertedValue.ToString(), out doubleVal))
            {
                doubleVal = 0;
            }
            if (Settings.DecimalPoint == false)
            {
                // With decimals off, values round half to even: 2.5 gives 2, 3.5 gives 4.
                doubleVal = Math.Round(doubleVal);
            }
            return doubleVal;
        }

        private StringToDouble()
        {
        }
    
        private static readonly StringToDouble instance = new StringToDouble();
        public static StringToDouble Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
