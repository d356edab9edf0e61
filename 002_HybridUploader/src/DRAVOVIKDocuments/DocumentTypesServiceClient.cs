namespace HybridUploader.DRAVOVIKDocuments {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="DRAVOVIKDocuments.DocumentTypesServiceSoap")]
    public interface DocumentTypesServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetDocumentTypes", ReplyAction="*")]
        System.IAsyncResult BeginGetDocumentTypes(HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequest request, System.AsyncCallback callback, object asyncState);
        
        HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse EndGetDocumentTypes(System.IAsyncResult result);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetDocumentTypesRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int companyID;
        
        public GetDocumentTypesRequestBody() {
        }
        
        public GetDocumentTypesRequestBody(int companyID) {
            this.companyID = companyID;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class GetDocumentTypesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetDocumentTypesResult;
        
        public GetDocumentTypesResponseBody() {
        }
        
        public GetDocumentTypesResponseBody(string GetDocumentTypesResult) {
            this.GetDocumentTypesResult = GetDocumentTypesResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDocumentTypesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0, Name="GetDocumentTypes")]
        public HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequestBody Body;
        
        public GetDocumentTypesRequest() {
        }
        
        public GetDocumentTypesRequest(HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDocumentTypesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0, Name="GetDocumentTypesResponse")]
        public HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponseBody Body;
        
        public GetDocumentTypesResponse() {
        }
        
        public GetDocumentTypesResponse(HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class GetDocumentTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        public GetDocumentTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DocumentTypesServiceSoapClient : System.ServiceModel.ClientBase<HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap>, HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap {
        
        private BeginOperationDelegate onBeginGetDocumentTypesDelegate;
        
        private EndOperationDelegate onEndGetDocumentTypesDelegate;
        
        private System.Threading.SendOrPostCallback onGetDocumentTypesCompletedDelegate;
        
        public DocumentTypesServiceSoapClient() {
        }
        
        public event System.EventHandler<GetDocumentTypesCompletedEventArgs> GetDocumentTypesCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap.BeginGetDocumentTypes(HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDocumentTypes(request, callback, asyncState);
        }
        
        private System.IAsyncResult BeginGetDocumentTypes(int companyID, System.AsyncCallback callback, object asyncState) {
            HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequest inValue = new HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequest();
            inValue.Body = new HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequestBody();
            inValue.Body.companyID = companyID;
            return ((HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap)(this)).BeginGetDocumentTypes(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap.EndGetDocumentTypes(System.IAsyncResult result) {
            return base.Channel.EndGetDocumentTypes(result);
        }
        
        private string EndGetDocumentTypes(System.IAsyncResult result) {
            HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse retVal = ((HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap)(this)).EndGetDocumentTypes(result);
            return retVal.Body.GetDocumentTypesResult;
        }
        
        private System.IAsyncResult OnBeginGetDocumentTypes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int companyID = ((int)(inValues[0]));
            return this.BeginGetDocumentTypes(companyID, callback, asyncState);
        }
        
        private object[] OnEndGetDocumentTypes(System.IAsyncResult result) {
            string retVal = this.EndGetDocumentTypes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDocumentTypesCompleted(object state) {
            if ((this.GetDocumentTypesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDocumentTypesCompleted(this, new GetDocumentTypesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDocumentTypesAsync(int companyID) {
            this.GetDocumentTypesAsync(companyID, null);
        }
        
        public void GetDocumentTypesAsync(int companyID, object userState) {
            if ((this.onBeginGetDocumentTypesDelegate == null)) {
                this.onBeginGetDocumentTypesDelegate = new BeginOperationDelegate(this.OnBeginGetDocumentTypes);
            }
            if ((this.onEndGetDocumentTypesDelegate == null)) {
                this.onEndGetDocumentTypesDelegate = new EndOperationDelegate(this.OnEndGetDocumentTypes);
            }
            if ((this.onGetDocumentTypesCompletedDelegate == null)) {
                this.onGetDocumentTypesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDocumentTypesCompleted);
            }
            base.InvokeAsync(this.onBeginGetDocumentTypesDelegate, new object[] {
                        companyID}, this.onEndGetDocumentTypesDelegate, this.onGetDocumentTypesCompletedDelegate, userState);
        }
        
        protected override HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap CreateChannel() {
            return new DocumentTypesServiceSoapClientChannel(this);
        }
        
        private class DocumentTypesServiceSoapClientChannel : ChannelBase<HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap>, HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap {
            
            public DocumentTypesServiceSoapClientChannel(System.ServiceModel.ClientBase<HybridUploader.DRAVOVIKDocuments.DocumentTypesServiceSoap> client) : 
                    base(client) {
            }
            
            public System.IAsyncResult BeginGetDocumentTypes(HybridUploader.DRAVOVIKDocuments.GetDocumentTypesRequest request, System.AsyncCallback callback, object asyncState) {
                object[] _args = new object[1];
                _args[0] = request;
                System.IAsyncResult _result = base.BeginInvoke("GetDocumentTypes", _args, callback, asyncState);
                return _result;
            }
            
            public HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse EndGetDocumentTypes(System.IAsyncResult result) {
                object[] _args = new object[0];
                HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse _result = ((HybridUploader.DRAVOVIKDocuments.GetDocumentTypesResponse)(base.EndInvoke("GetDocumentTypes", _args, result)));
                return _result;
            }
        }
    }
}
