/*
 * Binds the injected view model, then briefly writes and clears the editor's text before setting
 * its opacity to 1.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class AssociationInfoSendEmailPage : ContentPage
{   
	public AssociationInfoSendEmailPage(AssociationInfoSendEmailViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;
		// Not awaited, so the constructor returns while the delays still run.
		CheckEditorWorkWithBuffer();
    }

    private async void CheckEditorWorkWithBuffer()
    {
        await Task.Delay(50);
        OurEditor.Text = "t";
        await Task.Delay(200);
        OurEditor.Text = "";
        OurEditor.Opacity = 1;
    }
}
