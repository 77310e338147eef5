// PayPage.xaml.cs and ARBalanceAndPrepaidsPage.xaml.cs name their view models without a using.
global using PelraNor.ViewModels;
