/*
 * Loads the portrait information layout and, whenever the data block is resized, passes its width
 * minus 10 to the bound board view model.
 */
using PelraNor.ViewModels;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

// To learn more about using XAML, see https://learn.microsoft.com/dotnet/maui/xaml/
namespace PelraNor.Views;

public partial class BoardVueInformationPortraitView
{
    public BoardVueInformationPortraitView()
    {
        InitializeComponent();
    }

    private void DataBlock_SizeChanged(object sender, System.EventArgs e)
    {
        // Throws unless the binding context is a BoardVueViewModel.
        var vm = (BoardVueViewModel)BindingContext;
        // For example, a stack 300 wide gives a size of 290.
        vm.BoardVueDataBlockSize = DataBlockStack.Width - 10;
    }
}
