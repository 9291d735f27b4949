using Xamarin.Forms;

namespace LanveTro.App.Behavior
{
    /// <summary>
    /// Rejects any edit that makes the text longer than MaxLength by putting back the previous
    /// text, rather than cutting the new text short.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {

        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // MaxLength defaults to 0, so until it is set every non-empty text is rejected. Null
            // text, as when a binding clears the entry, passes.
            if (entry.Text?.Length > MaxLength)
            {
                // Unhooked while the old text is restored, so that the reset does not raise this
                // handler again.
                entry.TextChanged -= OnEntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;
            }
        }
    }
}
