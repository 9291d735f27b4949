using Xamarin.Forms;
using Xamvvm;

namespace LanveTro.App.Model
{
    /// <summary>
    /// An error code of a device with its description and possible reasons.
    /// </summary>
    public class Error : BaseNotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Reasons { get; set; }

        public FontAttributes FontAttributesCaption { get => GetField<FontAttributes>(); set => SetField(value); }

        /// <summary>
        /// Set to whether the error is selected; reads true only when there are reasons to show.
        /// </summary>
        public bool IsSelectedAndHasReasons
        {
            get => GetField<bool>() && !string.IsNullOrEmpty(Reasons);
            set => SetField(value);
        }
    }
}
