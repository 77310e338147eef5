namespace ExpressAPI {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://records-service.example/")]
    public class getRecordFilePathRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string APIUserName;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string APIAccessCode;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ClientID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string userType;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int DataRecordId;
        
        public getRecordFilePathRequestBody() {
        }
        
        public getRecordFilePathRequestBody(string APIUserName, string APIAccessCode, int ClientID, string userType, int DataRecordId) {
            this.APIUserName = APIUserName;
            this.APIAccessCode = APIAccessCode;
            this.ClientID = ClientID;
            this.userType = userType;
            this.DataRecordId = DataRecordId;
        }
    }
}

namespace ExpressAPI {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class getRecordFilePathResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getRecordFilePathResponse", Namespace="http://records-service.example/", Order=0)]
        public ExpressAPI.getRecordFilePathResponseBody Body;
        
        public getRecordFilePathResponse() {
        }
        
        public getRecordFilePathResponse(ExpressAPI.getRecordFilePathResponseBody Body) {
            this.Body = Body;
        }
    }
}

namespace ExpressAPI {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://records-service.example/")]
    public class getRecordFilePathResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string getRecordFilePathResult;
        
        public getRecordFilePathResponseBody() {
        }
        
        public getRecordFilePathResponseBody(string getRecordFilePathResult) {
            this.getRecordFilePathResult = getRecordFilePathResult;
        }
    }
}
namespace ExpressAPI {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public class ExpressoAPIServiceSoapClient : System.ServiceModel.ClientBase<ExpressAPI.ExpressoAPIServiceSoap>, ExpressAPI.ExpressoAPIServiceSoap {
        
        public ExpressoAPIServiceSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(ExpressoAPIServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), ExpressoAPIServiceSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ExpressoAPIServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(ExpressoAPIServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ExpressoAPIServiceSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ExpressoAPIServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ExpressoAPIServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.PreviewRecordResponse> ExpressAPI.ExpressoAPIServiceSoap.PreviewRecordAsync(ExpressAPI.PreviewRecordRequest request) {
            return base.Channel.PreviewRecordAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.PreviewRecordResponse> PreviewRecordAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, string UserEmail, string whereStr) {
            ExpressAPI.PreviewRecordRequest inValue = new ExpressAPI.PreviewRecordRequest();
            inValue.Body = new ExpressAPI.PreviewRecordRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.UserEmail = UserEmail;
            inValue.Body.whereStr = whereStr;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).PreviewRecordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.PreviewRecordEncryptedResponse> ExpressAPI.ExpressoAPIServiceSoap.PreviewRecordEncryptedAsync(ExpressAPI.PreviewRecordEncryptedRequest request) {
            return base.Channel.PreviewRecordEncryptedAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.PreviewRecordEncryptedResponse> PreviewRecordEncryptedAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, string UserEmail, string whereStr, bool IsEncrypt) {
            ExpressAPI.PreviewRecordEncryptedRequest inValue = new ExpressAPI.PreviewRecordEncryptedRequest();
            inValue.Body = new ExpressAPI.PreviewRecordEncryptedRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.UserEmail = UserEmail;
            inValue.Body.whereStr = whereStr;
            inValue.Body.IsEncrypt = IsEncrypt;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).PreviewRecordEncryptedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.validateUserResponse> ExpressAPI.ExpressoAPIServiceSoap.validateUserAsync(ExpressAPI.validateUserRequest request) {
            return base.Channel.validateUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.validateUserResponse> validateUserAsync(string APIUserName, string APIAccessCode, int ClientID, string userType) {
            ExpressAPI.validateUserRequest inValue = new ExpressAPI.validateUserRequest();
            inValue.Body = new ExpressAPI.validateUserRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).validateUserAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getDataRecordsSearchResponse> ExpressAPI.ExpressoAPIServiceSoap.getDataRecordsSearchAsync(ExpressAPI.getDataRecordsSearchRequest request) {
            return base.Channel.getDataRecordsSearchAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getDataRecordsSearchResponse> getDataRecordsSearchAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, string whereStr) {
            ExpressAPI.getDataRecordsSearchRequest inValue = new ExpressAPI.getDataRecordsSearchRequest();
            inValue.Body = new ExpressAPI.getDataRecordsSearchRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.whereStr = whereStr;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getDataRecordsSearchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getAPISearchFieldsResponse> ExpressAPI.ExpressoAPIServiceSoap.getAPISearchFieldsAsync(ExpressAPI.getAPISearchFieldsRequest request) {
            return base.Channel.getAPISearchFieldsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getAPISearchFieldsResponse> getAPISearchFieldsAsync(string APIUserName, string APIAccessCode, int ClientID, string userType) {
            ExpressAPI.getAPISearchFieldsRequest inValue = new ExpressAPI.getAPISearchFieldsRequest();
            inValue.Body = new ExpressAPI.getAPISearchFieldsRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getAPISearchFieldsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewResponse> ExpressAPI.ExpressoAPIServiceSoap.getRecordPreviewAsync(ExpressAPI.getRecordPreviewRequest request) {
            return base.Channel.getRecordPreviewAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewResponse> getRecordPreviewAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, string UserEmail, int DataRecordId) {
            ExpressAPI.getRecordPreviewRequest inValue = new ExpressAPI.getRecordPreviewRequest();
            inValue.Body = new ExpressAPI.getRecordPreviewRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.UserEmail = UserEmail;
            inValue.Body.DataRecordId = DataRecordId;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getRecordPreviewAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getRecordRegeneratePreviewResponse> ExpressAPI.ExpressoAPIServiceSoap.getRecordRegeneratePreviewAsync(ExpressAPI.getRecordRegeneratePreviewRequest request) {
            return base.Channel.getRecordRegeneratePreviewAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getRecordRegeneratePreviewResponse> getRecordRegeneratePreviewAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, string UserEmail, int DataRecordId, bool IsRegenerate) {
            ExpressAPI.getRecordRegeneratePreviewRequest inValue = new ExpressAPI.getRecordRegeneratePreviewRequest();
            inValue.Body = new ExpressAPI.getRecordRegeneratePreviewRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.UserEmail = UserEmail;
            inValue.Body.DataRecordId = DataRecordId;
            inValue.Body.IsRegenerate = IsRegenerate;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getRecordRegeneratePreviewAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewStatusResponse> ExpressAPI.ExpressoAPIServiceSoap.getRecordPreviewStatusAsync(ExpressAPI.getRecordPreviewStatusRequest request) {
            return base.Channel.getRecordPreviewStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getRecordPreviewStatusResponse> getRecordPreviewStatusAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, int DataRecordId) {
            ExpressAPI.getRecordPreviewStatusRequest inValue = new ExpressAPI.getRecordPreviewStatusRequest();
            inValue.Body = new ExpressAPI.getRecordPreviewStatusRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.DataRecordId = DataRecordId;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getRecordPreviewStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpressAPI.getRecordFilePathResponse> ExpressAPI.ExpressoAPIServiceSoap.getRecordFilePathAsync(ExpressAPI.getRecordFilePathRequest request) {
            return base.Channel.getRecordFilePathAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpressAPI.getRecordFilePathResponse> getRecordFilePathAsync(string APIUserName, string APIAccessCode, int ClientID, string userType, int DataRecordId) {
            ExpressAPI.getRecordFilePathRequest inValue = new ExpressAPI.getRecordFilePathRequest();
            inValue.Body = new ExpressAPI.getRecordFilePathRequestBody();
            inValue.Body.APIUserName = APIUserName;
            inValue.Body.APIAccessCode = APIAccessCode;
            inValue.Body.ClientID = ClientID;
            inValue.Body.userType = userType;
            inValue.Body.DataRecordId = DataRecordId;
            return ((ExpressAPI.ExpressoAPIServiceSoap)(this)).getRecordFilePathAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ExpressoAPIServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.ExpressoAPIServiceSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = PelraNor.Data.Constants.RecordsServiceUrl.StartsWith("https:") ? new System.ServiceModel.Channels.HttpsTransportBindingElement() : new System.ServiceModel.Channels.HttpTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ExpressoAPIServiceSoap)) {
                return new System.ServiceModel.EndpointAddress(PelraNor.Data.Constants.RecordsServiceUrl);
            }
            if ((endpointConfiguration == EndpointConfiguration.ExpressoAPIServiceSoap12)) {
                return new System.ServiceModel.EndpointAddress(PelraNor.Data.Constants.RecordsServiceUrl);
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        public enum EndpointConfiguration {
            
            ExpressoAPIServiceSoap,
            
            ExpressoAPIServiceSoap12,
        }
    }
}
