/*
 * Runs a tutorial carousel of six slides and sets itself as the binding context, so the view reads
 * Slides, Position and ButtonText from it. The next handler advances Position, which refreshes the
 * button label. Reaching the final, empty slide through the carousel sets State.IsFirstRun to
 * false.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Seldania
{
    public partial class HomeStatePanelTutorial : BaseContentView
    {
        private int _position;

        public HomeStatePanelTutorial()
        {
            InitializeComponent();

            // Five slides have text and an image; the sixth is empty and is the end point that
            // HandlePositionSelected checks for.
            Slides = new List<TutorialSlide>
            {
                new TutorialSlide
                {
                    Text = AppResources.Tutorial1,
                    Svg = "res:Images.tutorial1"
                },
                new TutorialSlide
                {
                    Text = AppResources.Tutorial2,
                    Svg = "res:Images.tutorial2"
                },
                new TutorialSlide
                {
                    Text = AppResources.Tutorial3,
                    Svg = "res:Images.tutorial3"
                },
                new TutorialSlide
                {
                    Text = AppResources.Tutorial4,
                    Svg = "res:Images.tutorial4"
                },
                new TutorialSlide
                {
                    Text = AppResources.Tutorial5,
                    Svg = "res:Images.tutorial5"
                },
                new TutorialSlide()
            };

            BindingContext = this;
        }

        public override void OnAppearing(Xamarin.Forms.Page page, bool animated)
        {
            base.OnAppearing(page, animated);

            // Subscribing here and unsubscribing in OnDisappearing stops repeated appearances from
            // stacking handlers.
            _carousel.PositionSelected += HandlePositionSelected;
        }

        public override void OnDisappearing(bool animated)
        {
            base.OnDisappearing(animated);

            _carousel.PositionSelected -= HandlePositionSelected;
        }

        void HandleTutorialNext(object sender, EventArgs e)
        {
            Position++;
        }

        public string ButtonText
        {
            get {
                // With six slides the cutoff is 4: positions 0 to 3 show Next, and positions 4 and
                // 5 show Start.
                if(Position < Slides.Count - 2)
                    return AppResources.Next;
                else
                    return AppResources.Start;
            }
        }

        public List<TutorialSlide> Slides { get; set; }

        public int Position
        {
            get { return _position; }

            set {
                // Values at or past Slides.Count are ignored, so pressing next at position 5
                // leaves it at 5, but the notifications still fire.
                if(value < Slides.Count)
                    _position = value;

                OnPropertyChanged();
                // ButtonText is computed from Position, so it has to be announced again whenever
                // Position is set.
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        void HandlePositionSelected(object sender, int position)
        {
            if(position == Slides.Count - 1)
            {
                State.IsFirstRun = false;
            }
        }

        public class TutorialSlide
        {
            public string Text { get; set; }
            public string Svg { get; set; }
        }
    }
}
