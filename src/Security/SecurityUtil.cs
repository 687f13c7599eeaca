/*
 * Has no members beyond a public parameterless constructor and holds no state.
 */
namespace Pritatro.Common.Communication.Security
{
    public class SecurityUtil
    {
        public SecurityUtil()
        {
        }
    }
}
