/*
 * Wraps a speech recognizer set up for Korean digit input behind one shared instance. The
 * constructor starts setup without awaiting it: setup asks for microphone permission and then
 * builds the recognizer with silence timeouts, detailed output and digit phrase hints.
 * PerformVoiceRecognition stores the caller's callback, stops any session still marked as running,
 * waits 200 ms and starts a single recognition. The recognizer's events report back through that
 * callback: Recognized sends (true, digits), taken from the ITN field or from a mapping of Korean
 * number words, while Canceled and SessionStopped send (false, null). All paths share the
 * isTranscribing flag and the stored callback.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using System.Diagnostics;

namespace RensaTix.Helpers
{
    public class SpeechRecognizerHelper
    {

        private SpeechRecognizer recognizer;
        private bool isTranscribing = false;
        /// <summary>
        /// Holds only the most recent caller's callback; each PerformVoiceRecognition call replaces
        /// it.
        /// </summary>
        private Action<bool, string> _function=null;

        public SpeechRecognizerHelper()
        {
            // Returns before setup finishes, so the recognizer can still be null when the first
            // recognition is requested.
            InitVoiceRecognition();

        }

        private static readonly Lazy<SpeechRecognizerHelper> instanceHolder =
            new Lazy<SpeechRecognizerHelper>(() => new SpeechRecognizerHelper());

        public static SpeechRecognizerHelper Instance => instanceHolder.Value;

        /// <summary>
        /// Nothing else calls this method. If permission is not granted, the recognizer stays null
        /// for the life of the instance.
        /// </summary>
        private async void InitVoiceRecognition()
        {
            if (await CheckAndRequestMicrophonePermission() != PermissionStatus.Granted)
                return;

            try
            {
                if (recognizer == null)
                {
                    var config = SpeechConfig.FromSubscription(
                        subscriptionKey: "YOUR_SPEECH_SUBSCRIPTION_KEY",
                        region: "koreacentral");

                    // 🔹 무음/발화 종료 타임아웃 조정
                    config.SetProperty(PropertyId.SpeechServiceConnection_InitialSilenceTimeoutMs, "5000");
                    config.SetProperty(PropertyId.SpeechServiceConnection_EndSilenceTimeoutMs, "1800"); // 기본 5000ms, 너무 길면 종료 안 됨
                    config.SetProperty(PropertyId.Speech_SegmentationSilenceTimeoutMs, "1500"); // 꼭 필요하면 조정
                    // The detailed format carries the NBest list that TryGetItnDigits reads.
                    config.OutputFormat = OutputFormat.Detailed;

                    using var audioConfig = AudioConfig.FromDefaultMicrophoneInput();
                    recognizer = new SpeechRecognizer(config, "ko-kr", audioConfig);

                    // The phrase list biases recognition toward the digits 0-9 and the Korean
                    // digit words; it does not limit the recognizer to them.
                    var inlineGrammar = PhraseListGrammar.FromRecognizer(recognizer);
                    for (int i = 0; i <= 9; i++)
                    {
                        inlineGrammar.AddPhrase(i.ToString());
                    }
                    inlineGrammar.AddPhrase("공 영 제로 일 이 삼 사 오 육 칠 팔 구");
                
                    Trace.WriteLine("recognizer.SpeechRecognitionLanguage=" + recognizer.SpeechRecognitionLanguage);
                    Trace.WriteLine("recognizer.AuthorizationToken set=" + !string.IsNullOrEmpty(recognizer.AuthorizationToken));
                    Trace.WriteLine($"recognizer.OutputFormat={recognizer.OutputFormat}");

                    // 서브스크립션
                    recognizer.Recognizing += (obj, args) =>
                    {
                        Trace.WriteLine("Recognizing args.Result.Text =" + args.Result.Text);
                    };
                    // Recognized, Canceled and SessionStopped each invoke the callback, so a
                    // single recognition can reach it more than once. Here the callback gets true
                    // even when no digits were found, in which case digits is "".
                    recognizer.Recognized += async (obj, args) =>
                    {
                        // Returns null when the JSON is missing or has no usable NBest entry, so
                        // the text of the result is mapped instead.
                        string digits = TryGetItnDigits(args.Result);
                        if (string.IsNullOrEmpty(digits))
                            digits = ToDigitsFromKoreanWords(args.Result.Text);

                        Trace.WriteLine("Recognized digits = " + digits);

                        _function?.Invoke(true, digits);

                        // isTranscribing is still true at this point, so the stop call goes
                        // through before the flag is cleared.
                        await CancelPerformVoiceRecognition();
                        isTranscribing = false;
                    };
                    recognizer.SpeechStartDetected += (sender, e) =>
                    {
                        Trace.WriteLine("SpeechStartDetected...");
                    };
                    recognizer.SpeechEndDetected += (sender, e) =>
                    {
                        Trace.WriteLine("SpeechEndDetected...");
                    };
                    recognizer.SessionStopped += (sender, e) =>
                    {
                        isTranscribing = false;
                        Trace.WriteLine("SessionStopped...");
                        _function?.Invoke(false, null);
                    };
                    recognizer.Canceled += (sender, e) =>
                    {
                        Trace.WriteLine($"Error trying to recognize text: Reason = {e.Reason}, ErrorCode = {e.ErrorCode}, ErrorDetails = {e.ErrorDetails}");
                        isTranscribing = false;
                        _function?.Invoke(false, null);
                    };
                }
            }
            catch (PermissionException)
            {
                // The result of the request is not used, and the recognizer remains null.
                await CheckAndRequestMicrophonePermission();
            }
            Trace.WriteLine("InitVoiceRecognition end");
        }

        /// <summary>
        /// Does nothing when no session is marked as running. If the stop call throws, the failure
        /// is only traced and the flag keeps its value.
        /// </summary>
        public async Task CancelPerformVoiceRecognition()
        {
            if (isTranscribing)
            {
                try
                {
                    await recognizer.StopContinuousRecognitionAsync();
                    isTranscribing = false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ex.Message =" + ex.Message);
                }
                Trace.WriteLine("StopContinuousRecognitionAsync...");
            }
        }

        public async Task PerformVoiceRecognition(Action<bool, string> function)
        {
            try
            {
                // The callback is replaced before the old session is stopped, so events raised by
                // stopping that session can reach the new callback.
                _function = function;

                if (isTranscribing)
                {
                    try
                    {
                        await recognizer.StopContinuousRecognitionAsync();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("ex.Message =" + ex.Message);
                    }
                    // The flag is cleared even when the stop call threw.
                    isTranscribing = false;
                    Trace.WriteLine("StopContinuousRecognitionAsync...");
                }

                // superseded 반복 방지
                await Task.Delay(200);

                // 단발 인식 시작
                try
                {
                    // Set while recognition runs; the Recognized, Canceled and SessionStopped
                    // handlers clear it.
                    isTranscribing = true;
                    // The returned result is not read; the text arrives through the Recognized
                    // handler.
                    await recognizer.RecognizeOnceAsync();
                }
                catch (Exception ex)
                {
                    // No recognizer yet (setup not done, or permission denied) or a failed start:
                    // the caller gets (false, null) as for a canceled session.
                    Trace.WriteLine("ex.Message =" + ex.Message);
                    isTranscribing = false;
                    _function?.Invoke(false, null);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("PerformVoiceRecognition = " + ex.Message);
            }
        }

        // 1) 한글 숫자어 → 아라비아 숫자 변환
        static string ToDigitsFromKoreanWords(string text)
        {
            // Each syllable is replaced wherever it occurs, even inside other words; for example,
            // "사과" gives "4". "공일공" gives "010".
            if (string.IsNullOrEmpty(text)) return "";
            // 긴 단어가 짧은 단어 접두로 오인되지 않게 치환 순서 유의
            text = text
                .Replace("제로", "0")
                .Replace("공", "0").Replace("영", "0")
                .Replace("일", "1").Replace("이", "2").Replace("삼", "3")
                .Replace("사", "4").Replace("오", "5").Replace("육", "6")
                .Replace("칠", "7").Replace("팔", "8").Replace("구", "9");
            // Keeps only decimal digit characters, so spaces and unmapped syllables are dropped.
            return new string(text.Where(char.IsDigit).ToArray());
        }

        // 2) Speech ITN(NBest[0].ITN)에서 숫자만 추출 (예: 영영이이 → "0022" 가능)
        static string TryGetItnDigits(SpeechRecognitionResult result)
        {
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(
                    result.Properties.GetProperty(PropertyId.SpeechServiceResponse_JsonResult));

                // Throws when NBest is missing or empty; the catch below turns that into null.
                var nbest = doc.RootElement.GetProperty("NBest")[0];

                // ITN 우선
                if (nbest.TryGetProperty("ITN", out var itnEl))
                {
                    var itn = itnEl.GetString();
                    // An empty ITN value falls through to Display.
                    if (!string.IsNullOrEmpty(itn))
                        return new string(itn.Where(char.IsDigit).ToArray());
                }

                // Display에서도 한 번 더 뽑아봄 (가끔 ITN이 비어있는 버전 대비)
                if (nbest.TryGetProperty("Display", out var dispEl))
                {
                    var disp = dispEl.GetString() ?? "";
                    // When Display holds no digits this returns "", and the caller then falls back
                    // to the word mapping.
                    return new string(disp.Where(char.IsDigit).ToArray());
                }
            }
            catch {  }
            return null;
        }

        public async Task<PermissionStatus> CheckAndRequestMicrophonePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

            if (status == PermissionStatus.Granted)
                return status;

            // On iOS a denied permission is returned without asking again.
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // 사용자가 거절했고, 다시 요청하기 어려움
                return status;
            }

            Permissions.ShouldShowRationale<Permissions.Microphone>();

            // 권한 요청
            status = await Permissions.RequestAsync<Permissions.Microphone>();
            return status;
        }
    }
}
