/*
 * Two pending request actions, implicitly valued zero and one in that order.
 */
namespace iwWCS
{
    public enum RequestStatus
    {
        ToBeMarkedAsFiled,
        ToBeDeleted
    }
 }
