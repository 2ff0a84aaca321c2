/*
 * Builds the page in code: drift readings, a Skia-drawn chart and setting inputs wired to change
 * handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Essentials;

namespace WindZero.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoldsPage : ContentPage
    {
        /// <summary>
        /// The combo boxes take their data from Profiles and Targets on the ProfileTargetInfo set
        /// here as BindingContext.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Wind Value";
            BackgroundColor = Color.White;
            BindingContext = new ProfileTargetInfo();

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Default,
                VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                BackgroundColor = Color.White,
                Orientation = ScrollOrientation.Both
            };

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            ChartHeading = new Label
            {
                Text = "Wind Drift",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(4),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 26
            };
            Grid.SetColumn(ChartHeading, 0);
            Grid.SetRow(ChartHeading, 0);
            Grid.SetColumnSpan(ChartHeading, 3);
            mainGrid.Children.Add(ChartHeading);

            var headingLine = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Start,
                Color = Color.LightGray
            };
            Grid.SetColumn(headingLine, 0);
            Grid.SetRow(headingLine, 1);
            Grid.SetColumnSpan(headingLine, 3);
            mainGrid.Children.Add(headingLine);

            MinAppSpd = new Label
            {
                Text = "0.0",
                TextColor = Color.DarkGreen,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 42
            };
            Grid.SetColumn(MinAppSpd, 0);
            Grid.SetRow(MinAppSpd, 1);
            mainGrid.Children.Add(MinAppSpd);

            AvgFilDrift = new Label
            {
                Text = "0.0",
                TextColor = Color.Navy,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 42
            };
            Grid.SetColumn(AvgFilDrift, 1);
            Grid.SetRow(AvgFilDrift, 1);
            mainGrid.Children.Add(AvgFilDrift);

            MaxAppSpd = new Label
            {
                Text = "0.0",
                TextColor = Color.DarkRed,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 42
            };
            Grid.SetColumn(MaxAppSpd, 2);
            Grid.SetRow(MaxAppSpd, 1);
            mainGrid.Children.Add(MaxAppSpd);

            MinLbl = new Label
            {
                Text = "Min",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = smallSize
            };
            Grid.SetColumn(MinLbl, 0);
            Grid.SetRow(MinLbl, 2);
            mainGrid.Children.Add(MinLbl);

            var currentLabel = new Label
            {
                Text = "Current",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                WidthRequest = 70,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = smallSize
            };
            Grid.SetColumn(currentLabel, 1);
            Grid.SetRow(currentLabel, 2);
            mainGrid.Children.Add(currentLabel);

            MaxLbl = new Label
            {
                Text = "Max",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = smallSize
            };
            Grid.SetColumn(MaxLbl, 2);
            Grid.SetRow(MaxLbl, 2);
            mainGrid.Children.Add(MaxLbl);

            HoldsChrt = new SKCanvasView
            {
                Margin = new Thickness(5),
                WidthRequest = 200,
                HeightRequest = 80,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(HoldsChrt, 0);
            Grid.SetRow(HoldsChrt, 3);
            Grid.SetColumnSpan(HoldsChrt, 3);
            HoldsChrt.PaintSurface += HoldsChrt_PaintSurface;
            mainGrid.Children.Add(HoldsChrt);

            var elevationLabel = new Label
            {
                Text = "Elevation",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(elevationLabel, 0);
            Grid.SetRow(elevationLabel, 4);
            mainGrid.Children.Add(elevationLabel);

            Drop = new Label
            {
                Text = "0.0",
                TextColor = Color.Navy,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 32
            };
            Grid.SetColumn(Drop, 1);
            Grid.SetRow(Drop, 4);
            mainGrid.Children.Add(Drop);

            Units = new Label
            {
                Text = "MOA",
                TextColor = Color.Navy,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 18
            };
            Grid.SetColumn(Units, 2);
            Grid.SetRow(Units, 4);
            mainGrid.Children.Add(Units);

            var velocityLabel = new Label
            {
                Text = "Velocity",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(velocityLabel, 0);
            Grid.SetRow(velocityLabel, 5);
            mainGrid.Children.Add(velocityLabel);

            Velocity = new Label
            {
                Text = "0.0",
                TextColor = Color.Navy,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 32
            };
            Grid.SetColumn(Velocity, 1);
            Grid.SetRow(Velocity, 5);
            mainGrid.Children.Add(Velocity);

            var velocityUnitsLabel = new Label
            {
                Text = "fps",
                TextColor = Color.Navy,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 18
            };
            Grid.SetColumn(velocityUnitsLabel, 2);
            Grid.SetRow(velocityUnitsLabel, 5);
            mainGrid.Children.Add(velocityUnitsLabel);

            var spacerLabel = new Label
            {
                Text = " ",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                HeightRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16
            };
            Grid.SetColumn(spacerLabel, 0);
            Grid.SetRow(spacerLabel, 6);
            mainGrid.Children.Add(spacerLabel);

            var separator = new BoxView
            {
                HeightRequest = 2,
                CornerRadius = new CornerRadius(20),
                Color = Color.SteelBlue
            };
            Grid.SetColumn(separator, 0);
            Grid.SetRow(separator, 7);
            Grid.SetColumnSpan(separator, 3);
            Grid.SetRowSpan(separator, 1);
            mainGrid.Children.Add(separator);

            var settingsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(settingsGrid, 8);
            Grid.SetColumnSpan(settingsGrid, 3);

            var profileLabel = new Label
            {
                Text = "Profile",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(profileLabel, 0);
            Grid.SetRow(profileLabel, 0);
            settingsGrid.Children.Add(profileLabel);

            ProfileComboBox = new SfComboBox
            {
                Margin = new Thickness(5),
                HeightRequest = 50,
                WidthRequest = 70,
                IsEditableMode = false,
                ShowClearButton = false,
                ShowBorder = true,
                TextSize = 24,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(ProfileComboBox, 1);
            Grid.SetRow(ProfileComboBox, 0);
            Grid.SetColumnSpan(ProfileComboBox, 1);
            ProfileComboBox.SetBinding(SfComboBox.DataSourceProperty, "Profiles");
            ProfileComboBox.SelectionChanged += ProfileComboBox_SelectionChanged;
            settingsGrid.Children.Add(ProfileComboBox);

            ProfileName = new Label
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                FontSize = 24,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(ProfileName, 2);
            Grid.SetRow(ProfileName, 0);
            settingsGrid.Children.Add(ProfileName);

            var targetLabel = new Label
            {
                Text = "Target",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(targetLabel, 0);
            Grid.SetRow(targetLabel, 1);
            settingsGrid.Children.Add(targetLabel);

            TargetComboBox = new SfComboBox
            {
                Margin = new Thickness(5),
                HeightRequest = 50,
                WidthRequest = 70,
                IsEditableMode = false,
                ShowClearButton = false,
                ShowBorder = true,
                TextSize = 24,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(TargetComboBox, 1);
            Grid.SetRow(TargetComboBox, 1);
            Grid.SetColumnSpan(TargetComboBox, 1);
            TargetComboBox.SetBinding(SfComboBox.DataSourceProperty, "Targets");
            TargetComboBox.SelectionChanged += TargetComboBox_SelectionChanged;
            settingsGrid.Children.Add(TargetComboBox);

            TargetName = new Label
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                FontSize = 24,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(TargetName, 2);
            Grid.SetRow(TargetName, 1);
            settingsGrid.Children.Add(TargetName);

            LblRange = new Label
            {
                Text = "Range",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(LblRange, 0);
            Grid.SetRow(LblRange, 2);
            settingsGrid.Children.Add(LblRange);

            Range = new SfNumericTextBox
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Value = "1000",
                MaximumNumberDecimalDigits = 0,
                FontSize = 24,
                Margin = new Thickness(1),
                WidthRequest = 80,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(Range, 1);
            Grid.SetRow(Range, 2);
            Range.ValueChanged += Range_ValueChanged;
            settingsGrid.Children.Add(Range);

            var angleLabel = new Label
            {
                Text = "Angle",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(angleLabel, 0);
            Grid.SetRow(angleLabel, 3);
            settingsGrid.Children.Add(angleLabel);

            Angle = new SfNumericTextBox
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Value = "0",
                MaximumNumberDecimalDigits = 0,
                FontSize = 24,
                Margin = new Thickness(1),
                WidthRequest = 80,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(Angle, 1);
            Grid.SetRow(Angle, 3);
            Angle.ValueChanged += Angle_ValueChanged;
            settingsGrid.Children.Add(Angle);

            var inclinationLabel = new Label
            {
                Text = "Inclination",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(inclinationLabel, 0);
            Grid.SetRow(inclinationLabel, 4);
            settingsGrid.Children.Add(inclinationLabel);

            Inclination = new SfNumericTextBox
            {
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Value = "0",
                MaximumNumberDecimalDigits = 0,
                FontSize = 24,
                Margin = new Thickness(1),
                WidthRequest = 80,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(Inclination, 1);
            Grid.SetRow(Inclination, 4);
            Inclination.ValueChanged += Inclination_ValueChanged;
            settingsGrid.Children.Add(Inclination);

            LblDriftUnits = new Label
            {
                Text = "Units",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(LblDriftUnits, 0);
            Grid.SetRow(LblDriftUnits, 5);
            settingsGrid.Children.Add(LblDriftUnits);

            DriftUnits = new Picker
            {
                Title = "Direction Range",
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                FontSize = 24,
                Margin = new Thickness(1),
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(DriftUnits, 1);
            Grid.SetRow(DriftUnits, 5);
            DriftUnits.SelectedIndexChanged += DriftUnits_SelectedIndexChanged;
            DriftUnits.Items.Add("MOA");
            DriftUnits.Items.Add("MIL");
            settingsGrid.Children.Add(DriftUnits);

            var bracketLabel = new Label
            {
                Text = "Bracket",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                FontSize = 24
            };
            Grid.SetColumn(bracketLabel, 0);
            Grid.SetRow(bracketLabel, 6);
            settingsGrid.Children.Add(bracketLabel);

            var secondsLabel = new Label
            {
                Text = "sec",
                TextColor = Color.SteelBlue,
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = smallSize
            };
            Grid.SetColumn(secondsLabel, 2);
            Grid.SetRow(secondsLabel, 6);
            settingsGrid.Children.Add(secondsLabel);

            MaxMin = new Picker
            {
                Title = "Direction Range",
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                FontSize = 24,
                Margin = new Thickness(1),
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(MaxMin, 1);
            Grid.SetRow(MaxMin, 6);
            MaxMin.SelectedIndexChanged += MaxMin_SelectedIndexChanged;
            MaxMin.Items.Add("15");
            MaxMin.Items.Add("30");
            MaxMin.Items.Add("60");
            MaxMin.Items.Add("120");
            settingsGrid.Children.Add(MaxMin);

            mainGrid.Children.Add(settingsGrid);

            scrollView.Content = mainGrid;
            Content = scrollView;
        }
    }
}
