/*
 * Puts a portrait or landscape information view into the container on each resize, picked by
 * comparing width with height. A child of the matching type is kept rather than rebuilt. The
 * buttons stack stays hidden until the swap is done.
 */
namespace PelraNor.Views;

public partial class BoardVuePage : ContentPage
{
    public BoardVuePage()
    {
        InitializeComponent();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Hidden while the dashboard child is swapped. The container's own visibility stays with
        // its DashBoardIsVisible binding.
        buttonsStack.IsVisible = false;
        // Equal sides count as landscape, so 600 by 600 takes the else branch.
        if (width < height)
        {
            // Only the first child's type is checked, and a mismatch clears every child so that
            // the add below runs.
            if (BoardVueInformationContainer.Children.Count > 0 && BoardVueInformationContainer.Children.FirstOrDefault().GetType() != typeof(BoardVueInformationPortraitView))
            {
                BoardVueInformationContainer.Children.Clear();
            }

            if (BoardVueInformationContainer.Children.Count == 0)
            {
                BoardVueInformationContainer.Children.Add(new BoardVueInformationPortraitView());
            }
        }
        else
        {
            if (BoardVueInformationContainer.Children.Count > 0 && BoardVueInformationContainer.Children.FirstOrDefault().GetType() != typeof(BoardVueInformationLandscapeView))
            {
                BoardVueInformationContainer.Children.Clear();
            }

            if (BoardVueInformationContainer.Children.Count == 0)
            {
                BoardVueInformationContainer.Children.Add(new BoardVueInformationLandscapeView());
            }
        }


        // Shown again after each resize, whatever it was before.
        buttonsStack.IsVisible = true;
    }
}
