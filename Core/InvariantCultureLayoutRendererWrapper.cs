namespace AlveNix.Cag.Core
{
    using System.Globalization;
    using System.Text;
    using System.Threading;
    using NLog;
    using NLog.LayoutRenderers;
    using NLog.LayoutRenderers.Wrappers;

    /// <summary>
    /// Renders its inner layout with the invariant culture, so numbers and dates in the log read
    /// the same on every machine: ${InvariantCulture:${message}}.
    /// </summary>
    [LayoutRenderer("InvariantCulture")]
    public sealed class InvariantCultureLayoutRendererWrapper : WrapperLayoutRendererBase
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var thread = Thread.CurrentThread;
            var culture = thread.CurrentCulture;
            thread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                base.Append(builder, logEvent);
            }
            finally
            {
                thread.CurrentCulture = culture;
            }
        }

        protected override string Transform(string text)
        {
            return text;
        }
    }
}
