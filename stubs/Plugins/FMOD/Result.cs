// Stand-in for FMOD's low-level result codes.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_HANDLE,
    }
}
