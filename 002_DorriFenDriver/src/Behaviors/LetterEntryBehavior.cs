/*
 * Makes a CustomEntry that sits in a Grid act as one box in a row of single-character boxes.
 * Typing one non-blank character moves focus to a sibling, deleting moves focus back, and a second
 * character is undone by restoring the old text. Siblings are found by position in the parent
 * Grid's Children, using the two index strings set on the behavior. Only TextChanged does any
 * work; the focus handlers are empty.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    public class LetterEntryBehavior : BehaviorBase<CustomEntry>
    {
        /// <summary>
        /// Indexes into the parent Grid's Children for the next and previous box. int.TryParse
        /// leaves 0 when a string is empty or not a number, so the default "" points at child 0.
        /// </summary>
        public string childrenNextIndex { get; set; } = "";
        public string childrenPrevIndex { get; set; } = "";

        /// <summary>
        /// Parent Grid, taken from the entry on each text change; it keeps an earlier value if the
        /// current parent is not a Grid.
        /// </summary>
        Grid parentView;
        /// <summary>
        /// Set when this handler restores the old text, so the resulting TextChanged event is
        /// treated neither as a deletion nor as an entry, and moves no focus.
        /// </summary>
        bool isFromOldText = false;
        protected override void OnAttachedTo(CustomEntry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Focused += Bindable_Focused;
            bindable.Unfocused += Bindable_Unfocused;
            bindable.TextChanged += Bindable_TextChanged;
        }
        protected override void OnDetachingFrom(CustomEntry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.Focused -= Bindable_Focused;
            bindable.Unfocused -= Bindable_Unfocused;
            bindable.TextChanged -= Bindable_TextChanged;
        }

        private void Bindable_Focused(object sender, FocusEventArgs e)
        {

        }

        private void Bindable_Unfocused(object sender, FocusEventArgs e)
        {

        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            int index = 0;
            var customEntry = sender as CustomEntry;
            if (customEntry.Parent is Grid parent)
            {
                parentView = parent;
            }
            // If either the old or the new text is null, the change is ignored.
            if (e.NewTextValue != null && e.OldTextValue != null)
            {
                // Shorter text means a deletion, unless it comes from the restore below. Restoring
                // "A" over "AB" also shrinks the text, and the flag sends that change to the else
                // branch instead.
                if (e.NewTextValue.Length < e.OldTextValue.Length && !isFromOldText)
                {
                    if (parentView != null)
                    {
                        int.TryParse(childrenPrevIndex, out index);
                        var grid = parentView.Children[index];
                        // Focus moves to the sibling only when it is an Entry; any other child, or
                        // a missing Grid, just takes focus away from this box.
                        if (grid is Entry) { grid.Focus(); }
                        else { customEntry.Unfocus(); }
                    }
                    else
                    {
                        customEntry.Unfocus();
                    }
                }
                else
                {
                    if (isFromOldText)
                    {
                        isFromOldText = false;
                        return;
                    }
                    // Only non-blank content counts. With old "A" and new "AB" the trimmed length
                    // is 2, so the old text is put back and focus stays; new "A " trims to 1 and
                    // moves focus on.
                    if (e.NewTextValue.Trim().Length > 1)
                    {
                        isFromOldText = true;
                        customEntry.Text = e.OldTextValue;
                        return;
                    }
                    // A single character, for example old "" and new "7", moves focus to the child
                    // at childrenNextIndex.
                    if (e.NewTextValue.Trim().Length == 1)
                    {
                        if (parentView != null)
                        {
                            int.TryParse(childrenNextIndex, out index);
                            var grid = parentView.Children[index];
                            if (grid is Entry) { grid.Focus(); }
                            else { customEntry.Unfocus(); }
                        }
                        else
                        {
                            customEntry.Unfocus();
                        }
                    }
                }
            }
        }
    }
}
