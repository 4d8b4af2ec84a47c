using CommunityToolkit.Mvvm.Messaging.Messages;
namespace RensaTix.Helpers.Share
{
    /// <summary>
    /// Data from content shared into the app; the per-field notes describe how each field is
    /// filled.
    /// </summary>
    public sealed class SharedContentData
    {
        public string Subject { get; set; }
        public string Text { get; set; }             // Subject + 공백 + Text (요청한 Title 키 포함)
        public string[] Files { get; set; }          // 복사된 로컬 경로들
        public string[] MimeTypes { get; set; }      // ClipData.Count와 동일 길이(0이면 unknown)
        public string SourcePackage { get; set; }    // 공유 보낸 앱 패키지
        public string Action { get; set; }           // ACTION_SEND / SEND_MULTIPLE
        public string Source { get; set; }           // "INTENT" | "SHAREKIT"
    }

    /// <summary>
    /// Messenger message that carries one shared-content payload to its subscribers.
    /// </summary>
    public sealed class ShareReceivedMessage : ValueChangedMessage<SharedContentData>
    {
        public ShareReceivedMessage(SharedContentData value) : base(value) { }
    }
}
