namespace HybridUploader
{
    /// <summary>
    /// The stage of a queued file: waiting, being resized, being uploaded, done.
    /// </summary>
    public enum Status
    {
        Pending,
        Resizing,
        Uploading,
        Complete
    }
}
