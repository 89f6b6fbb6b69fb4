// The client's shared message library: the typed values inside script client messages.
namespace ShardsMessages.RegionToClient
{
    public class ClientMessageData
    {
        public virtual object UntypedValue
        {
            get { return null; }
        }
    }

    public class ClientMessageData<T> : ClientMessageData
    {
        public T Value;

        public ClientMessageData()
        {
        }

        public ClientMessageData(T _value)
        {
            Value = _value;
        }

        public override object UntypedValue
        {
            get { return Value; }
        }
    }
}
