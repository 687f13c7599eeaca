using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// Base of every family's language pack entry in LanguagePackData.
    /// </summary>
    [Serializable]
    public abstract class LanguagePackBase
    {
    }
}
