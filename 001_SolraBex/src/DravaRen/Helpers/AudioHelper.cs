/*
 * Plays sound files from the app package through one shared instance. PlayAudio opens a file on a
 * background task and replaces the shared general-purpose player, but drops the request while that
 * player is still playing. PlaySystemAudio maps a fixed set of sound kinds to files: ticks and
 * button clicks each keep their own player, created on first use, while notification and message
 * sounds go through PlayAudio. Exceptions in either path are logged through LogHelper instead of
 * being thrown to the caller.
 */
using RensaTix.Helpers;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;

namespace DravaRen.Helpers
{
    public class AudioHelper
    {
        /// <summary>
        /// Shared by every PlayAudio call; each successful call replaces it with a player for the
        /// newly requested file.
        /// </summary>
        IAudioPlayer? audioPlayer;
        IAudioPlayer? clickbuttonaudioPlayer;
        IAudioPlayer? TickSoundPlayer;

        // Lazy singleton
        private static readonly Lazy<AudioHelper> instanceHolder =
            new Lazy<AudioHelper>(() => new AudioHelper());
        public static AudioHelper Instance => instanceHolder.Value;

        // Private constructor ensures only the instanceHolder can create it
        private AudioHelper()
        {
        }

        /// <summary>
        /// Returns immediately, because the file is opened and played on a thread-pool task, so
        /// callers cannot await the sound or see its errors.
        /// </summary>
        public void PlayAudio(string file)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (audioPlayer is not null)
                    {
                        // A request arriving while another sound is still playing is dropped, not
                        // queued.
                        if (audioPlayer.IsPlaying)
                        {
                            return;
                        }
                        audioPlayer.Volume = 1;
                        // The previous player is stopped and disposed before a new one is created
                        // for the next file.
                        audioPlayer.Stop();
                        audioPlayer.Dispose();
                        GC.Collect();
                    }
                    var audioManager = AudioManager.Current;
                    var audioStream = await FileSystem.OpenAppPackageFileAsync(file);
                    audioPlayer = audioManager.CreatePlayer(audioStream);
                    audioPlayer.Volume = 1;
                    audioPlayer.Play();
                }
                catch (Exception ex)
                {
                    LogHelper.CreateLogWithException("Error", this.GetType().Name, ex);
                }
            });
        }

        /// <summary>
        /// Specialized method to play predefined audio sounds for easier management and cleaner code
        /// Avoids passing direct file paths or names
        /// </summary>
        public async void PlaySystemAudio(string kind) {
            try
            {
            // An unrecognised kind matches no case and plays nothing.
            switch (kind) {

                case "TickSound":
                    // The tick player is created once and reused for every later tick, the first
                    // included.
                    if (TickSoundPlayer is null) {
                        var audioManager = AudioManager.Current;
                        var audioStream = await FileSystem.OpenAppPackageFileAsync("tick.wav");
                        TickSoundPlayer = audioManager.CreatePlayer(audioStream);
                    }
                    TickSoundPlayer.Play();
                    break;
                    
                case "Notification":
                    PlayAudio("notification.mp3");
                    break;

                case "SysNotification":
                    PlayAudio("sysnotification.mp3");
                    break;
                    
                case "ClickButton":
                    // Cached like the tick player: the file is opened only once, and later clicks
                    // replay the same player.
                    if (clickbuttonaudioPlayer is null) {
                        var audioManager = AudioManager.Current;
                        var audioStream = await FileSystem.OpenAppPackageFileAsync("clickbutton.mp3");
                        clickbuttonaudioPlayer = audioManager.CreatePlayer(audioStream);
                    }
                    clickbuttonaudioPlayer.Play();
                    break;

                case "MsgIncoming":
                    PlayAudio("msgincomin.mp3");
                    break;
            }
            }
            catch (Exception ex) {
                LogHelper.CreateLogWithException("Error", this.GetType().Name, ex);
            }
        }
    }
}
