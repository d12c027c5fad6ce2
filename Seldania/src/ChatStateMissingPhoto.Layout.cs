/*
 * Builds in code the view's whole visual tree: five tutorial steps and a photo-request body, all
 * hidden at first and placed in the same cell of one Grid inside a ScrollView, so whichever one is
 * made visible fills that space. Steps two to five come from CreateTutorialStep. The first has
 * only a Next button in a single column. Each step gets a Close row from AddCloseButton. Taps and
 * buttons route to the class's HandleTutorialNext, HandleTutorialBack, HandleTutorialClose and
 * HandleEditPhotoClicked handlers, while text comes from Translate and colors, fonts and sizes
 * from Resource.
 */
using System;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    public partial class ChatStateMissingPhoto : BaseContentView
    {
        Grid tutorial1, tutorial2, tutorial3, tutorial4, tutorial5;
        StackLayout body;
        Label lblTitle;

        private void InitializeComponent() {
            Padding = new Thickness(15);

            var steps = new Grid { Padding = new Thickness(15) };

            tutorial1 = new Grid {
                Padding = new Thickness(0),
                RowSpacing = 15,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            tutorial1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tutorial1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tutorial1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var tutorial1Tap = new TapGestureRecognizer();
            tutorial1Tap.Tapped += HandleTutorialNext;
            tutorial1.GestureRecognizers.Add(tutorial1Tap);

            tutorial1.Children.Add(new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Resource<double>("FieldValueFontSize"),
                Text = Translate("Tutorial1")
            }, 0, 0);

            var tutorial1Content = new ContentView { Padding = new Thickness(0) };
            tutorial1Content.SizeChanged += HandleTutorial1SizeChanged;
            tutorial1.Children.Add(tutorial1Content, 0, 1);

            var tutorial1Next = new Button {
                Text = Translate("Next"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Resource<Color>("PrimaryActionColor"),
                TextColor = Color.White
            };
            tutorial1Next.Clicked += HandleTutorialNext;
            tutorial1.Children.Add(tutorial1Next, 0, 2);
            AddCloseButton(tutorial1, 1);
            steps.Children.Add(tutorial1);

            tutorial2 = CreateTutorialStep("Tutorial2", 5, HandleTutorial2SizeChanged);
            steps.Children.Add(tutorial2);
            tutorial3 = CreateTutorialStep("Tutorial3", 15, HandleTutorial3SizeChanged);
            steps.Children.Add(tutorial3);
            tutorial4 = CreateTutorialStep("Tutorial4", 15, HandleTutorial4SizeChanged);
            steps.Children.Add(tutorial4);
            tutorial5 = CreateTutorialStep("Tutorial5", 15, HandleTutorial5SizeChanged);
            steps.Children.Add(tutorial5);

            body = new StackLayout {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Spacing = 15
            };

            lblTitle = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Resource<double>("FieldValueFontSize"),
                TextColor = Resource<Color>("BodyColor")
            };
            body.Children.Add(lblTitle);

            var photo = new Grid { Padding = new Thickness(0) };
            var photoTap = new TapGestureRecognizer();
            photoTap.Tapped += HandleEditPhotoClicked;
            photo.GestureRecognizers.Add(photoTap);
            photo.Children.Add(new CircleImage {
                Aspect = Aspect.AspectFill,
                HeightRequest = 135,
                WidthRequest = 135,
                BorderColor = Resource<Color>("PrimaryActionColor"),
                BorderThickness = 4,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });

            var selectPhoto = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10),
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 85
            };
            selectPhoto.Children.Add(new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 40,
                Text = "\uE145",
                FontFamily = Resource<string>("FontMaterialName"),
                TextColor = Resource<Color>("PrimaryActionColor")
            });
            selectPhoto.Children.Add(new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("SelectPhoto"),
                TextColor = Resource<Color>("PrimaryActionColor"),
                FontSize = Resource<double>("FieldValueFontSize")
            });
            photo.Children.Add(selectPhoto);
            body.Children.Add(photo);

            body.Children.Add(new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("PhotoGuidelines"),
                TextColor = Resource<Color>("BodyColor"),
                FontSize = Resource<double>("FieldValueFontSize")
            });

            var privacy = new StackLayout {
                Padding = new Thickness(15, 0, 0, 0),
                Spacing = 5,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            privacy.Children.Add(new Label {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "\uF023",
                FontSize = Resource<double>("FieldValueFontSize"),
                FontFamily = Resource<string>("FontAwesomeName"),
                TextColor = Resource<Color>("BodyColor")
            });
            privacy.Children.Add(new Label {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate("PhotoIsNotPublic"),
                FontSize = Resource<double>("FieldValueFontSize"),
                TextColor = Resource<Color>("BodyColor")
            });
            body.Children.Add(privacy);
            steps.Children.Add(body);

            Content = new ScrollView { Content = steps };
        }

        /// <summary>
        /// Lays out three rows on two equal columns: the text across both, a star-sized content
        /// area across both, then Back and Next side by side; tapping anywhere on the step also
        /// advances.
        /// </summary>
        private Grid CreateTutorialStep(string textKey, double rowSpacing, EventHandler sizeChanged) {
            var step = new Grid {
                Padding = new Thickness(0),
                RowSpacing = rowSpacing,
                ColumnSpacing = 15,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            step.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            step.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            step.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            step.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            step.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var tap = new TapGestureRecognizer();
            tap.Tapped += HandleTutorialNext;
            step.GestureRecognizers.Add(tap);

            step.Children.Add(new Label {
                FontSize = Resource<double>("FieldValueFontSize"),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate(textKey)
            }, 0, 2, 0, 1);

            var content = new ContentView { Padding = new Thickness(0) };
            // The handler sees the size of the star row, which is the space left after the text
            // and the buttons.
            content.SizeChanged += sizeChanged;
            step.Children.Add(content, 0, 2, 1, 2);

            var back = new Button {
                Text = Translate("Back"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                TextColor = Resource<Color>("SecondaryActionColor")
            };
            back.Clicked += HandleTutorialBack;
            step.Children.Add(back, 0, 2);

            var next = new Button {
                Text = Translate("Next"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Resource<Color>("PrimaryActionColor"),
                BorderColor = Color.Transparent,
                TextColor = Color.White
            };
            next.Clicked += HandleTutorialNext;
            step.Children.Add(next, 1, 2);
            AddCloseButton(step, 2);

            return step;
        }

        /// <summary>
        /// A Close button in a row of its own under the step's buttons: it skips the rest of the
        /// tutorial.
        /// </summary>
        private void AddCloseButton(Grid step, int columns) {
            // The Close button is placed in row 3, so this must run after the step's first three
            // rows exist.
            step.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var close = new Button {
                Text = Translate("Close"),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                TextColor = Resource<Color>("SecondaryActionColor")
            };
            close.Clicked += HandleTutorialClose;
            step.Children.Add(close, 0, columns, 3, 4);
        }

        private static string Translate(string key) {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static T Resource<T>(string key) {
            // The unboxing cast needs the stored value to be exactly T, so a resource stored as an
            // int but read as a double throws.
            return (T)Application.Current.Resources[key];
        }
    }
}
