#region Using Directives

using System.Collections.Generic;
using System.Linq;

using Pritatro.Common.Communication.CommonUtil;

using Pritatro.Common.Communication.Rcmp;

#endregion

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// Keeps a set of items in step with the radio. Separate comparers let matching for deletion
    /// use a different equality than matching for writing, against the items ListCurrent returns.
    /// </summary>
    public interface IContentHelper<T>
    {
        /// <summary>
        /// for delete set comparison
        /// </summary>
        IEqualityComparer<T> DeleteComparer { get; }

        /// <summary>
        /// for write set comparison
        /// </summary>
        IEqualityComparer<T> WriteComparer { get; }

        /// <summary>
        /// provides the radio data
        /// </summary>
        /// <returns></returns>
        IList<T> ListCurrent();

        /// <summary>
        /// pre sync the help context
        /// </summary>
        void PreSync();

        /// <summary>
        /// delete item from radio
        /// </summary>
        /// <param name="content"></param>
        void Delete(T content);

        /// <summary>
        /// write item to radio
        /// </summary>
        /// <param name="content"></param>
        void Write(T content, IProgressIndicator progressIndicator);
    }
}
