/*
 * Turns the focus, text and completion events of a CustomEntry into bindable commands, so a view
 * model can react to them. OnAttachedTo subscribes four handlers and OnDetachingFrom removes the
 * same four. Each handler passes its event to one command and does nothing while that command is
 * unset; all three commands default to null.
 */
using System;
using Xamarin.Forms;

namespace DorriFen.Driver.Behaviors
{
    public class EntryPropertyBehavior : BehaviorBase<CustomEntry>
    {
        /// <summary>
        /// Receives true when the entry gains focus and false when it loses it, so one command
        /// follows both states.
        /// </summary>
        public static readonly BindableProperty FocusedUnfocusedCommandProperty = BindableProperty.Create("FocusedUnfocusedCommand", typeof(Command<bool>), typeof(EntryPropertyBehavior), null);
        public Command<bool> FocusedUnfocusedCommand
        {
            get { return (Command<bool>)GetValue(FocusedUnfocusedCommandProperty); }
            set { SetValue(FocusedUnfocusedCommandProperty, value); }
        }

        public static readonly BindableProperty CompletedCommandProperty = BindableProperty.Create("CompletedCommand", typeof(Command<string>), typeof(EntryPropertyBehavior), null);
        public Command<string> CompletedCommand
        {
            get { return (Command<string>)GetValue(CompletedCommandProperty); }
            set { SetValue(CompletedCommandProperty, value); }
        }

        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create("TextChangedCommand", typeof(Command<TextChangedEventArgs>), typeof(EntryPropertyBehavior), null);
        public Command<TextChangedEventArgs> TextChangedCommand
        {
            get { return (Command<TextChangedEventArgs>)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        protected override void OnAttachedTo(CustomEntry bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Focused += Bindable_Focused;
            bindable.Unfocused += Bindable_Unfocused;
            bindable.TextChanged += Bindable_TextChanged;

            bindable.Completed += Bindable_Completed;

        }

        /// <summary>
        /// Passes the entry's text at the moment Completed fires, read from the sender cast to
        /// Entry.
        /// </summary>
        void Bindable_Completed(object sender, EventArgs e)
        {
            CompletedCommand?.Execute((sender as Entry).Text);
        }
        /// <summary>
        /// Removes exactly the handlers that OnAttachedTo added, so the behavior no longer reacts
        /// to this entry's events once it is detached.
        /// </summary>
        protected override void OnDetachingFrom(CustomEntry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.Focused -= Bindable_Focused;
            bindable.Unfocused -= Bindable_Unfocused;
            bindable.TextChanged -= Bindable_TextChanged;
            bindable.Completed -= Bindable_Completed;
        }

        private void Bindable_Focused(object sender, FocusEventArgs e)
        {
            FocusedUnfocusedCommand?.Execute(true);
        }

        private void Bindable_Unfocused(object sender, FocusEventArgs e)
        {
            FocusedUnfocusedCommand?.Execute(false);
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passes the whole event args on, so the command sees both OldTextValue and
            // NewTextValue.
            TextChangedCommand?.Execute(e);
        }
    
    }
}
