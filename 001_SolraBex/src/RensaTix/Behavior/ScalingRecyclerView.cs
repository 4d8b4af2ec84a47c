/*
 * Scales fling velocity by a settable factor before the base RecyclerView fling runs, damping or
 * boosting scroll momentum.
 */
using AndroidX.RecyclerView.Widget;
using Android.Content;

namespace RensaTix.Behavior
{
    internal class ScalingRecyclerView : RecyclerView
    {
        public float FlingScale { get; set; } = 1.0f;

        public ScalingRecyclerView(Context context) : base(context) { }

        public override bool Fling(int velocityX, int velocityY)
        {
            if (FlingScale != 1.0f)
            {
                // The cast truncates toward zero, so 333 at scale 0.5 gives 166.
                velocityX = (int)(velocityX * FlingScale);
                velocityY = (int)(velocityY * FlingScale);
            }
            return base.Fling(velocityX, velocityY);
        }
    }
}
