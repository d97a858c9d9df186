namespace ZaldeRix.Drivers
{
    /// <summary>
    /// The still image service interface that STINativeMethods' StiCreateInstanceW hands out;
    /// nothing calls through it.
    /// </summary>
    internal interface IStillImage
    {
    }
}
