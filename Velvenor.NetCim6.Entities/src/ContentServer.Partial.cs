namespace Velvenor.NetCim6.Entities
{
    using System;

    /// <summary>
    /// SQLite has no time type: the model maps the business times as ticks through these properties.
    /// </summary>
    public partial class ContentServer
    {
        public Nullable<long> BusinessStartTimeTicks
        {
            get { return this.BusinessStartTime?.Ticks; }
            set { this.BusinessStartTime = value.HasValue ? TimeSpan.FromTicks(value.Value) : (TimeSpan?)null; }
        }

        public Nullable<long> BusinessEndTimeTicks
        {
            get { return this.BusinessEndTime?.Ticks; }
            set { this.BusinessEndTime = value.HasValue ? TimeSpan.FromTicks(value.Value) : (TimeSpan?)null; }
        }
    }
}
