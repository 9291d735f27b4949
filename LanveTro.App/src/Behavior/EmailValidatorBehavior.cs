/*
 * Checks an Entry's text against an e-mail pattern on every change and writes the outcome to
 * IsValid, which flows one way to the bound source. Attaching subscribes to TextChanged and
 * detaching unsubscribes, so a removed behavior stops reacting.
 */
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LanveTro.App.Behavior
{
    /// <summary>
    /// IsValid tells whether the entry holds an e-mail address such as "name@example.nl"; with Optional set an
    /// empty entry is valid too.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EmailValidatorBehavior), true, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool Optional { get; set; }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set => SetValue(IsValidPropertyKey, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var text = args.NewTextValue;
            // Empty or null text skips the pattern and takes Optional; before any change IsValid
            // keeps its default true.
            IsValid = string.IsNullOrEmpty(text) ? Optional : EmailPattern.IsMatch(text);
        }
    }
}
