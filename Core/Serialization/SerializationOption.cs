namespace AlveNix.Cag.Core.Serialization
{
    using Newtonsoft.Json;

    public static class SerializationOption
    {
        /// <summary>
        /// The settings the core serializes with: nulls are left out and dates are written in UTC.
        /// </summary>
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };
    }
}
