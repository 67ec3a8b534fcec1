using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace QPulseRestService.CoreServices.ServiceContracts
{
    /// <summary>
    /// Represents an interface that defines the contract for document services
    /// </summary>
    [ServiceContract]
    public interface IDocumentService
    {
        /// <summary>
        /// Returns a RSS feed of active documents that contain the given search term
        /// </summary>
        /// <param name="searchTerms">The search term</param>
        /// <returns>A stream that will be deserialized as RSS (if passed through an XML parser for example)</returns>
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.SearchActiveDocuments)]
        Stream SearchActive(string searchTerms);

        /// <summary>
        /// Returns a RSS feed of draft documents that contain the given search term
        /// </summary>
        /// <param name="searchTerms">The search term</param>
        /// <returns>A stream that will be deserialized as RSS (if passed through an XML parser for example)</returns>
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.SearchDraftDocuments)]
        Stream SearchDraft(string searchTerms);

        /// <summary>
        /// Returns a specific revision of a document that may be active
        /// </summary>
        /// <param name="number">The document number</param>
        /// <param name="revision">The revision</param>
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.DocumentRevision)]
        void GetDocumentRevision(string number, string revision);

        /// <summary>
        /// Returns an attachment for the active version of a given document number
        /// </summary>
        /// <param name="number">The document number</param>
        /// <param name="attID">The id of the attachment to get</param>
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.ActiveDocumentAttachment)]
        void GetActiveDocumentAttachment(string number, string attID);

        /// <summary>
        /// Returns an attachment for the current draft version of a given document number
        /// </summary>
        /// <param name="number">The document number</param>
        /// <param name="attID">The id of the attachment to get</param>
        
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.DraftDocumentAttachment)]
        void GetDraftDocumentAttachment(string number, string attID);


        /// <summary>
        /// Returns a specific revision of a document that may be active
        /// </summary>
        /// <param name="number">The document number</param>
        /// <param name="revision">The document revision</param>
        /// <param name="attID">The id of the attachment to get</param>
        
        [OperationContract]
        [WebGet(UriTemplate = DocumentUriTemplates.DocumentRevisionAttachment)]
        void GetDocumentRevisionAttachment(string number, string revision, string attID);
    }
}
