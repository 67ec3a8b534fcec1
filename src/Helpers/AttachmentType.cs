namespace QPulseRestService.CoreServices.Helpers
{
    /// <summary>
    /// Represents an attachment type
    /// </summary>
    public enum AttachmentType
    {
        /// <summary>
        /// An embedded attachment
        /// </summary>
        Embedded,

        /// <summary>
        /// A linked attachment
        /// </summary>
        Linked
    }
}
