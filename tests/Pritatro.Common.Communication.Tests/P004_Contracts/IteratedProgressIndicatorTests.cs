/*
 * Checks that a child IteratedProgressIndicator moves its parent by the child's progress times its
 * share.
 */
using Pritatro.Common.Communication.CommonUtil;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P004_Contracts
{
    public class IteratedProgressIndicatorTests
    {
        [Fact]
        public void ChildProgressMovesTheParentByItsShare()
        {
            var overall = new IteratedProgressIndicator(null);
            var firstStep = new IteratedProgressIndicator(overall, 0.25);
            var secondStep = new IteratedProgressIndicator(overall, 0.75);

            firstStep.UpdateProgress(100);
            secondStep.UpdateProgress(40, ProgressStatus.WriteImage);
            secondStep.UpdateProgress(20);

            // The first step contributes 100 × 0.25 = 25 and the second step 20 × 0.75 = 15, which
            // gives 40. The second step's earlier 40 is replaced by 20, not added.
            Assert.Equal(40, overall.CurrentProgress, 6);
            Assert.Equal(ProgressStatus.WriteImage, secondStep.CurrentStatus);
        }
    }
}
