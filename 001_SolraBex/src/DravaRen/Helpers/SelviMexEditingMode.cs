/*
 * The four editing modes, valued zero to three in declaration order.
 */
namespace DravaRen.Helpers
{
    public enum SelviMexEditingMode
    {
        Story,
        TimeLine,
        ShortStory,
        SocialStory
    }
}
