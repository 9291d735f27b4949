/*
 * Checks an Entry's text length on every change while attached. Text longer than Maximum is cut
 * back to Maximum characters. Text shorter than Minimum, or empty while Minimum is above zero, is
 * marked invalid and shown in red. Minimum and Maximum default to 1 and 10000, and IsValid can
 * only be set here and flows outward to its binding source.
 */
using Xamarin.Forms;

namespace LanveTro.App.Behavior
{
    public class LengthValidationBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create("Minimum", typeof(int), typeof(LengthValidationBehavior), 1, BindingMode.OneWay);

        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create("Maximum", typeof(int), typeof(LengthValidationBehavior), 10000, BindingMode.OneWay);

        /// <summary>
        /// The key stays private so only this behavior can write IsValid, and OneWayToSource lets a
        /// view model bind to it and read it.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(LengthValidationBehavior), true, BindingMode.OneWayToSource);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            private set
            {
                SetValue(IsValidPropertyKey, value);
                OnPropertyChanged();
            }
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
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

            // Reset first so an earlier failure does not stick once the text is acceptable.
            IsValid = true;

            if (string.IsNullOrEmpty(text))
            {
                // With the default Minimum of 1 an empty entry is invalid, while a Minimum of 0
                // accepts it.
                if (Minimum > 0)
                {
                    IsValid = false;
                }
            }
            else
            {
                // Setting Text raises TextChanged again, so this handler runs once more on the
                // shortened text: with Maximum 5, typing abcdefg leaves abcde, which then passes.
                if (text.Length > Maximum)
                {
                    ((Entry)sender).Text = text.Substring(0, Maximum);
                }
                else if (text.Length < Minimum)
                {
                    IsValid = false;
                }
            }

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }
    }
}
