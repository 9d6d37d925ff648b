/*
 * Maps a numeric interaction id to a BaseInteractionView2 subtype, passing position, direction and
 * top order through unchanged.
 */
namespace DorriFen.Driver
{
    public static class InteractionView2Factory
    {
        public static BaseInteractionView2 Get(int id, int position, InteractionDirection interactionDirection, int topOrder)
        {
            switch (id)
            {
                case 1: return new TapSwipeInteraction(position, interactionDirection, topOrder);
                case 2: return new TapPanInteraction(position, interactionDirection, topOrder);
                case 3: return new PanSwipeInteraction(position, interactionDirection, topOrder);
                case 4: return new PanPanInteraction(position, interactionDirection, topOrder);
                case 5: return new SwipeSwipeInteraction(position, interactionDirection, topOrder);
                // Any id outside 1 to 5, including zero or negatives, falls back to a bare
                // BaseInteractionView2 that receives none of the arguments.
                default: return new BaseInteractionView2();
            }
        }
    }
}
