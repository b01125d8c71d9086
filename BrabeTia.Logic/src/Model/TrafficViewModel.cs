namespace BrabeTia.Logic.Model
{
    /// <summary>
    /// A traffic amount as the number text and its unit, shown apart.
    /// </summary>
    public class TrafficViewModel
    {
        public TrafficViewModel(string value, string unit)
        {
            Value = value;
            Unit = unit;
        }

        public string Value { get; }

        public string Unit { get; }
    }
}
