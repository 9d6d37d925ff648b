/*
 * Makes a box follow vertical pan gestures only, within a travel range set by its PanDirection.
 * The range runs from 0 to the absolute difference between the view's Height and App.ScreenWidth,
 * upward or downward. When the gesture ends, the CompletePanInteraction callback runs if the view
 * reached the end of that range. Otherwise the view animates back to its origin.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorriFen.Driver
{
    public partial class PanView : BoxView
    {
        /// <summary>
        /// Bindable, so the direction can come from XAML or a binding; it defaults to GoingUp.
        /// </summary>
        public static readonly BindableProperty PanDirectionProperty = BindableProperty.Create(
            nameof(PanDirection),
            typeof(InteractionDirection),
            typeof(PanView), InteractionDirection.GoingUp);

        public InteractionDirection PanDirection
        {
            get { return (InteractionDirection)GetValue(PanDirectionProperty); }
            set { SetValue(PanDirectionProperty, value); }
        }

        /// <summary>
        /// Receives the view when a pan ends at the travel limit; when null, a completed pan at the
        /// limit does nothing.
        /// </summary>
        public Action<PanView> CompletePanInteraction { get; set; }

        public PanView()
        {
            InitializeComponent();
        }

        private async void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            PanView panView = sender as PanView;

            // Clears any horizontal offset on every update, so the view moves only vertically.
            panView.TranslationX = 0;

            // On Android, TotalY is added to the current translation; on other platforms it is
            // used as the offset from the origin.
            var initialYPosition = Device.RuntimePlatform == "Android" ? panView.TranslationY : 0;

            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    switch (panView.PanDirection)
                    {
                        case InteractionDirection.GoingUp:
                            // Clamps to the range from -limit to 0; with Height 800 and
                            // ScreenWidth 400, TotalY -500 gives -400.
                            panView.TranslationY = Math.Max(
                                Math.Min(
                                    0, 
                                    initialYPosition + e.TotalY
                                    ), 
                            -Math.Abs(
                                panView.Height - App.ScreenWidth
                            )
                            );
                            break;

                        case InteractionDirection.GoingDown:
                            // Mirrors GoingUp and clamps to the range from 0 to +limit.
                            panView.TranslationY = Math.Min(
                                Math.Max(
                                    0,
                                    initialYPosition + e.TotalY
                                ),
                                Math.Abs(
                                    panView.Height - App.ScreenWidth
                                )
                            );
                            break;                                
                        }

                    break;
                case GestureStatus.Completed:
                    switch (panView.PanDirection)
                    {
                        case InteractionDirection.GoingUp:
                            // Completes only when the view sits at the clamped limit; any shorter
                            // drag falls to the snap-back.
                            if (panView.TranslationY <= (-Math.Abs(panView.Height - App.ScreenWidth)))
                            {
                                CompletePanInteraction?.Invoke(panView);
                            }
                            else
                            {
                                 // Animates back to the origin over 150 ms.
                                 await panView.TranslateTo(0, 0, 150);
                            }

                            break;
                        case InteractionDirection.GoingDown:

                            if (panView.TranslationY >= (Math.Abs(panView.Height - App.ScreenWidth)))
                            {
                                CompletePanInteraction?.Invoke(panView);
                            }
                            else
                            {
                                await panView.TranslateTo(0, 0, 150);
                            }

                            break;
                    }
                    break;
            }
        }
    }
}
