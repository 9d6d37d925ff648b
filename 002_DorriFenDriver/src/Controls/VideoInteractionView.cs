/*
 * Shows a small icon overlay at a random place in its parent grid and waits for the gesture it
 * asks for, then raises InteractionCompleted and removes itself. Set() runs each round: it clears
 * the previous round through StopInteraction, reads the device orientation, picks a random
 * Position and alignment, then a random gesture. Orientation changes only resize the icon and
 * margins. StopInteraction detaches the view and drops every InteractionCompleted subscriber,
 * gesture handler and the orientation delegate, so listeners must subscribe again after each
 * Set().
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.DeviceOrientation.Abstractions;
using Xamarin.Forms;

namespace DorriFen.Driver.Controls
{
    public class  VideoInteractionView : Grid
    {
        Random randomGenerator;
        /// <summary>
        /// Placement chosen in Set(): 0 spans rows 0–1 at the top, 1 sits alone in row 1 at a
        /// corner, and 2 spans rows 1–2 at the bottom. The margin logic and OnParentSet both read
        /// it.
        /// </summary>
        int Position;
        /// <summary>
        /// A public delegate field rather than an event, so StopInteraction can pass it by ref and
        /// strip every subscriber.
        /// </summary>
        public EventHandler InteractionCompleted;
        /// <summary>
        /// Holds the name of the gesture chosen for the current round; AddGestureViews sets it.
        /// </summary>
        public static readonly BindableProperty GestureTypeProperty = BindableProperty.Create("GestureType", typeof(string), typeof(VideoInteractionView), "");
        SwipeDirection direction;
        /// <summary>
        /// Only Landscape or Portrait is stored; Set() folds both landscape readings into
        /// Landscape.
        /// </summary>
        DeviceOrientations Orientation;
        double swipeHorizontalMax, swipeVerticalMax;
        int imageUpRotation, imageDownRotation, imageLeftRotation, imageRightRotation;
        /// <summary>
        /// Taps still needed in the counted-tap mode; the number is shown in tapNumberLabel and
        /// counted down to zero.
        /// </summary>
        int numberOfTapExist;
        Image interactionImage;
        Label tapNumberLabel;


        public string GestureType
        {
            set
            {
                SetValue(GestureTypeProperty, value);
            }
            get
            {
                return (string)GetValue(GestureTypeProperty);
            }
        }

        /// <summary>
        /// Side margins, recomputed on each read from Orientation. Landscape uses the larger scaled
        /// inset, 80.33 against 42.
        /// </summary>
        Thickness horizontalMargin => Orientation != DeviceOrientations.Portrait ? new Thickness(ScaleCS.ScaleWidth(80.33), 0) :
                                                                                  new Thickness(ScaleCS.ScaleWidth(42), 0);
        Thickness verticalMargin => Orientation != DeviceOrientations.Portrait ? new Thickness(0, ScaleCS.ScaleWidth(70.67)) :
                                                                                 new Thickness(0, ScaleCS.ScaleHeight(44));

        /// <summary>
        /// Builds the icon and the tap-count label, adds both as children and calls Set(), so a new
        /// view already has a placement and a gesture. Handlers for InteractionCompleted must be
        /// attached after construction.
        /// </summary>
        public VideoInteractionView()
        {
            randomGenerator = new Random();
            Orientation = DeviceOrientations.Portrait;
            swipeHorizontalMax = ScaleCS.ScaleWidth(42);
            swipeVerticalMax = ScaleCS.ScaleHeight(42);
            imageUpRotation = -90;
            imageDownRotation = 90;
            imageLeftRotation = 180;
            // InputTransparent lets taps on the icon reach the grid's own gesture recognizers.
            interactionImage = new Image
            {
                InputTransparent = true,
                HeightRequest = ScaleCS.ScaleHeight(37),
                WidthRequest = ScaleCS.ScaleWidth(35),
                Margin = new Thickness(ScaleCS.ScaleWidth(4), ScaleCS.ScaleHeight(4)),
                Aspect = Aspect.AspectFit

            };
            tapNumberLabel = new Label
            {
                FontFamily = Constants.OPENSANS_BOLD,
                FontSize = ScaleCS.ScaleFont(14),
                Margin = new Thickness(0, 0, 0, ScaleCS.ScaleHeight(2)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                IsVisible = false
            };
            Children.Add(interactionImage);
            Children.Add(tapNumberLabel);
            this.Set();
        }
        public void Set()
        {
            // Runs first so the recognizers and handlers of any previous round are cleared before
            // new ones are added.
            this.StopInteraction();
            App.Log(string.Format("CURRENT ORIENTATION : {0}", App.deviceOrientation.GetCurrentOrientation()));
            // Both landscape variants map to Landscape; any other reading maps to Portrait.
            Orientation = App.deviceOrientation.GetCurrentOrientation() == DeviceOrientations.LandscapeFlipped ||
                          App.deviceOrientation.GetCurrentOrientation() == DeviceOrientations.Landscape ? DeviceOrientations.Landscape : DeviceOrientations.Portrait;
            App.deviceOrientation.SetOrientationChangedDelegate(HandleOrientationChangedEventHandler);
            Margin = new Thickness(0);
            GestureRecognizers.Clear();
            // Resets rotation and translation left over from a previous round. imageRightRotation
            // is never assigned, so this sets the rotation to 0.
            interactionImage.Rotation = imageRightRotation;
            interactionImage.TranslationX = interactionImage.TranslationY = 0;
            // Next(0, 3) yields 0, 1 or 2, one for each case below.
            Position = randomGenerator.Next(0, 3);
            switch (Position)
            {
                case 0:
                    SetRow(this, 0);
                    SetRowSpan(this, 2);
                    break;
                case 1:
                    SetRow(this, 1);
                    SetRowSpan(this, 1);
                    Margin = verticalMargin;
                    break;
                case 2:
                    SetRow(this, 1);
                    SetRowSpan(this, 2);
                    break;
            }
            // Runs after the switch because it overwrites Margin based on Position, so the margin
            // set for case 1 above is replaced by the one for the current orientation.
            this.SetUpViewBaseOnOrientation();

            if (Position == 1)
            {
                // Each axis is picked on its own, which gives one of the four corners of row 1.
                VerticalOptions = randomGenerator.Next(0, 2) == 0 ? LayoutOptions.Start : LayoutOptions.End;
                HorizontalOptions = randomGenerator.Next(0, 2) == 0 ? LayoutOptions.Start : LayoutOptions.End;
                AddGestureViews();
            }
            else
            {
                VerticalOptions = Position == 0 ? LayoutOptions.Start : LayoutOptions.End;
                // Three-way pick: 0 gives Start, 1 gives Center in portrait but Start in
                // landscape, and 2 gives End. In landscape, Start is therefore twice as likely as
                // End.
                switch (randomGenerator.Next(0, 3))
                {
                    case 0:
                        HorizontalOptions = LayoutOptions.Start; break;
                    case 1:
                        HorizontalOptions = Orientation == DeviceOrientations.Portrait ? LayoutOptions.Center : LayoutOptions.Start; break;
                    default:
                        HorizontalOptions = LayoutOptions.End; break;
                }
                AddGestureViews();
            }
        }
        /// <summary>
        /// Registered by Set(). It resizes the view for the new orientation without choosing a new
        /// position or gesture; values other than the four listed leave the layout unchanged.
        /// </summary>
        public void HandleOrientationChangedEventHandler(object sender, OrientationChangedEventArgs e)
        {
            switch (e.Orientation)
            {
                case DeviceOrientations.Landscape:
                case DeviceOrientations.LandscapeFlipped:
                    this.Orientation = DeviceOrientations.Landscape;
                    this.SetUpViewBaseOnOrientation();
                    break;
                case DeviceOrientations.Portrait:
                case DeviceOrientations.PortraitFlipped:
                    this.Orientation = DeviceOrientations.Portrait;
                    this.SetUpViewBaseOnOrientation();
                    break;
            }
        }
        void SetUpViewBaseOnOrientation()
        {
            switch (this.Orientation)
            {
                case DeviceOrientations.Landscape:
                    interactionImage.WidthRequest = ScaleCS.ScaleWidth(37.6);
                    interactionImage.HeightRequest = ScaleCS.ScaleHeight(57);
                    interactionImage.Margin = new Thickness(ScaleCS.ScaleWidth(5.3), ScaleCS.ScaleHeight(14), ScaleCS.ScaleWidth(5.3), ScaleCS.ScaleHeight(14));
                    // In landscape, Position 2 gets no margin, Position 1 the vertical inset and
                    // Position 0 the side inset.
                    this.Margin = Position == 1 ? this.verticalMargin : Position == 2 ? new Thickness(0) : this.horizontalMargin;
                    break;
                case DeviceOrientations.Portrait:

                    interactionImage.WidthRequest = ScaleCS.ScaleWidth(35);
                    interactionImage.HeightRequest = ScaleCS.ScaleHeight(37);
                    interactionImage.Margin = new Thickness(ScaleCS.ScaleWidth(4), ScaleCS.ScaleHeight(4), ScaleCS.ScaleWidth(4), ScaleCS.ScaleHeight(4));
                    this.Margin = Position == 1 ? this.verticalMargin : this.horizontalMargin;
                    break;
            }
        }
        /// <summary>
        /// Reapplies the row for Position whenever the parent changes, including on removal; for
        /// Position 1 the existing row span is kept.
        /// </summary>
        protected override void OnParentSet()
        {
            switch (Position)
            {
                case 0:
                    SetRow(this, 0);
                    SetRowSpan(this, 2);
                    break;
                case 1:
                    SetRow(this, 1);
                    break;
                case 2:
                    SetRow(this, 1);
                    SetRowSpan(this, 2);
                    break;
            }
            base.OnParentSet();
        }
        /// <summary>
        /// Removes every delegate from the caller's field, which is passed by reference.
        /// </summary>
        void RemoveSubcribs(ref EventHandler action)
        {
            if (action != null)
            {
                // The invocation list is an array taken before any removal, so subtracting inside
                // the loop is allowed. Because the field is passed by ref, the removal reaches the
                // field itself.
                foreach (var d in action?.GetInvocationList())
                {
                    action -= (EventHandler)d;
                }
            }
        }
        void AddGestureViews()
        {
            var index = randomGenerator.Next(0, 2);
            switch (index)
            {

                case 0:
                    {
                        // Completes on a single tap through Tapped_Tapped.
                        GestureType = "Tap";
                        tapNumberLabel.IsVisible = false;
                        interactionImage.Source = "TapButtonIcon";
                        var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        tapGesture.Tapped += Tapped_Tapped;
                        GestureRecognizers.Add(tapGesture);
                        break;
                    }
                case 1:
                    {
                        // Starts the countdown at 2 and shows it, so the user sees how many taps
                        // remain; each tap reaches DoubleTapped_Tapped.
                        numberOfTapExist = 2;
                        tapNumberLabel.IsVisible = true;
                        tapNumberLabel.Text = numberOfTapExist.ToString();
                        GestureType = "Tap";
                        interactionImage.Source = "TapButtonIcon";
                        var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        tapGesture.Tapped += DoubleTapped_Tapped;
                        GestureRecognizers.Add(tapGesture);
                        break;

                    }
                default:
                    {
                        tapNumberLabel.IsVisible = false;
                        GestureType = "Swipe";
                        interactionImage.Source = "SwipeArrowRightIcon";
                        direction = SwipeDirection.Right;
                        var swipeGestureIndex = randomGenerator.Next(0, 2);
                        if (Position == 1)
                        {
                            direction = swipeGestureIndex == 0 ? SwipeDirection.Up : SwipeDirection.Down;
                            interactionImage.Rotation = swipeGestureIndex == 0 ? imageUpRotation : imageDownRotation;
                        }
                        else
                        {
                            direction = swipeGestureIndex == 0 ? SwipeDirection.Right : SwipeDirection.Left;
                            interactionImage.Rotation = swipeGestureIndex == 0 ? imageRightRotation : imageLeftRotation;
                        }
                        var swipeGestureRegonizer = new PanGestureRecognizer();
                        swipeGestureRegonizer.PanUpdated += PanGesture_PanUpdated;
                        GestureRecognizers.Add(swipeGestureRegonizer);
                        break;
                    }
            }
        }

        void Tapped_Tapped(object sender, EventArgs e)
        {
            TriggerCompletion();
        }
        /// <summary>
        /// Each tap lowers the count. Going from 2 to 1 updates the label; going from 1 to 0 hides
        /// the label, waits 150 ms and completes.
        /// </summary>
        async void DoubleTapped_Tapped(object sender, EventArgs e)
        {
            tapNumberLabel.Text = (--numberOfTapExist).ToString();
            if (numberOfTapExist == 0)
            {

                tapNumberLabel.IsVisible = false;
                await Task.Delay(150);
                TriggerCompletion();
            }

        }

        /// <summary>
        /// Listeners are invoked before StopInteraction because stopping removes every subscriber;
        /// the event args are null.
        /// </summary>
        void TriggerCompletion()
        {
            InteractionCompleted?.Invoke(this, null);
            this.StopInteraction();
        }

        async void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    App.Log(string.Format("SWIPE {0} , {1}", e.TotalX, e.TotalY));
                    await interactionImage.TranslateTo((direction == SwipeDirection.Right || direction == SwipeDirection.Left) ? e.TotalX : 0,
                                                                               (direction == SwipeDirection.Up || direction == SwipeDirection.Down) ? e.TotalY : 0,
                                                                               250, Easing.Linear);
                    if ((direction == SwipeDirection.Down && e.TotalY >= swipeVerticalMax) ||
                        (direction == SwipeDirection.Up && e.TotalY <= swipeVerticalMax * -1) ||
                        (direction == SwipeDirection.Left && e.TotalX <= swipeHorizontalMax * -1) ||
                        (direction == SwipeDirection.Right && e.TotalX >= swipeHorizontalMax))
                    {
                        await Task.Delay(150);
                        TriggerCompletion();

                    }
                    break;

                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    if (!(direction == SwipeDirection.Down && e.TotalY >= swipeVerticalMax) &&
                        !(direction == SwipeDirection.Up && e.TotalY <= swipeVerticalMax * -1) &&
                        !(direction == SwipeDirection.Left && e.TotalX <= swipeHorizontalMax * -1) &&
                        !(direction == SwipeDirection.Right && e.TotalX >= swipeHorizontalMax))
                    {
                        await interactionImage.TranslateTo(0, 0, 50, Easing.Linear);
                    }
                    break;
            }

        }

        /// <summary>
        /// Called from Set() and after completion. The view detaches itself from its parent layout
        /// when it has one, and then drops its subscribers, gestures and orientation delegate.
        /// </summary>
        public void StopInteraction()
        {
            if (Parent != null)
                (Parent as Layout<View>).Children.Remove(this);
            this.RemoveSubcribs(ref InteractionCompleted);
            this.RemoveGestures();
            App.deviceOrientation.RemoveOrientationChangedDelegate(this.HandleOrientationChangedEventHandler);
        }
        /// <summary>
        /// Both tap handlers are removed from every tap recognizer because either one may be
        /// attached; subtracting a handler that was never added has no effect. Clear then drops the
        /// recognizers themselves.
        /// </summary>
        void RemoveGestures()
        {
            if (GestureRecognizers.Any())
            {
                foreach (var gesture in GestureRecognizers)
                {
                    switch (gesture)
                    {
                        case TapGestureRecognizer tapGesture:
                            tapGesture.Tapped -= Tapped_Tapped;
                            tapGesture.Tapped -= DoubleTapped_Tapped;
                            break;
                        case PanGestureRecognizer swipeGesture:
                            swipeGesture.PanUpdated -= PanGesture_PanUpdated;
                            break;
                    }
                }

            }
            GestureRecognizers.Clear();
        }
    }
}
