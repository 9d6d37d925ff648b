/*
 * Android renderer for CustomEntry that removes the native field's padding and background, asks
 * for the soft keyboard when the element gains focus, turns AutoCapitalization into an Android
 * input-type flag and forwards the keyboard action key to the element's Completed. The element
 * change and every later property change both cast Element into the entry field and then reapply
 * the capitalization and the action-key hook.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using DorriFen.Driver;
using DorriFen.Driver.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace DorriFen.Driver.Droid
{
public class CustomEntryRenderer : EntryRenderer
{
/// <summary>
/// Cast of Element, refreshed on each element change and property change; a null Element casts to
/// null, which both helpers check before touching Control.
/// </summary>
CustomEntry entry;

        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The cast throws InvalidCastException if the element is not a CustomEntry.
            entry = (CustomEntry)Element;

            if (Control != null)
            {
                Control.SetPadding(0, 0, 0, 0);
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                // The Focused handler is attached while Control exists; the previous element's
                // handler is detached below.
                Element.Focused += Element_Focused;
                ChangeCapitalizationType();
                InvokeEntryCompleted();
            }

            if (e.OldElement != null)
            {
                e.OldElement.Focused -= Element_Focused;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            entry = (CustomEntry)Element;

            // Runs for every property change, not only AutoCapitalization, so InputType is
            // reassigned each time.
            ChangeCapitalizationType();
            InvokeEntryCompleted();
        }

        void Element_Focused(object sender, FocusEventArgs e)
        {
            // The service lookup can yield null, so the keyboard request is skipped rather than
            // throwing.
            var inputMethodManager = Context.GetSystemService(Android.Content.Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            inputMethodManager?.ShowSoftInput(Control, Android.Views.InputMethods.ShowFlags.Implicit);
        }

        void ChangeCapitalizationType()
        {
            if (entry != null)
            {
                // Each case assigns one flag as the whole InputType; None and unknown values leave
                // the current InputType unchanged.
                switch (entry.AutoCapitalization)
                {
                    case AutoCapitalizationType.All:
                        Control.InputType = Android.Text.InputTypes.TextFlagCapCharacters;
                        break;
                    case AutoCapitalizationType.Sentence:
                        Control.InputType = Android.Text.InputTypes.TextFlagCapSentences;
                        break;
                    case AutoCapitalizationType.Words:
                        Control.InputType = Android.Text.InputTypes.TextFlagCapWords;
                        break;
                    case AutoCapitalizationType.None:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the element's Completed whenever the keyboard action key (such as Done) fires. This
        /// runs on every property change, so the handler is removed before it is added again.
        /// </summary>
        void InvokeEntryCompleted()
        {
            if (entry != null)
            {
                Control.EditorAction -= Control_EditorAction;
                Control.EditorAction += Control_EditorAction;
            }
        }

        void Control_EditorAction(object sender, Android.Widget.TextView.EditorActionEventArgs args)
        {
            // Uses the element cached by the latest element change or property change.
            entry.InvokeCompleted();
        }
}
}
