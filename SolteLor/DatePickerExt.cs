/*
 * A DatePicker whose text parsing errors never throw, since the flag is cleared before and after
 * the base handler.
 */
using System.Windows.Controls;

namespace SolteLor
{
    public class DatePickerExt : DatePicker
    {
        public DatePickerExt() : base()
        {
        }

        protected override void OnDateValidationError(DatePickerDateValidationErrorEventArgs e)
        {
            e.ThrowException = false;
            base.OnDateValidationError(e);
            e.ThrowException = false;
        }
    }
}
