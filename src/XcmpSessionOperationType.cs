namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Action sets (XcmpComponentSession.Actions) of the Astro codeplug file sessions. The
    /// archive ("Begin") forms are the actions for which IOController.ComponentSession takes an
    /// UnrecognizedValue reply as "no differential write" and the plain forms are the fallback;
    /// the open actions are the OTAP sessions 7 and 3.
    /// </summary>
    public enum XcmpSessionOperationType : ushort
    {
        /// <summary>Reset, start session and snapshot: opens an archive download session.</summary>
        XccpFuncSessionOpenBeginDownload = 0x0007,

        /// <summary>Reset and start session: opens a plain download session.</summary>
        XccpFuncSessionOpenDownload = 0x0003,

        /// <summary>Reset and create archive: closes a read session, keeping its archive.</summary>
        XccpFuncSessionCloseBeginUpload = 0x0401,

        /// <summary>Reset: closes a read session, or a write session without committing.</summary>
        XccpFuncSessionCloseUpload = 0x0001,

        /// <summary>Deploy and create archive: commits the written codeplug and archives it.</summary>
        XccpFuncSessionCloseBeginDownload = 0x0420,

        /// <summary>Deploy: commits the written codeplug.</summary>
        XccpFuncSessionCloseDownload = 0x0020,
    }
}
