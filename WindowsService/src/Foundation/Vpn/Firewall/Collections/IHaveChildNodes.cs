/*
 * Keyed child collection of a tree: AddChild returns the new node, while Remove and TryGetChild
 * report their outcome as bool.
 */
using System.Collections.Generic;

namespace WindowsService.Foundation.Vpn.Firewall.Collections
{
    internal interface IHaveChildNodes<TKey, TValue>
    {
        IEnumerable<ITreeNode<TKey, TValue>> Children { get; }

        ITreeNode<TKey, TValue> AddChild(TKey key, TValue value);

        bool Remove(TKey key);

        bool TryGetChild(TKey key, out ITreeNode<TKey, TValue> childNode);
    }
}
