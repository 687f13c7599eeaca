/*
 * Declares a query that returns the radio's update status as one byte.
 */
namespace Pritatro.Common.Communication.Pba
{
    public interface IQueryRadioStatus
    {
        byte QueryRadioUpdateStatus();
    }
}
