namespace PelraNor.Views
{
    public partial class CommunityFaqPage : ContentPage
    {
        public CommunityFaqPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click handler that reads the view model from BindingContext at each click, so it follows
        /// any later context change.
        /// </summary>
        private async void btnClicked(object sender, EventArgs e)
        {
            var vm = (this.BindingContext as ViewModels.CommunityFaqViewModel);
            await vm.RefreshFaqItems();
        }
    }
}
