/*
 * A message filter that catches key-down messages for the numeric keypad decimal key, sends the
 * current culture's decimal separator in its place, and stops the original key. All other messages
 * pass through.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Util
{
    public class S_DecimalConverterFilter : IMessageFilter
    {
        private const uint WM_KEYDOWN = 0x0100;

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN)
            {
                // Masking with KeyCode drops the modifier bits, so the decimal key is recognised
                // with or without Shift or Ctrl.
                Keys keyCode = (Keys)(m.WParam.ToInt32() & (int)Keys.KeyCode);
                if (keyCode == Keys.Decimal)
                {
                    SendKeys.Send(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    return true;
                }

            }

            return false;
        }

    }
}
