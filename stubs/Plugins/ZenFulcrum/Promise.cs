// Stand-in for the promise type ZenFulcrum Embedded Browser returns: always already resolved.
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IPromise<PromisedT>
    {
        void Done();
    }

    internal sealed class ResolvedPromise<PromisedT> : IPromise<PromisedT>
    {
        public void Done()
        {
        }
    }
}
