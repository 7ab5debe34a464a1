using System;
using System.Globalization;
using Xamarin.Forms;

namespace BarcodeScanner.Triggers
{
    /// <summary>
    /// Marks an entry in red while its text is not a yyyy-MM-dd date; an empty entry is not marked.
    /// </summary>
    public class DateValidationTriggerAction : TriggerAction<Entry>
    {
        protected override void Invoke(Entry entry)
        {
            bool isValid = string.IsNullOrEmpty(entry.Text)
                || DateTime.TryParseExact(entry.Text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            entry.TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
