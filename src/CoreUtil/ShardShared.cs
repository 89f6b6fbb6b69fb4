// Mobile movement and freeze states shared by the client and the server's position updates.
namespace CoreUtil.ShardShared
{
    public enum MobileMovementType
    {
        Normal,
        Climbing,
        Client
    }

    public enum MobileFrozenState
    {
        NotFrozen,
        Running
    }
}
