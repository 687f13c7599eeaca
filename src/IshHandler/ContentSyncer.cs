using System.Collections.Generic;
using System.Linq;

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// Brings the radio in step with a wanted list through an IContentHelper: what the radio holds
    /// and the list does not keep is deleted, then what the list holds and the radio lacks is
    /// written.
    /// </summary>
    public class ContentSyncer<T>
    {
        private readonly IContentHelper<T> helper;

        public ContentSyncer(IContentHelper<T> helper)
        {
            this.helper = helper;
        }

        /// <summary>
        /// A current item is kept when DeleteComparer.Equals(wanted, current) holds for some wanted
        /// item; a wanted item is written unless WriteComparer.Equals(current, wanted) holds for some
        /// current item. Each write gets an equal share of the progress.
        /// </summary>
        public void Excute(IList<T> wanted, IProgressIndicator progressIndicator)
        {
            helper.PreSync();
            IList<T> current = helper.ListCurrent() ?? new List<T>();
            IList<T> target = wanted ?? new List<T>();

            List<T> toDelete = current.Where(c => !target.Any(t => helper.DeleteComparer.Equals(t, c))).ToList();
            List<T> toWrite = target.Where(t => !current.Any(c => helper.WriteComparer.Equals(c, t))).ToList();

            foreach (T item in toDelete)
            {
                helper.Delete(item);
            }

            foreach (T item in toWrite)
            {
                helper.Write(item, new IteratedProgressIndicator(progressIndicator, 1.0 / toWrite.Count));
            }

            progressIndicator?.UpdateProgress(1.0);
        }
    }
}
