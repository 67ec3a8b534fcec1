namespace QPulseRestService.CoreServices.ServiceContracts
{
    /// <summary>
    /// DocumentUriTemplates are a set of constants that define each Uri template associated
    /// with each resource in the DocumentService service contract
    /// </summary>
    public static class DocumentUriTemplates
    {
        /// <summary>
        /// Uri template constant for the ActiveDocumentList resource
        /// </summary>
        public const string ActiveDocumentList = "documents/active";
        /// <summary>
        /// Uri template constant for the DraftDocumentList resource
        /// </summary>
        public const string DraftDocumentList = "documents/draft";
        /// <summary>
        /// Uri template constant for the SearchActiveDocuments resource
        /// </summary>
        public const string SearchActiveDocuments = "documents/active?terms={searchTerms}";
        /// <summary>
        /// Uri template constant for the SearchDraftDocuments resource
        /// </summary>
        public const string SearchDraftDocuments = "documents/draft?terms={searchTerms}";
        /// <summary>
        /// Uri template constant for the ActiveDocument resource
        /// </summary>
        public const string ActiveDocument = "documents/active/attachment?number={number}";
        /// <summary>
        /// Uri template constant for the DraftDocument resource
        /// </summary>
        public const string DraftDocument = "documents/draft/attachment?number={number}";
        /// <summary>
        /// Uri template constant for the DocumentRevision resource
        /// </summary>
        public const string DocumentRevision = "documents/revision?number={number}&revision={revision}";
        /// <summary>
        /// Uri template constant for the ActiveDocumentAttachment resource
        /// </summary>
        public const string ActiveDocumentAttachment = "documents/active/attachment?number={number}&attID={attID}";
        /// <summary>
        /// Uri template constant for the DraftDocumentAttachment resource
        /// </summary>
        public const string DraftDocumentAttachment = "documents/draft/attachment?number={number}&attID={attID}";
        /// <summary>
        /// Uri template constant for the DocumentRevisionAttachment resource
        /// </summary>
        public const string DocumentRevisionAttachment = "documents/revision/attachment?number={number}&revision={revision}&attID={attID}";
    }
}
