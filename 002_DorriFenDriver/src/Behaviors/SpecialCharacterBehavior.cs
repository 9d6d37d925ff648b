/*
 * Removes disallowed characters from an Entry on each TextChanged by writing back only the
 * characters it keeps.
 */
using System.Linq;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    /// <summary>Keeps a name entry to letters, digits, spaces and . - ' (other characters are dropped).</summary>
    public class SpecialCharacterBehavior : BehaviorBase<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            // Only later edits are filtered; text present at attach time is left as it is.
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnTextChanged;
        }

        static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Null or empty text needs no filtering.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }
            // char.IsLetterOrDigit accepts letters of any script, so "José-1!" becomes "José-1".
            var allowed = new string(e.NewTextValue.Where(c => char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == '-' || c == '\'').ToArray());
            // Writing Text raises TextChanged again; the filtered text then passes unchanged, so
            // the handler stops there.
            if (allowed != e.NewTextValue)
            {
                entry.Text = allowed;
            }
        }
    }
}
