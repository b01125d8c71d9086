/*
 * Generic keyed tree whose root holds no key or value: top-level entries are children of an
 * internal root Node, and each TreeNode is itself a Node with its own child dictionary, a key, a
 * value and a link to its parent. The key comparer given to the constructor is passed down to
 * every node created, so lookups at all depths compare keys the same way. Removing a key drops the
 * child together with its whole subtree.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace WindowsService.Foundation.Vpn.Firewall.Collections
{
    internal sealed class Tree<TKey, TValue> : IHaveChildNodes<TKey, TValue>
    {
        private readonly Node rootNode;

        public Tree(IEqualityComparer<TKey> keyComparer)
        {
            rootNode = new Node(keyComparer);
        }

        /// <summary>
        /// Top-level nodes get this root Node as Parent, so Parent.Remove(Key) works the same at
        /// every depth.
        /// </summary>
        public IHaveChildNodes<TKey, TValue> Root => rootNode;

        public IEnumerable<ITreeNode<TKey, TValue>> Children => rootNode.Children;

        public void Clear()
        {
            rootNode.Clear();
        }

        public ITreeNode<TKey, TValue> AddChild(TKey key, TValue value)
        {
            return rootNode.AddChild(key, value);
        }

        public bool Remove(TKey key)
        {
            return rootNode.Remove(key);
        }

        public bool TryGetChild(TKey key, out ITreeNode<TKey, TValue> childNode)
        {
            return rootNode.TryGetChild(key, out childNode);
        }

        private class Node : IHaveChildNodes<TKey, TValue>
        {
            private readonly Dictionary<TKey, TreeNode> children;

            public Node(IEqualityComparer<TKey> keyComparer)
            {
                children = new Dictionary<TKey, TreeNode>(keyComparer);
            }

            public IEnumerable<ITreeNode<TKey, TValue>> Children => children.Values;

            public void Clear()
            {
                children.Clear();
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException when the key, under the comparer, is already
            /// present, which is why ResolvedDomainsCollection checks TryGetChild first.
            /// </summary>
            public ITreeNode<TKey, TValue> AddChild(TKey key, TValue value)
            {
                var node = new TreeNode(this, children.Comparer, key, value);
                children.Add(key, node);
                return node;
            }

            public bool Remove(TKey key)
            {
                // The removed node's descendants go with it, since they live only in its own
                // dictionary.
                return children.Remove(key);
            }

            public bool TryGetChild(TKey key, out ITreeNode<TKey, TValue> childNode)
            {
                if (children.TryGetValue(key, out TreeNode node))
                {
                    childNode = node;
                    return true;
                }

                childNode = null;
                return false;
            }
        }

        [DebuggerDisplay("{" + nameof(Key) + "}")]
        private sealed class TreeNode : Node, ITreeNode<TKey, TValue>
        {
            /// <summary>
            /// Parent is the Node whose AddChild created this node.
            /// </summary>
            public TreeNode(IHaveChildNodes<TKey, TValue> parent, IEqualityComparer<TKey> keyComparer, TKey key, TValue value)
                : base(keyComparer)
            {
                Parent = parent;
                Key = key;
                Value = value;
            }

            public IHaveChildNodes<TKey, TValue> Parent { get; }

            public TKey Key { get; }

            public TValue Value { get; }
        }
    }
}
