/*
 * An expandable group shows a header label, a plus/minus image and a stack that holds item views
 * and nested groups. Setting Items, directly or through a binding, rebuilds one ItemView per item,
 * and tapping a view raises DocumentClicked with that item. Setting SubGroups appends child
 * ExpanderView instances to the same stack. TapGestureRecognizer_Tapped shows or hides the stack
 * and swaps the image to match.
 */
using System.Collections.Generic;

namespace PelraNor.Controls;

public partial class ExpanderView : ContentView
{
	/// <summary>
	/// The second argument is the tapped item object from Items, not its view.
	/// </summary>
	public event EventHandler<object> DocumentClicked;

	private IEnumerable<ExpanderView> _subGroups;

    public ExpanderView()
	{
		InitializeComponent();
		lblHeader.Text = Header;
		
		ExpandImage.Source = Helpers.ImagesCache.PlusForListsImage;
	}

	public ExpanderView(ControlTemplate itemTemplate)
	{
		InitializeComponent();

		ItemTemplate = itemTemplate;
		ExpandImage.Source = Helpers.ImagesCache.PlusForListsImage;
	}

	public string Header
	{
		get { return (string)GetValue(HeaderProperty); }
		set 
		{ 
			SetValue(HeaderProperty, value);
			lblHeader.Text = Header;
		}
	}

	public IEnumerable<object> Items
	{
		get { return (IEnumerable<object>)GetValue(ItemsProperty); }
		set 
		{
			// The views are built when ItemsProperty changes, so a binding builds them too.
			SetValue(ItemsProperty, value); 
		}
	}

	public IEnumerable<ExpanderView> SubGroups
	{
		get { return _subGroups; }
		set 
		{
			_subGroups = value;
			// Each assignment appends the new subgroups without removing earlier ones, and a null
			// value makes the foreach throw.
			PopulateData(_subGroups);
		}
	}

	/// <summary>
	/// This is read only while item views are built, so set it before Items; changing it later
	/// leaves existing views unchanged.
	/// </summary>
	public ControlTemplate ItemTemplate { get; set; }

	public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
		"Items",
		typeof(IEnumerable<object>),
		typeof(ExpanderView),
		propertyChanged: (bindable, oldValue, newValue) => ((ExpanderView)bindable).PopulateData());

	public static readonly BindableProperty HeaderProperty = BindableProperty.Create(
		"Header",
		typeof(string),
		typeof(ExpanderView),
		string.Empty,
		propertyChanged: (bindable, oldValue, newValue) => ((ExpanderView)bindable).lblHeader.Text = (string)newValue);

	
	private void PopulateData()
	{
		// New items replace the item views of earlier ones; subgroups stay.
		foreach (var old in stackItems.Children.OfType<ItemView>().ToList())
			stackItems.Children.Remove(old);
		// A null Items value makes this loop throw.
		foreach (var item in Items)
		{
			var itemView = new ItemView
			{
				CardTitle = item.ToString(),
				ControlTemplate = ItemTemplate
			};

			var tapGestureRecognizer = new TapGestureRecognizer();
			// The lambda captures this iteration's item, so each view reports its own item when
			// tapped.
			tapGestureRecognizer.Tapped +=(s, e) =>
			{
				OnDocumentClicked(item);
			};

			itemView.GestureRecognizers.Add(tapGestureRecognizer);

			stackItems.Children.Add(itemView);
		}
	}
	
	private void PopulateData(IEnumerable<ExpanderView> subGroups)
	{
		foreach (var group in subGroups)
		{
			stackItems.Children.Add(group);
		}
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		stackItems.IsVisible = !stackItems.IsVisible;
		ExpandImage.Source = stackItems.IsVisible ? Helpers.ImagesCache.MinusForListsImage : Helpers.ImagesCache.PlusForListsImage;
	}

	private void OnDocumentClicked(object clickedDoc)
	{
		DocumentClicked?.Invoke(this, clickedDoc);
	}

	public class ItemView : ContentView
    {
        /// <summary>
        /// This receives the item's ToString() text from PopulateData.
        /// </summary>
        public static readonly BindableProperty CardTitleProperty = BindableProperty.Create(
            nameof(CardTitle),
            typeof(string),
			typeof(ItemView),
			string.Empty);

		public string CardTitle
        {
			get => (string)GetValue(CardTitleProperty);
			set => SetValue(CardTitleProperty, value);
		}

		public ImageSource FileImage
        {
			// Every instance returns the same shared cached image.
			get => Helpers.ImagesCache.FileImage; 
        }

	}
}
