/*
 * Builds a square teal prompt that sits in one of nine cells of its parent and asks the user for
 * either a swipe or a tap. The position argument picks the vertical and horizontal alignment and
 * the set of swipe directions allowed from that cell. The constructor then draws one of those
 * directions at random. For type 1 it attaches a swipe recognizer and a label for that direction,
 * and for type 2 it attaches a single-tap recognizer and a "Tap!" label.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;

namespace DorriFen.Driver
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InteractionView : StackLayout
    {
        #region Constructors
        /// <summary>
        /// Direction codes follow the type 1 switch: 1 is up, 2 is down, 3 is right and 4 is left.
        /// </summary>
        int[] gestureDirections;
        int gesture;
        Random rnd = new Random();

        public InteractionView()
        {
            InitializeComponent();
        }

        public InteractionView(int position, int type)
        {
            rnd = new Random();
            InitializeComponent();
            // Scaled through ScaleCS from 80 base units in each dimension.
            HeightRequest = ScaleCS.ScaleHeight(80);
            WidthRequest = ScaleCS.ScaleWidth(80);
            BackgroundColor = Color.Teal;
            Console.WriteLine($"Position: {position} Type:{type}");
            // Positions 1 to 9 run row by row: top, middle and bottom, each from start to end.
            // Each cell lists only directions that point inward; for example, position 1 (top
            // left) gets down and right but never up or left.
            switch (position)
            {
                case 1:
                    this.VerticalOptions = LayoutOptions.Start;
                    this.HorizontalOptions = LayoutOptions.Start;
                    gestureDirections = new int[] { 2, 3 };
                    break;
                case 2:
                    this.VerticalOptions = LayoutOptions.Start;
                    this.HorizontalOptions = LayoutOptions.Center;
                    gestureDirections = new int[] { 2, 3, 4 };
                    break;
                case 3:
                    this.VerticalOptions = LayoutOptions.Start;
                    this.HorizontalOptions = LayoutOptions.End;
                    gestureDirections = new int[] { 2, 4 };
                    break;
                case 4:
                    this.VerticalOptions = LayoutOptions.Center;
                    this.HorizontalOptions = LayoutOptions.Start;
                    gestureDirections = new int[] { 1, 2, 3 };
                    break;
                case 5:
                    this.VerticalOptions = LayoutOptions.Center;
                    this.HorizontalOptions = LayoutOptions.Center;
                    gestureDirections = new int[] { 1, 2, 3, 4 };

                    break;
                case 6:
                    this.VerticalOptions = LayoutOptions.Center;
                    this.HorizontalOptions = LayoutOptions.End;
                    gestureDirections = new int[] { 1, 2, 4 };

                    break;
                case 7:
                    this.VerticalOptions = LayoutOptions.End;
                    this.HorizontalOptions = LayoutOptions.Start;
                    gestureDirections = new int[] { 1, 3 };

                    break;
                case 8:
                    this.VerticalOptions = LayoutOptions.End;
                    this.HorizontalOptions = LayoutOptions.Center;
                    gestureDirections = new int[] { 1, 3, 4 };

                    break;
                case 9:
                    this.VerticalOptions = LayoutOptions.End;
                    this.HorizontalOptions = LayoutOptions.End;
                    gestureDirections = new int[] { 1, 4 };
                    break;
            }

            // The upper bound of Next is exclusive, so every listed entry can be chosen. For
            // position 3 ({2, 4}) the result is down or left with equal chance. A position outside
            // 1 to 9 leaves the array null, and this line then throws.
            gesture = gestureDirections[rnd.Next(0, gestureDirections.Length)];

            Label label = new Label
            {
                TextColor = Color.White,
                FontSize = ScaleCS.ScaleFont(11),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            SwipeGestureRecognizer swipeRecognizer = new SwipeGestureRecognizer();

            // Types other than 1 and 2 add only the label, with no text and no recognizer.
            if (type == 1)
            {
                switch (gesture)
                {

                    // Each case sets the recognizer's direction and the label text together so
                    // that they match.
                    case 1: swipeRecognizer.Direction = SwipeDirection.Up; label.Text = "Swipe Up"; break;
                    case 2: swipeRecognizer.Direction = SwipeDirection.Down; label.Text = "Swipe Down"; break;
                    case 3: swipeRecognizer.Direction = SwipeDirection.Right; label.Text = "Swipe Right"; break;
                    case 4: swipeRecognizer.Direction = SwipeDirection.Left; label.Text = "Swipe Left"; break;
                }
                GestureRecognizers.Add(swipeRecognizer);
            }
            else if (type == 2)
            {
                label.Text = "Tap!";
                // One tap is enough to trigger the recognizer.
                tapRecognizer.NumberOfTapsRequired = 1;
                GestureRecognizers.Add(tapRecognizer);
            }
            Children.Add(label);
        }

        #endregion
    }

}
