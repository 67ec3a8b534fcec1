using System.Runtime.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
    /// <summary>
    /// Represents a document status
    /// </summary>
    [DataContract]
    public enum DocumentStatusContract
    {
        /// <summary>
        /// The document isn't final yet.
        /// </summary>
        [EnumMember]
        Draft = 1,

        /// <summary>
        /// The document is currently live.
        /// </summary>
        [EnumMember]
        Active = 2,

        /// <summary>
        /// The document is currently inactive.
        /// </summary>
        [EnumMember]
        Inactive = 3,

        /// <summary>
        /// The document has become obsolete and supplanted by another document.
        /// </summary>
        [EnumMember]
        Obsolete = 4
    }
}
