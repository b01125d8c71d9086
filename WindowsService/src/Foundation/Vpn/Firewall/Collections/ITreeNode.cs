/*
 * Tree node with key, value and children; Parent is typed IHaveChildNodes, so a root container
 * need not itself be a node.
 */
namespace WindowsService.Foundation.Vpn.Firewall.Collections
{
    internal interface ITreeNode<TKey, TValue> : IHaveChildNodes<TKey, TValue>
    {
        IHaveChildNodes<TKey, TValue> Parent { get; }

        TKey Key { get; }

        TValue Value { get; }
    }
}
