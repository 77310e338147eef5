/*
 * Builds the association contacts section in code: each time the view model reports a new
 * ContactsList, the contact stack is emptied and refilled with a bold header row per group,
 * followed by one row per item. Phone and manager-mail items get a bold label with a 26-unit icon,
 * and any other type gets an accent-colored, tail-truncated label. Every row carries a tap gesture
 * that hands its item back to the view model's ContactSelect, so the view model decides what a tap
 * does.
 */
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class AssociationInfoPage : ContentPage
{
    /// <summary>
    /// Kept so the change handler and the tap handlers can reach ContactsList and ContactSelect; it
    /// stays null when the binding context is some other type.
    /// </summary>
    AssociationInfoViewModel viewModel;

    public AssociationInfoPage()
    {
        InitializeComponent();

        // Read after InitializeComponent; the as-cast gives null for any other type, and then
        // nothing is subscribed and the stack is never filled.
        viewModel = this.BindingContext as AssociationInfoViewModel;
        if(viewModel is not null)
        {
            viewModel.PropertyChanged += (s, e) =>
            {
                // Only ContactsList changes rebuild the rows; other property notifications are
                // ignored.
                if(e.PropertyName == nameof(AssociationInfoViewModel.ContactsList))
                {
                    FillContactStack();
                }
            };
        }
    }

    private void FillContactStack()
    {
        // Cleared first so a rebuild replaces rather than appends, and two notifications in a row
        // still leave one copy of each group.
        this.contactStack.Children.Clear();
        if(viewModel.ContactsList is not null)
        {
            foreach(AssociationInfoViewModel.AssociationInfoGroup group in viewModel.ContactsList)
            {
                var headerStack = new StackLayout 
                { 
                    HorizontalOptions = LayoutOptions.Fill,
                    Spacing = 0,
                    Padding = new Thickness(25, 3, 0, 0),
                };
                // A dynamic resource, so the header background follows later changes to that
                // resource entry instead of keeping a value copied once.
                headerStack.SetDynamicResource(StackLayout.BackgroundColorProperty, "SectionGrayHeaderBackgroundColor");
                headerStack.Children.Add(new Label
                {
                    Text = group.GroupName,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                });
                this.contactStack.Children.Add(headerStack);

                foreach (AssociationInfoViewModel.AssociationInfoItemPresenter item in group)
                {
                    var itemStackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0)
                    };

                    // Phone and ManagerMail rows differ only in the icon: text indented 50, image
                    // placed 10 to its right.
                    if(item.Type == AssociationInfoTypes.Phone)
                    {
                        itemStackLayout.Children.Add(new Label
                        {
                            Text = item.Data,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(50, 0, 0, 0),
                            FontAttributes = FontAttributes.Bold,
                        });
                        itemStackLayout.Children.Add(new Image
                        {
                            Source = ImagesCache.PhoneImage,
                            HeightRequest = 26,
                            WidthRequest = 26,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0, 0, 0),
                        });
                    }
                    else if(item.Type == AssociationInfoTypes.ManagerMail)
                    {
                        itemStackLayout.Children.Add(new Label
                        {
                            Text = item.Data,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(50, 0, 0, 0),
                            FontAttributes = FontAttributes.Bold,
                        });
                        itemStackLayout.Children.Add(new Image 
                        { 
                            Source = ImagesCache.MailImage,
                            HeightRequest = 26,
                            WidthRequest = 26,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(10, 0, 0, 0),
                        });
                    }
                    else
                    {
                        // Tail truncation keeps a long value on one line ending in an ellipsis,
                        // and the color tracks the AccentTextColor resource.
                        var dataLabel = new Label 
                        { 
                            Text = item.Data, 
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(50, 0, 0, 0),
                            LineBreakMode = LineBreakMode.TailTruncation,
                        };
                        dataLabel.SetDynamicResource(Label.TextColorProperty, "AccentTextColor");
                        itemStackLayout.Children.Add(dataLabel);
                    }

                    var gesture = new TapGestureRecognizer();
                    // The foreach variable is fresh on each iteration, so each row's handler
                    // passes its own item, not the group's last one.
                    gesture.Tapped += (s, e) =>
                    {
                        this.viewModel.ContactSelect(item);
                    };
                    // Attached to the whole row, so a tap on the text, the icon or the gap between
                    // them all count.
                    itemStackLayout.GestureRecognizers.Add(gesture);

                    this.contactStack.Children.Add(itemStackLayout);
                }
            }
        }
    }


    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
    }
}
