/*
 * Captures one Korean utterance from the default microphone with the Azure Speech SDK and passes
 * the recognized text to a callback supplied by the caller. The constructor starts setup without
 * waiting for it: setup asks for microphone permission and, if permission is granted, builds one
 * recognizer and wires its events. PerformVoiceRecognition stores the callback and starts a
 * one-shot recognition. Results arrive through the Recognized, Canceled and SessionStopped
 * handlers, which call the callback and clear isTranscribing. These methods and handlers share the
 * flag and the stored callback, and each PerformVoiceRecognition call replaces the callback.
 */
using System;
using System.Text.Json;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace RensaTix.Helpers;

public class PELTAVIAChatSpeechRecognizerHelper
{
    /// <summary>
    /// Stays null until permission is granted and setup has finished, and it is built at most once.
    /// </summary>
    private SpeechRecognizer recognizer;
    private bool isTranscribing = false;
    /// <summary>
    /// Called with (true, text) for a recognized phrase and with (false, null) when a session stops
    /// or is canceled.
    /// </summary>
    private Action<bool,string> _function=null;
    private static readonly Lazy<PELTAVIAChatSpeechRecognizerHelper> instanceHolder
                   = new Lazy<PELTAVIAChatSpeechRecognizerHelper>(
                      () => new PELTAVIAChatSpeechRecognizerHelper());
    public static PELTAVIAChatSpeechRecognizerHelper Instance => instanceHolder.Value;
    public PELTAVIAChatSpeechRecognizerHelper()
    {
        // InitVoiceRecognition is async void, so construction returns before the recognizer
        // exists, and the caller never sees errors that its catch does not handle.
        this.InitVoiceRecognition();
    }
    /// <summary>
    /// Only a PermissionException is caught; it causes a second permission request, but the
    /// recognizer is not built during that pass.
    /// </summary>
    private async void InitVoiceRecognition()
    {
        var status =await this.CheckAndRequestMicrophonePermission();
        if(status==PermissionStatus.Granted)
        {
            try
            {
                if (recognizer == null)
                    {


                    // Silence limits in milliseconds: 5000 before any speech starts, 3800 after
                    // speech ends, and 1500 to close a phrase segment.
                    var config = SpeechConfig.FromSubscription("<speech-subscription-key>", "koreacentral");

                        config.SetProperty(PropertyId.SpeechServiceConnection_InitialSilenceTimeoutMs, "5000");

                        config.SetProperty(PropertyId.SpeechServiceConnection_EndSilenceTimeoutMs, "3800");

                        config.SetProperty(PropertyId.Speech_SegmentationSilenceTimeoutMs, "1500");

                        using (var audioInput = AudioConfig.FromDefaultMicrophoneInput())
                        {
                            // The recognizer is fixed to Korean (ko-kr) and bound to the default
                            // microphone input.
                            recognizer = new SpeechRecognizer(config, "ko-kr", audioInput);

                            Trace.WriteLine("recognizer.SpeechRecognitionLanguage=" + recognizer.SpeechRecognitionLanguage);
                            Trace.WriteLine($"recognizer.OutputFormat={recognizer.OutputFormat}");
                        

                        recognizer.Recognizing += (obj, args) =>
                        {
                            Trace.WriteLine("Recognizing args.Result.Text =" + args.Result.Text);
                        };

                        // After passing the text to the callback, it stops recognition through
                        // CancelPerformVoiceRecognition, which acts only while isTranscribing is
                        // still set, and then clears the flag.
                        recognizer.Recognized += async (obj, args) =>
                        {
                            Trace.WriteLine("Recognized digits = " + args.Result.Text);
                            _function?.Invoke(true, args.Result.Text);
                            await CancelPerformVoiceRecognition();
                            isTranscribing = false;
                        };

                        recognizer.SpeechStartDetected += (sender, e) => { Trace.WriteLine("SpeechStartDetected..."); };
                        recognizer.SpeechEndDetected += (sender, e) =>
                        {
                            Trace.WriteLine("SpeechEndDetected...");
                        };
                        // This handler also reports (false, null), so a callback may receive it
                        // after a (true, text) result from the same session.
                        recognizer.SessionStopped += (sender, e) =>
                        {
                            isTranscribing = false;
                            Trace.WriteLine("SessionStopped...");
                             _function?.Invoke(false,null);
                        };
                        // Cancellations, errors included, are logged with their reason and code
                        // and reported as (false, null).
                        recognizer.Canceled += (sender, e) => {

                            Trace.WriteLine($"Error trying to recognize text: Reason = {e.Reason}, ErrorCode = {e.ErrorCode}, ErrorDetails = {e.ErrorDetails}");
                            isTranscribing = false;

                            _function?.Invoke(false, null);

                        };
                        }


                    }
             
                    }
            catch (PermissionException)
            {
                // Handle permission exception
                await this.CheckAndRequestMicrophonePermission();
            }
            Trace.WriteLine($"InitVoiceRecognition end");

        }
    }
    private static string ToDigitsFromKoreanWords(string text)
    {
        if (string.IsNullOrEmpty(text)) return "";


        // 간단 치환 (한 글자/두 글자 대응)
        // 한국어 한자리 숫자 치환 (zero / 제로 / 공 / 영)
        text = text.Replace("제로", "0").Replace("공", "0").Replace("영", "0");
        text = text.Replace("일", "1").Replace("이", "2").Replace("삼", "3")
                   .Replace("사", "4").Replace("오", "5").Replace("육", "6")
                   .Replace("칠", "7").Replace("팔", "8").Replace("구", "9");

        // 이제 0~9가 아닌 문자는 버림
        return new string(text.Where(char.IsDigit).ToArray());
    }

    private static string TryGetItnDigits(SpeechRecognitionResult result)
    {
        try
        {
            using var doc = JsonDocument.Parse(
                result.Properties.GetProperty(PropertyId.SpeechServiceResponse_JsonResult));

            // NBest[0].ITN (예: "0","1",...) 또는 Display 필드 활용
            var nbest = doc.RootElement.GetProperty("NBest")[0];
            if (nbest.TryGetProperty("ITN", out var itn))
            {
                var raw = itn.GetString();
                if (!string.IsNullOrEmpty(raw))
                    return new string(raw.Where(char.IsDigit).ToArray());
            }
            if (nbest.TryGetProperty("Display", out var display))
            {
                return new string((display.GetString() ?? "").Where(char.IsDigit).ToArray());
            }
        }
        catch { }
        return null;
    }
    /// <summary>
    /// Stops recognition only when isTranscribing is set; a failed stop is logged and leaves the
    /// flag set.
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
            catch (Exception ex) { Trace.WriteLine("ex.Message =" + ex.Message); }

            Trace.WriteLine($"StopContinuousRecognitionAsync...");
        }
    }
    /// <summary>
    /// Replaces the stored callback, stops any recognition still marked as running, waits 200 ms,
    /// and then starts a single recognition.
    /// </summary>
    public async Task PerformVoiceRecognition(Action<bool,string> function)
    {
       
        try
        {
            _function = function;
            if (isTranscribing)
            {
                try
                {
                    await recognizer.StopContinuousRecognitionAsync();
                }
                catch (Exception ex) { Trace.WriteLine("ex.Message =" + ex.Message); }
                isTranscribing = false;
                Trace.WriteLine($"StopContinuousRecognitionAsync...");

            }
            await Task.Delay(200);
            try
            {
                    // Set while recognition runs; the Recognized, Canceled and SessionStopped
                    // handlers clear it.
                    isTranscribing = true;
                    // The returned result is not read here; the text reaches the callback through
                    // the Recognized handler.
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
        catch (Exception ex)
        {

            // Errors that reach this outer catch are only logged, and the callback is not invoked.
            Trace.WriteLine("PerformVoiceRecognition = " + ex.Message);

        }
    }
    /// <summary>
    /// Returns Granted at once, returns Denied on iOS without asking again, and otherwise shows the
    /// system request and returns its answer.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestMicrophonePermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();

        if (status == PermissionStatus.Granted)
            return status;

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // On iOS once a permission has been denied it may not be requested again from the application
            return status;
        }

        Permissions.ShouldShowRationale<Permissions.Microphone>();

        status = await Permissions.RequestAsync<Permissions.Microphone>();
        return status;
    }
}
