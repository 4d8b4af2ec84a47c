/*
 * Speaks text through the default speaker using one shared synthesizer. The constructor builds the
 * synthesizer once from a fixed voice configuration. SynthesisToSpeakerFromCSAsync awaits each
 * utterance and then runs the optional callback, and StopSpeaking halts the current speech.
 */
using System;
using System.Diagnostics;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;

namespace RensaTix.Helpers
{
    public class TTSHelper
    {
        private static readonly Lazy<TTSHelper> instanceHolder =
    new Lazy<TTSHelper>(() => new TTSHelper());

        public static TTSHelper Instance => instanceHolder.Value;

        private SpeechSynthesizer _synthesizer;

        /// <summary>
        /// The configuration is built once here and shared by every later call.
        /// </summary>
        public TTSHelper()
        {
            var speechConfig = SpeechConfig.FromSubscription(subscriptionKey: "YOUR_SPEECH_SUBSCRIPTION_KEY", region: "koreacentral");
            speechConfig.SpeechSynthesisVoiceName = "ko-KR-JiMinNeural"; // 음성 설정

            // 기본 스피커로 출력
            _synthesizer = new SpeechSynthesizer(speechConfig);
        }

        public async Task StopSpeaking()
        {
            await _synthesizer?.StopSpeakingAsync();
        }

        public async Task SynthesisToSpeakerFromCSAsync(string text, Action action=null)
        {
            
            using SpeechSynthesisResult speechSynthesisResult = await _synthesizer?.SpeakTextAsync(text);

            // The callback runs both when speech completes and when it is canceled, so callers can
            // go on even after a failed utterance. Any other result reason skips the callback.
            if (speechSynthesisResult.Reason == ResultReason.SynthesizingAudioCompleted)
            {
                Trace.WriteLine($"Speech synthesized to speaker for text [{text}]");
                action?.Invoke();
            }
            else if (speechSynthesisResult.Reason == ResultReason.Canceled)
            {
                var cancellation = SpeechSynthesisCancellationDetails.FromResult(speechSynthesisResult);
                Trace.WriteLine($"CANCELED: Reason={cancellation.Reason}");

                action?.Invoke();
            }
        }
    }
}
