namespace UploadToMobileDevice
{
    /// <summary>
    /// Reports the bytes just copied.
    /// </summary>
    public delegate void CopyProgressDelegate(long bytesCopied);

    /// <summary>
    /// Returns true when the copy is to stop.
    /// </summary>
    public delegate bool CancelDelegate();
}
