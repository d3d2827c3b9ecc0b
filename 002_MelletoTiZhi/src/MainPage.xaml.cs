/*
 * Drives one test flow on a single page by switching between three grids (start, ask and result)
 * and delegating the logic to the shared MainViewModel. Starting checks the name and gender, calls
 * StartTest and then AskNext. Each answer button records a pick and calls AskNext, and a true
 * result switches to the result grid. Taps in the finished and unfinished lists jump straight to a
 * stored result or resume a test. Detail text is shown in a reused popup that the back key closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Melleto.TiZhi.Models;
using Microsoft.Phone.Controls;
using Melleto.TiZhi.Common;
using System.ComponentModel;
using Melleto.TiZhi.Language;

namespace Melleto.TiZhi
{
    public partial class MainPage : PhoneApplicationPage
    {
        private MainViewModel vm;
        /// <summary>
        /// One Popup is reused; ShowPopup replaces its child on every call.
        /// </summary>
        private Popup pop = new Popup();

        public MainPage()
        {
            InitializeComponent();
            this.vm = App.MainViewModel;
            this.DataContext = vm;
            this.startGrid.Visibility = Visibility.Visible;
            this.askGrid.Visibility = Visibility.Collapsed;
            this.resultGrid.Visibility = Visibility.Collapsed;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        // Load data for the ViewModel Items
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // App's Activated handler may already have loaded the data, so the flag check avoids
            // loading twice.
            if (!vm.IsDataLoaded)
            {
                vm.LoadData();
            }
        }

        private void startTest_Click(object sender, RoutedEventArgs e)
        {
            var uname = this.tbUser.Text;
            // IsChecked is nullable, and null counts as unchecked.
            var isMale = this.cbMale.IsChecked ?? false;
            var isFemale = this.cbFemale.IsChecked ?? false;
            if (string.IsNullOrEmpty(uname))
            {
                AlertHelper.Alert("请输入姓名", 2000, null);
                return;
            }
            if (!(isMale || isFemale))
            {
                AlertHelper.Alert("请选择性别", 2000, null);
                return;
            }
            // The female check runs last, so when both boxes are checked the gender is 2; male
            // only gives 1 and female only gives 2.
            var gender = 0;
            if (isMale)
                gender = 1;
            if (isFemale)
                gender = 2;

            // StartTest comes before AskNext so the first question belongs to the new test.
            vm.StartTest(uname, gender);
            this.startGrid.Visibility = Visibility.Collapsed;
            this.askGrid.Visibility = Visibility.Visible;
            vm.AskNext();
        }

        private void btnClick_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The answer index comes from the button name, so "btnClick3" gives 3; a name without
            // a numeric suffix makes int.Parse throw.
            var index = int.Parse(btn.Name.Replace("btnClick", string.Empty));
            vm.AddPick(index);
            // AskNext returns true when there is no further question, and the page then switches
            // to the result grid before asking the view model for the result.
            var isresult = vm.AskNext();
            if (isresult)
            {
                this.askGrid.Visibility = Visibility.Collapsed;
                this.resultGrid.Visibility = Visibility.Visible;
                vm.ViewResult();
            }
        }

        private void btnStartNew_Click(object sender, RoutedEventArgs e)
        {
            // Only the form and the grids are reset here; the view model is not touched.
            this.tbUser.Text = string.Empty;
            this.cbMale.IsChecked = false;
            this.cbFemale.IsChecked = false;
            this.startGrid.Visibility = Visibility.Visible;
            this.askGrid.Visibility = Visibility.Collapsed;
            this.resultGrid.Visibility = Visibility.Collapsed;
        }

        private void FinishList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The SelectedIndex reset at the end raises SelectionChanged again with -1, and this
            // guard ignores that call; the reset also lets the same item be tapped again.
            if (this.FinishList.SelectedIndex != -1)
            {
                // The pivot returns to its first item, where the grids are shown.
                this.MainPivot.SelectedIndex = 0;
                var selected = this.FinishList.SelectedItem as TestModel;
                this.startGrid.Visibility = Visibility.Collapsed;
                this.askGrid.Visibility = Visibility.Collapsed;
                this.resultGrid.Visibility = Visibility.Visible;
                vm.ViewResult(selected.Id);
                this.FinishList.SelectedIndex = -1;
            }
        }

        private void UnFinishList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.UnFinishList.SelectedIndex != -1)
            {
                this.MainPivot.SelectedIndex = 0;
                var selected = this.UnFinishList.SelectedItem as TestModel;
                this.startGrid.Visibility = Visibility.Collapsed;
                this.askGrid.Visibility = Visibility.Visible;
                this.resultGrid.Visibility = Visibility.Collapsed;
                // StartOld resumes the stored test by its Id and shows the ask grid.
                vm.StartOld(selected.Id);
                this.UnFinishList.SelectedIndex = -1;
            }
        }

        private void btnHealth_Click(object sender, RoutedEventArgs e)
        {
            // The popup title is the main type's name followed by the localized button label.
            ShowPopup(this.vm.MainType.Name + LangResource.btnHealth,
               this.vm.MainType.Health, LangResource.tipHealth);
        }

        private void btnFeature_Click(object sender, RoutedEventArgs e)
        {
            ShowPopup(this.vm.MainType.Name + LangResource.btnFeature,
              this.vm.MainType.Feature, LangResource.tipFeature);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // While the popup is open, Back only closes it and cancels the page's back navigation.
            if (pop.IsOpen)
            {
                pop.IsOpen = false;
                e.Cancel = true;
                return;
            }
            base.OnBackKeyPress(e);
        }

        private void ShowPopup(string title, string msg, string tip)
        {
            // The border's size is fixed to the root's current size minus margins; on a 480×800
            // root that gives 460×740, placed at the 10/50 offsets set below.
            var bgBrd = new Border()
            {
                Background = LayoutRoot.Background,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(3),
                MinWidth = LayoutRoot.ActualWidth - 20,
                MinHeight = LayoutRoot.ActualHeight - 60,
                MaxWidth = LayoutRoot.ActualWidth - 20,
                MaxHeight = LayoutRoot.ActualHeight - 60
            };
            var panel = new StackPanel()
            {
                Margin = new Thickness(12, 12, 12, 12)
            };
            panel.Children.Add(new TextBlock() { FontSize = 36, Text = title, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 12) });
            // The scroll area gets the root height minus 250 to leave room for the title and tip;
            // an 800-pixel root gives 550.
            var height = LayoutRoot.ActualHeight - 250;
            
                var sp = new ScrollViewer()
                {
                    Content = new TextBlock() { FontSize = 20, Text = msg.Replace(" ", string.Empty), TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap },
                    VerticalAlignment = VerticalAlignment.Top,
                    MinHeight = height,
                    MaxHeight = height,
                    Margin = new Thickness(0, 0, 0, 12),
                    Padding = new Thickness(0)
                };
                panel.Children.Add(sp);
            
            // The tip uses the phone's accent brush from the application resources.
            panel.Children.Add(new TextBlock() { FontSize = 22, Text = tip, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Left, Foreground = Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush, Margin = new Thickness(0, 0, 0, 12) });

            bgBrd.Child = panel;
            pop.Child = bgBrd;
            pop.VerticalOffset = 50;
            pop.HorizontalOffset = 10;
            pop.IsOpen = true;
        }
    }
}
