using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// An Astro firmware image of a flashport upgrade: the upgrade file (FilePath) and the name of
    /// the component in it.
    /// </summary>
    [Serializable]
    public class AstroMemoryImage : RadioImage
    {
        public string ComponentName { get; set; }
    }
}
