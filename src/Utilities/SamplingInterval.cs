namespace MineTra.Utilities
{
    /// <summary>
    /// A monitoring sampling interval: its text and its length in milliseconds.
    /// </summary>
    public class SamplingInterval
    {
        public SamplingInterval(string description, int interval)
        {
            Description = description;
            Interval = interval;
        }

        public string Description { get; }

        public int Interval { get; }
    }
}
