/*
 * Chains focus between entry fields: InvokeCompleted raises this class's own Completed event, then
 * moves focus to the bindable NextEntry, or drops focus when none is set.
 */
using System;

using Xamarin.Forms;

namespace DorriFen.Driver
{
    public class CustomEntry : Entry
    {
        // Bindable property to set the next entry property for focus toggling
        public static readonly BindableProperty NextEntryProperty = BindableProperty.Create("NextEntry", typeof(Entry),
            typeof(CustomEntry), null, BindingMode.TwoWay);

        public static readonly BindableProperty AutoCapitalizationProperty =
            BindableProperty.Create(nameof(AutoCapitalization), typeof(AutoCapitalizationType), typeof(CustomEntry),
                AutoCapitalizationType.None, BindingMode.TwoWay);

        /// <summary>
        /// Hides the base Entry.Completed, so handlers added through a CustomEntry reference are
        /// raised only by InvokeCompleted.
        /// </summary>
        public new event EventHandler Completed;
        public Entry NextEntry
        {
            get { return (Entry)GetValue(NextEntryProperty); }
            set { SetValue(NextEntryProperty, value); }
        }
        public AutoCapitalizationType AutoCapitalization
        {
            get { return (AutoCapitalizationType)GetValue(AutoCapitalizationProperty); }
            set { SetValue(AutoCapitalizationProperty, value); }
        }

        public void InvokeCompleted()
        {
            if (Completed != null)
                Completed
                    .Invoke(this, null);
            // With no next entry the field releases focus, so the last field in a chain ends the
            // sequence.
            if (NextEntry == null)
            {
                Unfocus();
                return;
            }

            NextEntry.Focus();
        }
    }
}
