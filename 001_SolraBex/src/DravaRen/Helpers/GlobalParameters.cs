using VelleRio.CloudService.Azure.TableDataEntity;

namespace DravaRen.Helpers
{
    /// <summary>
    /// State shared by the whole app.
    /// </summary>
    public class GlobalParameters
    {
        public static GlobalParameters Instance { get; } = new GlobalParameters();

        /// <summary>
        /// The signed-in user, or null when nobody is signed in.
        /// </summary>
        public PELTAVIAPlatformUserSignInItemEntity UserEntity { get; set; }
    }
}
