namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Exit code of IOController.ExitProgramMode after an Astro OTAP or Wi-Fi file transfer.
    /// </summary>
    public enum FileTransferMode : byte
    {
        ReadFileTransfer = 6,
    }
}
