/*
 * Selectable date entry for a picker; its text is the date in the current culture's long date
 * format.
 */
using System;
using Xamvvm;

namespace LanveTro.App.ViewModel.Partial
{
	public class PickerDateViewModel : BasePageModel
	{
		public DateTime DateTime { get => GetField<DateTime>(); set => SetField(value); }

		public bool Selected { get => GetField<bool>(); set => SetField(value); }

		public override string ToString()
		{
			return DateTime.ToString("D");
		}
	}
}
