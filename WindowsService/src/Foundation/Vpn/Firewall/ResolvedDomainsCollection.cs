/*
 * Stores addresses by resolved domain name in a tree keyed by name labels read right to left, so a
 * domain and its subdomains share a branch. "cdn.example.com" is stored along com, example, cdn,
 * with the address in the cdn node's set and empty sets created for missing ancestors. Lookups and
 * removals of a name take in every name below it, enumerating yields all stored addresses, and
 * labels compare ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WindowsService.Foundation.Vpn.Firewall.Collections;

namespace WindowsService.Foundation.Vpn.Firewall
{
    internal sealed class ResolvedDomainsCollection : IEnumerable<IPAddress>
    {
        private const char DomainPartsSeparator = '.';

        private readonly Tree<string, HashSet<IPAddress>> tree;

        public ResolvedDomainsCollection()
        {
            tree = new Tree<string, HashSet<IPAddress>>(StringComparer.OrdinalIgnoreCase);
        }

        public void Add(string domain, IPAddress address)
        {
            // Split always gives at least one part, so the loop ends on a TreeNode and the check
            // below always matches.
            IEnumerable<string> domainParts = domain.Split(DomainPartsSeparator).Reverse();

            IHaveChildNodes<string, HashSet<IPAddress>> currentNode = tree.Root;
            foreach (string domainPart in domainParts)
            {
                if (!currentNode.TryGetChild(domainPart, out ITreeNode<string, HashSet<IPAddress>> newNode))
                {
                    newNode = currentNode.AddChild(domainPart, new HashSet<IPAddress>());
                }

                currentNode = newNode;
            }

            if (currentNode is ITreeNode<string, HashSet<IPAddress>> domainNode)
            {
                domainNode.Value.Add(address);
            }
        }

        /// <summary>
        /// Same walk as the single-address overload, adding every address to one node's set.
        /// </summary>
        public void Add(string domain, IEnumerable<IPAddress> addresses)
        {
            IEnumerable<string> domainParts = domain.Split(DomainPartsSeparator).Reverse();

            IHaveChildNodes<string, HashSet<IPAddress>> currentNode = tree.Root;
            foreach (string domainPart in domainParts)
            {
                if (!currentNode.TryGetChild(domainPart, out ITreeNode<string, HashSet<IPAddress>> newNode))
                {
                    newNode = currentNode.AddChild(domainPart, new HashSet<IPAddress>());
                }

                currentNode = newNode;
            }

            if (currentNode is ITreeNode<string, HashSet<IPAddress>> domainNode)
            {
                foreach (IPAddress address in addresses)
                {
                    domainNode.Value.Add(address);
                }
            }
        }

        public bool Remove(string domain)
        {
            // Removes the node from its parent, dropping all subdomain entries too; ancestors
            // created for it stay, with whatever sets they hold.
            return TryFindNode(domain, out ITreeNode<string, HashSet<IPAddress>> node) && node.Parent.Remove(node.Key);
        }

        public void Clear()
        {
            tree.Clear();
        }

        public IEnumerable<IPAddress> GetAddresses(string domain)
        {
            // Gathers the node's own set and all descendants' sets, then Distinct removes an
            // address stored under several of those names.
            return TryFindNode(domain, out ITreeNode<string, HashSet<IPAddress>> node)
                ? GetAddresses(node).Distinct()
                : Enumerable.Empty<IPAddress>();
        }

        public IEnumerator<IPAddress> GetEnumerator()
        {
            // Walks every top-level branch without Distinct, so an address recorded under two
            // unrelated names is yielded twice.
            return tree.Children.SelectMany(GetAddresses).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Depth-first: the node's own addresses first, then each child's, recursively.
        /// </summary>
        private static IEnumerable<IPAddress> GetAddresses(ITreeNode<string, HashSet<IPAddress>> startNode)
        {
            foreach (IPAddress address in startNode.Value)
            {
                yield return address;
            }
            foreach (IPAddress childAddress in startNode.Children.SelectMany(GetAddresses))
            {
                yield return childAddress;
            }
        }

        private bool TryFindNode(string domain, out ITreeNode<string, HashSet<IPAddress>> node)
        {
            // A trailing dot yields an empty label, so "example.com." walks an empty label first
            // and matches only names stored with the same trailing dot.
            IEnumerable<string> reversedDomainParts = domain.Split(DomainPartsSeparator).Reverse();
            IHaveChildNodes<string, HashSet<IPAddress>> currentNode = tree.Root;

            foreach (string reversedDomainPart in reversedDomainParts)
            {
                if (!currentNode.TryGetChild(reversedDomainPart, out ITreeNode<string, HashSet<IPAddress>> childNode))
                {
                    node = null;
                    return false;
                }

                currentNode = childNode;
            }

            // The loop always runs at least once, so currentNode is a TreeNode here and the cast
            // holds.
            node = (ITreeNode<string, HashSet<IPAddress>>)currentNode;
            return true;
        }
    }
}
