/*
 * Selectable part entry for a picker, with a default flag; its display text is the part's name.
 */
using LanveTro.App.Model;
using Xamvvm;

namespace LanveTro.App.ViewModel.Partial
{
	public class PickerPartViewModel : BasePageModel
	{
		public bool IsDefault { get => GetField<bool>(); set => SetField(value); }

		public Part Part { get => GetField<Part>(); set => SetField(value); }

		public bool Selected { get => GetField<bool>(); set => SetField(value); }
		
		public override string ToString()
		{
			return Part.Name;
		}
	}
}
