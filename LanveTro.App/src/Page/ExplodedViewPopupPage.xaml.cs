/*
 * A popup whose web view links to "partloader.html" are taken over to look up part numbers. Such a
 * navigation is cancelled and its query string is read. Depending on the values, the user is asked
 * for a number, the view model is asked to show the article, or an alert is shown.
 */
using LanveTro.App.ViewModel;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamvvm;

namespace LanveTro.App.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExplodedViewPopupPage : PopupPage, IBasePage<ExplodedViewPopupPageViewModel>
    {
        private ExplodedViewPopupPageViewModel VM => (ExplodedViewPopupPageViewModel)BindingContext;
        public ExplodedViewPopupPage()
        {
            InitializeComponent();
            MyWebView.Navigating += MyWebView_Navigating;
        }
        private async void MyWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Other URLs load normally in the web view.
            if (!e.Url.Contains("partloader.html"))
                return;

            e.Cancel = true;
            try
            {
                // The query is split on '&'. With "partloader.html?12345&0", data is
                // ["12345","0"], which leads to ShowArticleCommand("12345").
                var data = e.Url.Split('?')[1].Split('&');
                
                if(data[0] == "search")
                {
                    // The prompt allows up to 5 characters. Cancelling returns null and ends
                    // handling without an alert.
                    var result = await DisplayPromptAsync("Artikel zoeken", "Welk onderdeelnummer wilt u zoeken?", "OK", "Annuleer", null, 5, null);
                    if (result == null)
                        return;

                    data[0] = result;
                }

                // Only a second value of "0" triggers a lookup. Any other value shows the "not in
                // the assortment" alert.
                if(data[1] == "0")
                {
                    if (!await VM.ShowArticleCommand(data[0]))
                        await DisplayAlert("Let op!", $"Onderdeelnummer '{data[0]}' is niet gevonden.", "Sluiten");
                }
                else
                {
                    await DisplayAlert("Let op!", $"Dit onderdeel is niet in het assortiment.", "Sluiten");
                }
            }
            catch { }
        }
    }
}
