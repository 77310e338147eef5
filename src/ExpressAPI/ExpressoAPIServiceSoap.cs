// The service contract and message types of the records service (svcutil's form), beside the
// generated client in ExpressoAPIServiceClient.cs.
namespace ExpressAPI {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Every operation takes one request message and returns a Task of one response message, so
    /// callers await each call. Namespace is the XML namespace of the contract. ConfigurationName
    /// is the name a client endpoint in configuration uses to find this contract.
    /// </summary>
    [ServiceContract(Namespace="http://records-service.example/", ConfigurationName="ExpressAPI.ExpressoAPIServiceSoap")]
    public interface ExpressoAPIServiceSoap {
        /// <summary>
        /// Action is sent as the SOAP action of the request. ReplyAction "*" leaves the action of
        /// the reply unchecked. Each operation below follows the same pattern.
        /// </summary>
        [OperationContract(Action="http://records-service.example/PreviewRecord", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.PreviewRecordResponse> PreviewRecordAsync(ExpressAPI.PreviewRecordRequest request);
        /// <summary>
        /// Takes the same request fields as PreviewRecord plus IsEncrypt, and also returns a single
        /// string.
        /// </summary>
        [OperationContract(Action="http://records-service.example/PreviewRecordEncrypted", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.PreviewRecordEncryptedResponse> PreviewRecordEncryptedAsync(ExpressAPI.PreviewRecordEncryptedRequest request);
        /// <summary>
        /// Carries only the shared credential and client fields, with no email, filter or record
        /// id.
        /// </summary>
        [OperationContract(Action="http://records-service.example/validateUser", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.validateUserResponse> validateUserAsync(ExpressAPI.validateUserRequest request);
        /// <summary>
        /// Sends a whereStr filter without a user email and gets the result back as one string.
        /// </summary>
        [OperationContract(Action="http://records-service.example/getDataRecordsSearch", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getDataRecordsSearchResponse> getDataRecordsSearchAsync(ExpressAPI.getDataRecordsSearchRequest request);
        /// <summary>
        /// Its request body holds only the shared credential fields.
        /// </summary>
        [OperationContract(Action="http://records-service.example/getAPISearchFields", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getAPISearchFieldsResponse> getAPISearchFieldsAsync(ExpressAPI.getAPISearchFieldsRequest request);
        /// <summary>
        /// Addresses a single record by DataRecordId and also sends the user's email.
        /// </summary>
        [OperationContract(Action="http://records-service.example/getRecordPreview", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewResponse> getRecordPreviewAsync(ExpressAPI.getRecordPreviewRequest request);
        /// <summary>
        /// Takes the getRecordPreview fields plus an IsRegenerate flag.
        /// </summary>
        [OperationContract(Action="http://records-service.example/getRecordRegeneratePreview", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getRecordRegeneratePreviewResponse> getRecordRegeneratePreviewAsync(ExpressAPI.getRecordRegeneratePreviewRequest request);
        /// <summary>
        /// Takes DataRecordId but, unlike the two preview calls, no user email.
        /// </summary>
        [OperationContract(Action="http://records-service.example/getRecordPreviewStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewStatusResponse> getRecordPreviewStatusAsync(ExpressAPI.getRecordPreviewStatusRequest request);
        [OperationContract(Action="http://records-service.example/getRecordFilePath", ReplyAction="*")]
        System.Threading.Tasks.Task<ExpressAPI.getRecordFilePathResponse> getRecordFilePathAsync(ExpressAPI.getRecordFilePathRequest request);
    }

    /// <summary>
    /// These are the child elements of the PreviewRecord element. Each field becomes an element
    /// named exactly as the field, in this namespace. The DataMember Order values 0 through 5 fix
    /// the order of the elements on the wire.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class PreviewRecordRequestBody {
        /// <summary>
        /// EmitDefaultValue=false leaves the element out entirely when the string is null, rather
        /// than sending it as empty or nil.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        /// <summary>
        /// ClientID has no EmitDefaultValue=false, so it is always sent, as 0 when unset. For
        /// example, a body with APIUserName "u" and every other field at its default serializes as
        /// APIUserName and then ClientID 0, with nothing else.
        /// </summary>
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public string UserEmail;
        /// <summary>
        /// whereStr comes last, after UserEmail, whenever both are set.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=5)]
        public string whereStr;
    }

    /// <summary>
    /// IsWrapped=false adds no wrapper element of its own. Body is written straight into the SOAP
    /// body, so the Name given below becomes the body's top element.
    /// </summary>
    [MessageContract(IsWrapped=false)]
    public class PreviewRecordRequest {
        /// <summary>
        /// The wire name is the PreviewRecord string in Name, not the field name. Renaming the
        /// field leaves the message unchanged, but editing Name changes the element the service
        /// receives.
        /// </summary>
        [MessageBodyMember(Name="PreviewRecord", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.PreviewRecordRequestBody Body;
    }

    /// <summary>
    /// Unwrapped for the same reason: the reply's PreviewRecordResponse element is read directly
    /// into Body.
    /// </summary>
    [MessageContract(IsWrapped=false)]
    public class PreviewRecordResponse {
        [MessageBodyMember(Name="PreviewRecordResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.PreviewRecordResponseBody Body;
    }

    /// <summary>
    /// If the PreviewRecordResult element is missing, the field stays null, because the member is
    /// not marked IsRequired.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class PreviewRecordResponseBody {
        /// <summary>
        /// The whole result arrives as one string, and any structure inside it is left to the
        /// caller to parse.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string PreviewRecordResult;
    }

    /// <summary>
    /// Has the same six members and orders as PreviewRecordRequestBody, with IsEncrypt added at
    /// Order 6.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class PreviewRecordEncryptedRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public string UserEmail;
        [DataMember(EmitDefaultValue=false, Order=5)]
        public string whereStr;
        /// <summary>
        /// IsEncrypt is always sent, as false when not set, because this bool has no
        /// EmitDefaultValue=false.
        /// </summary>
        [DataMember(Order=6)]
        public bool IsEncrypt;
    }

    [MessageContract(IsWrapped=false)]
    public class PreviewRecordEncryptedRequest {
        /// <summary>
        /// The element name PreviewRecordEncrypted ties this body to that operation.
        /// </summary>
        [MessageBodyMember(Name="PreviewRecordEncrypted", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.PreviewRecordEncryptedRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class PreviewRecordEncryptedResponse {
        /// <summary>
        /// The reply's PreviewRecordEncryptedResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="PreviewRecordEncryptedResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.PreviewRecordEncryptedResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class PreviewRecordEncryptedResponseBody {
        /// <summary>
        /// The result stays null when the element is absent from the reply.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string PreviewRecordEncryptedResult;
    }

    /// <summary>
    /// Holds the credential set that every request body begins with: APIUserName, APIAccessCode,
    /// ClientID and userType, at orders 0 to 3.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class validateUserRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        /// <summary>
        /// ClientID is always serialized, as 0 if never assigned.
        /// </summary>
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
    }

    [MessageContract(IsWrapped=false)]
    public class validateUserRequest {
        /// <summary>
        /// The element name validateUser selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="validateUser", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.validateUserRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class validateUserResponse {
        /// <summary>
        /// The reply's validateUserResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="validateUserResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.validateUserResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class validateUserResponseBody {
        /// <summary>
        /// The result is one string, or null when the element is missing.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string validateUserResult;
    }

    /// <summary>
    /// whereStr sits at Order 4 here because this body has no UserEmail member; in
    /// PreviewRecordRequestBody it is at Order 5.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class getDataRecordsSearchRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        /// <summary>
        /// whereStr is omitted when null, so the request then carries no filter element at all.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=4)]
        public string whereStr;
    }

    [MessageContract(IsWrapped=false)]
    public class getDataRecordsSearchRequest {
        /// <summary>
        /// The element name getDataRecordsSearch selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="getDataRecordsSearch", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getDataRecordsSearchRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class getDataRecordsSearchResponse {
        /// <summary>
        /// The reply's getDataRecordsSearchResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="getDataRecordsSearchResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getDataRecordsSearchResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class getDataRecordsSearchResponseBody {
        /// <summary>
        /// The search result comes back as one string, or null when the element is absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getDataRecordsSearchResult;
    }

    /// <summary>
    /// Has the same members as validateUserRequestBody; only the wrapping element name tells the
    /// two requests apart.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class getAPISearchFieldsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
    }

    [MessageContract(IsWrapped=false)]
    public class getAPISearchFieldsRequest {
        /// <summary>
        /// The element name getAPISearchFields selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="getAPISearchFields", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getAPISearchFieldsRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class getAPISearchFieldsResponse {
        /// <summary>
        /// The reply's getAPISearchFieldsResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="getAPISearchFieldsResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getAPISearchFieldsResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class getAPISearchFieldsResponseBody {
        /// <summary>
        /// The field list comes back as one string, or null when the element is absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getAPISearchFieldsResult;
    }

    /// <summary>
    /// Adds UserEmail at Order 4 and the record's DataRecordId at Order 5, after the shared
    /// credentials.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordPreviewRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public string UserEmail;
        /// <summary>
        /// DataRecordId is an int, so it is always serialized, and 0 is sent if it was never set.
        /// </summary>
        [DataMember(Order=5)]
        public int DataRecordId;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordPreviewRequest {
        /// <summary>
        /// The element name getRecordPreview selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="getRecordPreview", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordPreviewRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordPreviewResponse {
        /// <summary>
        /// The reply's getRecordPreviewResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="getRecordPreviewResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordPreviewResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordPreviewResponseBody {
        /// <summary>
        /// The preview comes back as one string, or null when the element is absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getRecordPreviewResult;
    }

    /// <summary>
    /// Repeats getRecordPreviewRequestBody's members and adds IsRegenerate at Order 6.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordRegeneratePreviewRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public string UserEmail;
        [DataMember(Order=5)]
        public int DataRecordId;
        /// <summary>
        /// IsRegenerate is always emitted and defaults to false.
        /// </summary>
        [DataMember(Order=6)]
        public bool IsRegenerate;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordRegeneratePreviewRequest {
        /// <summary>
        /// The element name getRecordRegeneratePreview selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="getRecordRegeneratePreview", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordRegeneratePreviewRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordRegeneratePreviewResponse {
        /// <summary>
        /// The reply's getRecordRegeneratePreviewResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="getRecordRegeneratePreviewResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordRegeneratePreviewResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordRegeneratePreviewResponseBody {
        /// <summary>
        /// The result stays null when the element is absent from the reply.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getRecordRegeneratePreviewResult;
    }

    /// <summary>
    /// DataRecordId is at Order 4 because this body has no UserEmail.
    /// </summary>
    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordPreviewStatusRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        [DataMember(Order=2)]
        public int ClientID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string userType;
        /// <summary>
        /// DataRecordId is always sent, as 0 when unset.
        /// </summary>
        [DataMember(Order=4)]
        public int DataRecordId;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordPreviewStatusRequest {
        /// <summary>
        /// The element name getRecordPreviewStatus selects this operation's body.
        /// </summary>
        [MessageBodyMember(Name="getRecordPreviewStatus", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordPreviewStatusRequestBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public class getRecordPreviewStatusResponse {
        /// <summary>
        /// The reply's getRecordPreviewStatusResponse element is read directly into Body.
        /// </summary>
        [MessageBodyMember(Name="getRecordPreviewStatusResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordPreviewStatusResponseBody Body;
    }

    [DataContract(Namespace="http://records-service.example/")]
    public class getRecordPreviewStatusResponseBody {
        /// <summary>
        /// The status comes back as one string, or null when the element is absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string getRecordPreviewStatusResult;
    }

    /// <summary>
    /// This message is unwrapped like the others, so its body is written directly as the
    /// getRecordFilePath element.
    /// </summary>
    [MessageContract(IsWrapped=false)]
    public class getRecordFilePathRequest {
        [MessageBodyMember(Name="getRecordFilePath", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordFilePathRequestBody Body;
    }
}
