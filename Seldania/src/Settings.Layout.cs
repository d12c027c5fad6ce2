/*
 * Builds the settings page in code, binding labels and hidden age pickers to filter properties
 * through page-local converters, and routing taps to handlers or bound commands.
 */
using Xamarin.Forms;

namespace Seldania
{
    public partial class Settings : ContentPage
    {
        Picker pickerAgeMin, pickerAgeMax;

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("AgeConverter", new AgeConverter());
            resources.Add("FilterGenderConverter", new FilterGenderConverter());
            resources.Add("FilterDistanceConverter", new FilterDistanceConverter());
            resources.Add("PositionNameConverter", new PositionNameConverter());

            Title = Translate("Settings");
            BackgroundColor = (Color)StaticResource("PageBackgroundColor");

            var scrollFilters = new ScrollView();
            var stackFields = new StackLayout { Padding = new Thickness(0), Spacing = 0 };

            // Gender of interest
            var stackFilterGender = new StackLayout { Style = (Style)StaticResource("StyleStackField") };
            var tapFilterGender = new TapGestureRecognizer();
            tapFilterGender.Tapped += HandleFilterGenderClicked;
            stackFilterGender.GestureRecognizers.Add(tapFilterGender);

            var stackFilterGenderRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };
            var labelTitleFilterGender = new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = Translate("InterestedIn")
            };
            stackFilterGenderRow.Children.Add(labelTitleFilterGender);
            var labelFilterGender = new Label { Style = (Style)StaticResource("StyleLabelEditable") };
            labelFilterGender.SetBinding(Label.TextProperty, new Binding("FilterGender", converter: (IValueConverter)StaticResource("FilterGenderConverter")));
            stackFilterGenderRow.Children.Add(labelFilterGender);
            stackFilterGender.Children.Add(stackFilterGenderRow);
            stackFields.Children.Add(stackFilterGender);

            stackFields.Children.Add(new BoxView { Style = (Style)StaticResource("StyleSeparatorField") });

            // Age range
            var stackFilterAges = new StackLayout
            {
                Style = (Style)StaticResource("StyleStackField"),
                Orientation = StackOrientation.Horizontal
            };
            stackFilterAges.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = Translate("Ages")
            });

            var stackPickerFilterAgeMin = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = (Color)StaticResource("PageBackgroundColor")
            };
            var tapFilterAgeMin = new TapGestureRecognizer();
            tapFilterAgeMin.Tapped += HandleFilterAgeMinClicked;
            stackPickerFilterAgeMin.GestureRecognizers.Add(tapFilterAgeMin);
            stackPickerFilterAgeMin.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = Translate("From")
            });
            stackPickerFilterAgeMin.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = " "
            });
            var labelValuePickerFilterAgeMin = new Label { Style = (Style)StaticResource("StyleLabelClickable") };
            labelValuePickerFilterAgeMin.SetBinding(Label.TextProperty, "FilterAgeMin");
            stackPickerFilterAgeMin.Children.Add(labelValuePickerFilterAgeMin);
            pickerAgeMin = new Picker { IsVisible = false };
            pickerAgeMin.SetBinding(Picker.SelectedIndexProperty, new Binding("FilterAgeMin", converter: (IValueConverter)StaticResource("AgeConverter")));
            stackPickerFilterAgeMin.Children.Add(pickerAgeMin);
            stackFilterAges.Children.Add(stackPickerFilterAgeMin);

            var stackPickerFilterAgeMax = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = (Color)StaticResource("PageBackgroundColor")
            };
            var tapFilterAgeMax = new TapGestureRecognizer();
            tapFilterAgeMax.Tapped += HandleFilterAgeMaxClicked;
            stackPickerFilterAgeMax.GestureRecognizers.Add(tapFilterAgeMax);
            stackPickerFilterAgeMax.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = " "
            });
            stackPickerFilterAgeMax.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = Translate("To")
            });
            stackPickerFilterAgeMax.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = " "
            });
            var labelValuePickerFilterAgeMax = new Label { Style = (Style)StaticResource("StyleLabelClickable") };
            labelValuePickerFilterAgeMax.SetBinding(Label.TextProperty, "FilterAgeMax");
            stackPickerFilterAgeMax.Children.Add(labelValuePickerFilterAgeMax);
            pickerAgeMax = new Picker { IsVisible = false };
            pickerAgeMax.SetBinding(Picker.SelectedIndexProperty, new Binding("FilterAgeMax", converter: (IValueConverter)StaticResource("AgeConverter")));
            stackPickerFilterAgeMax.Children.Add(pickerAgeMax);
            stackFilterAges.Children.Add(stackPickerFilterAgeMax);
            stackFields.Children.Add(stackFilterAges);

            stackFields.Children.Add(new BoxView { Style = (Style)StaticResource("StyleSeparatorField") });

            // Distance and location
            var stackFilterDistance = new StackLayout { Style = (Style)StaticResource("StyleStackField") };
            var stackFilterDistanceRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };
            var tapFilterDistanceRow = new TapGestureRecognizer();
            tapFilterDistanceRow.Tapped += HandleFilterDistanceClicked;
            stackFilterDistanceRow.GestureRecognizers.Add(tapFilterDistanceRow);
            stackFilterDistanceRow.Children.Add(new Label
            {
                Style = (Style)StaticResource("StyleLabelField"),
                Text = Translate("Distance")
            });
            var labelFilterDistance = new Label { Style = (Style)StaticResource("StyleLabelEditable") };
            labelFilterDistance.SetBinding(Label.TextProperty, new Binding("FilterDistanceKm", converter: (IValueConverter)StaticResource("FilterDistanceConverter")));
            stackFilterDistanceRow.Children.Add(labelFilterDistance);
            stackFilterDistance.Children.Add(stackFilterDistanceRow);

            var gridFilterDistance = new Grid { Style = (Style)StaticResource("StyleGridField") };
            gridFilterDistance.SetBinding(VisualElement.IsVisibleProperty, "IsDistanceSet");
            gridFilterDistance.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridFilterDistance.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var tapGestureFilterDistance = new TapGestureRecognizer();
            tapGestureFilterDistance.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshLocationCommand");
            gridFilterDistance.GestureRecognizers.Add(tapGestureFilterDistance);

            var labelPositionName = new Label
            {
                Style = (Style)StaticResource("StyleLabelFieldLegend"),
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(labelPositionName, 0);
            labelPositionName.SetBinding(Label.TextProperty, new Binding("PositionName", converter: (IValueConverter)StaticResource("PositionNameConverter")));
            gridFilterDistance.Children.Add(labelPositionName);

            var labelRefreshLocation = new Label
            {
                Style = (Style)StaticResource("StyleIconClickable"),
                Text = "\uf021"
            };
            Grid.SetColumn(labelRefreshLocation, 1);
            gridFilterDistance.Children.Add(labelRefreshLocation);
            stackFilterDistance.Children.Add(gridFilterDistance);
            stackFields.Children.Add(stackFilterDistance);

            stackFields.Children.Add(new BoxView { Style = (Style)StaticResource("StyleSeparatorField") });

            stackFields.Children.Add(new ContentView { VerticalOptions = LayoutOptions.EndAndExpand });

            // Logout
            var contentButtonLogout = new ContentView
            {
                Padding = (Thickness)StaticResource("FieldPadding"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var frameButtonLogout = new Frame
            {
                OutlineColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false
            };
            frameButtonLogout.Padding = new OnPlatform<Thickness>
            {
                iOS = new Thickness(10),
                Android = new Thickness(8)
            };
            var labelButtonLogout = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = (double)StaticResource("FieldValueFontSize"),
                Text = Translate("Logout"),
                TextColor = (Color)StaticResource("SecondaryActionColor")
            };
            var tapLogout = new TapGestureRecognizer();
            tapLogout.SetBinding(TapGestureRecognizer.CommandProperty, "LogoutCommand");
            labelButtonLogout.GestureRecognizers.Add(tapLogout);
            frameButtonLogout.Content = labelButtonLogout;
            contentButtonLogout.Content = frameButtonLogout;
            stackFields.Children.Add(contentButtonLogout);

            // Delete account
            var contentButtonDelete = new ContentView
            {
                VerticalOptions = LayoutOptions.End,
                Padding = (Thickness)StaticResource("FieldPadding")
            };
            var labelButtonDelete = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)StaticResource("SecondaryActionColor"),
                FontSize = (double)StaticResource("FieldValueFontSize"),
                Text = Translate("DeleteAccount")
            };
            var tapDelete = new TapGestureRecognizer();
            tapDelete.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteMyUserCommand");
            labelButtonDelete.GestureRecognizers.Add(tapDelete);
            contentButtonDelete.Content = labelButtonDelete;
            stackFields.Children.Add(contentButtonDelete);

            // Terms and privacy policy
            var stackButtonLegals = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Padding = (Thickness)StaticResource("FieldPadding")
            };
            var stackButtonLegalsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var contentButtonLegalsTerms = new ContentView { HorizontalOptions = LayoutOptions.Start };
            var tapTerms = new TapGestureRecognizer();
            tapTerms.Tapped += HandleTermsClicked;
            contentButtonLegalsTerms.GestureRecognizers.Add(tapTerms);
            contentButtonLegalsTerms.Content = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = (Color)StaticResource("SecondaryActionColor"),
                FontSize = (double)StaticResource("FieldValueFontSize"),
                Text = Translate("Terms")
            };
            stackButtonLegalsRow.Children.Add(contentButtonLegalsTerms);

            var contentButtonLegalsPrivacy = new ContentView { HorizontalOptions = LayoutOptions.EndAndExpand };
            var tapPrivacy = new TapGestureRecognizer();
            tapPrivacy.Tapped += HandlePrivacyClicked;
            contentButtonLegalsPrivacy.GestureRecognizers.Add(tapPrivacy);
            contentButtonLegalsPrivacy.Content = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = (Color)StaticResource("SecondaryActionColor"),
                FontSize = (double)StaticResource("FieldValueFontSize"),
                Text = Translate("PrivacyPolicy")
            };
            stackButtonLegalsRow.Children.Add(contentButtonLegalsPrivacy);

            stackButtonLegals.Children.Add(stackButtonLegalsRow);
            stackFields.Children.Add(stackButtonLegals);

            scrollFilters.Content = stackFields;
            Content = scrollFilters;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private object StaticResource(string key)
        {
            object value;
            // Page resources are checked first, then the application's dictionary.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
