using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A PCR text-to-speech language pack: a language pack with its language code, speaker and
    /// voice.
    /// </summary>
    [Serializable]
    public class TTSLanguagePackInfo : PcrLanguagePackInfo
    {
        public string LanguageCode { get; set; }

        public string SpeakerName { get; set; }

        public byte VoiceGender { get; set; }
    }
}
