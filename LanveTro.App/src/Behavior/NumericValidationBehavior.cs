/*
 * Marks an Entry valid only when its text parses as a number and colours invalid text red, leaving
 * the text itself unchanged.
 */
using System;
using Xamarin.Forms;

namespace LanveTro.App.Behavior
{
    public class NumericValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to false, so IsValid reads as invalid until the first text change is handled.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(NumericValidationBehavior), false, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set
            {
                SetValue(IsValidPropertyKey, value);
                OnPropertyChanged();
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // TryParse uses the current culture, and null or empty text fails, so clearing the
            // entry makes it invalid.
            IsValid = Double.TryParse(args.NewTextValue, out _);

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }


    }
}
