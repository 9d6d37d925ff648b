/*
 * Reformats an Entry's text through the Format extension on each TextChanged, and once on attach.
 * Writing the formatted text raises TextChanged again, and the comparison stops an unchanged
 * result from being written back.
 */
using DorriFen.Driver.Extensions;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>Keeps a phone entry in the display form "+63 (917) 123-4567" as the driver types.</summary>
    public class PhoneNumberBehavior : BehaviorBase<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
            // Formats any text already present when the behaviour is attached.
            Reformat(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnTextChanged;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Reformat((Entry)sender);
        }

        static void Reformat(Entry entry)
        {
            // Null or empty text is left as it is.
            if (string.IsNullOrEmpty(entry.Text))
            {
                return;
            }
            var formatted = entry.Text.Format(false);
            if (formatted != entry.Text)
            {
                entry.Text = formatted;
            }
        }
    }
}
