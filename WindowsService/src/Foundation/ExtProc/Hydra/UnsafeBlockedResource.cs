namespace WindowsService.Foundation.ExtProc.Hydra
{
    /// <summary>
    /// A resource the engine's fireshield blocked, with its category and the lists that flagged it;
    /// the lengths are the engine's counts of those lists.
    /// </summary>
    internal sealed class UnsafeBlockedResource
    {
        internal string Resource { get; set; }

        internal string CategoryLabel { get; set; }

        internal string[] Sources { get; set; }

        internal string[] CustomLabels { get; set; }

        internal int Proto { get; set; }

        internal int Action { get; set; }

        internal int CategoryId { get; set; }

        internal int CustomLabelsLength { get; set; }

        internal int SourcesLength { get; set; }

        internal int Port { get; set; }

        internal int Type { get; set; }
    }
}
