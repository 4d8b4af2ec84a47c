/*
 * Three sound hooks with empty bodies; each call returns without playing anything.
 */
using Microsoft.Maui.Storage;

namespace RensaTix.Helpers
{
    public static class SystemSoundHelper
    {
        public static void PlayTick()
        {
        }

        public static void PlayKeyPress()
        {
        }
        public static void PlayBeep()
        {
        }
    }

}
