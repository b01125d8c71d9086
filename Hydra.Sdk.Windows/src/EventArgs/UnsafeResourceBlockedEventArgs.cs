using System.Collections.Generic;
using Hydra.Sdk.Windows.Enum;

namespace Hydra.Sdk.Windows.EventArgs
{
    /// <summary>
    /// Arguments for <see cref="IHydraSdk.ResourceBlocked"/> event.
    /// </summary>
    public class UnsafeResourceBlockedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Arguments for <see cref="IHydraSdk.ResourceBlocked"/> event.
        /// </summary>
        /// <param name="resource">Resource.</param>
        /// <param name="proto">Type of traffic protocol.</param>
        /// <param name="port">Port.</param>
        /// <param name="type">Type <see cref="HydraResourceType"/>.</param>
        /// <param name="categoryLabel">Category name.</param>
        /// <param name="categoryId">Category id.</param>
        /// <param name="sources">List of source addresses.</param>
        /// <param name="sourcesLength">Count of sources.</param>
        /// <param name="customLabels">List of custom labels.</param>
        /// <param name="customLabelsLength">Count of customLabels.</param>
        /// <param name="action">MAV: <see cref="HydraResourceAction"/>.</param>
        public UnsafeResourceBlockedEventArgs(string resource, int proto, int port, HydraResourceType type, string categoryLabel, int categoryId, IList<string> sources, int sourcesLength, IList<string> customLabels, int customLabelsLength, HydraResourceAction action)
        {
            // All values are stored as given, without validation.
            Resource = resource;
            Proto = proto;
            Port = port;
            Type = type;
            CategoryLabel = categoryLabel;
            CategoryId = categoryId;
            // Sources and CustomLabels hold the caller's list references, so later changes to
            // those lists show through. Only the property reference is read-only.
            Sources = sources;
            // SourcesLength is not derived from Sources, so the two can disagree, for example 3
            // with a two-item list.
            SourcesLength = sourcesLength;
            CustomLabels = customLabels;
            // CustomLabelsLength is likewise independent of CustomLabels.Count.
            CustomLabelsLength = customLabelsLength;
            Action = action;
        }

        /// <summary>
        /// Resource string.
        /// </summary>
        public string Resource { get; set; }

        /// <summary>
        /// Protocol.
        /// </summary>
        public int Proto { get; set; }

        /// <summary>
        /// Port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Resource type (domain or address).
        /// </summary>
        public HydraResourceType Type { get; set; }

        /// <summary>
        /// Category label.
        /// </summary>
        public string CategoryLabel { get; set; }

        /// <summary>
        /// Category id.
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// List of sources.
        /// </summary>
        public IList<string> Sources { get; }

        /// <summary>
        /// Count of sources.
        /// </summary>
        public int SourcesLength { get; set; }

        /// <summary>
        /// List of custom labels.
        /// </summary>
        public IList<string> CustomLabels { get; }

        /// <summary>
        /// Count of labels.
        /// </summary>
        public int CustomLabelsLength { get; set; }

        /// <summary>
        /// MAV: <see cref="HydraResourceAction"/>.
        /// </summary>
        public HydraResourceAction Action { get; set; }
    }
}
