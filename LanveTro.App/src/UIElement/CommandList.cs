/*
 * A ListView that turns item taps into a bindable command, passing the tapped item to it, and can
 * then clear the selection highlight.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LanveTro.App.UIElement
{
	public class CommandList : ListView
	{
		public static readonly BindableProperty ItemClickCommandProperty =
		 BindableProperty.Create("Command", typeof(ICommand), typeof(CommandList), null);

		/// <summary>
		/// Defaults to true, so taps clear the selection unless a binding turns this off.
		/// </summary>
		public static readonly BindableProperty ResetSelectedItemProperty =
		  BindableProperty.Create("ResetSelectedItem", typeof(bool), typeof(CommandList), true);

		public CommandList()
		{
			ItemTapped += OnItemTapped;
		}

		public ICommand ItemClickCommand
		{
			get => (ICommand)GetValue(ItemClickCommandProperty);
			set => SetValue(ItemClickCommandProperty, value);
		}
		public bool ResetSelectedItem
		{
			get { return (bool)GetValue(ResetSelectedItemProperty); }
			set { SetValue(ResetSelectedItemProperty, value); }
		}

		/// <summary>
		/// CanExecute and Execute both receive the tapped item.
		/// </summary>
		public void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// A null item, a missing command or a false CanExecute makes the tap do nothing, and
			// the selection is left as it is.
			if (e.Item != null && ItemClickCommand != null && ItemClickCommand.CanExecute(e.Item))
			{
				CommandAndReset(e.Item);
			}
		}

		public void CommandAndReset(object item)
		{
			ItemClickCommand?.Execute(item);
			if (ResetSelectedItem)
			{
				// The selection is cleared at once and again after 50 ms in ResetSelected, so the
				// row ends unselected even if the selection is set again during that delay.
				SelectedItem = null;
				ResetSelected();
			}
		}

		public async Task ResetSelected()
		{
			await Task.Delay(50);
			SelectedItem = null;
		}
	}
}
