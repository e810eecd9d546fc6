/*
 * Extends TimePicker with a ShowPicker action that other code assigns and invokes; it stays null
 * until set.
 */
using System;
using Xamarin.Forms;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class BorderLessTimePicker : TimePicker
    {
        public BorderLessTimePicker()
        {
        }

        public Action ShowPicker { get; set; }

    }
}
