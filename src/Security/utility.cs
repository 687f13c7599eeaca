namespace Pritatro.Common.Communication.Security
{
}
