namespace proxy_gardevia_enviarloterps {
	using System.Diagnostics;
	using System.Web.Services;
	using System.ComponentModel;
	using System.Web.Services.Protocols;
	using System;
	using System.Xml.Serialization;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="eSiatSoap", Namespace="http://tempuri.org/")]
	public class eSiat : System.Web.Services.Protocols.SoapHttpClientProtocol {
		public eSiat() {
			this.Url = "http://203.0.113.10/wsgarrovik/eSiat.asmx";
		}

		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecepcionarConsultaRPS", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string RecepcionarConsultaRPS(string pArquivoXML) {
			object[] result =  Invoke("RecepcionarConsultaRPS", new object[] {
					pArquivoXML});
			return ((string)(result[0]));
		}
		
		public System.IAsyncResult BeginRecepcionarConsultaRPS(string pArquivoXML, System.AsyncCallback callback, object asyncState) {
			return BeginInvoke("RecepcionarConsultaRPS", new object[] {
					pArquivoXML}, callback, asyncState);
		}
		
		public string EndRecepcionarConsultaRPS(System.IAsyncResult asyncResult) {
			object[] result =  EndInvoke(asyncResult);
			return ((string)(result[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecepcionarNFSe", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string RecepcionarNFSe(string pArquivoXML) {
			object[] result =  Invoke("RecepcionarNFSe", new object[] {
					pArquivoXML});
			return ((string)(result[0]));
		}
		
		public System.IAsyncResult BeginRecepcionarNFSe(string pArquivoXML, System.AsyncCallback callback, object asyncState) {
			return BeginInvoke("RecepcionarNFSe", new object[] {
					pArquivoXML}, callback, asyncState);
		}
		
		public string EndRecepcionarNFSe(System.IAsyncResult asyncResult) {
			object[] result =  EndInvoke(asyncResult);
			return ((string)(result[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecepcionarLoteRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string RecepcionarLoteRps(string pArquivoXML) {
			object[] result =  Invoke("RecepcionarLoteRps", new object[] {
					pArquivoXML});
			return ((string)(result[0]));
		}

		public System.IAsyncResult BeginRecepcionarLoteRps(string pArquivoXML, System.AsyncCallback callback, object asyncState) {
			return BeginInvoke("RecepcionarLoteRps", new object[] {
					pArquivoXML}, callback, asyncState);
		}
		
		public string EndRecepcionarLoteRps(System.IAsyncResult asyncResult) {
			object[] result =  EndInvoke(asyncResult);
			return ((string)(result[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RecepcionarConsultaNotaCancelada", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string RecepcionarConsultaNotaCancelada(string pArquivoXML) {
			object[] result =  Invoke("RecepcionarConsultaNotaCancelada", new object[] {
					pArquivoXML});
			return ((string)(result[0]));
		}
		
		public System.IAsyncResult BeginRecepcionarConsultaNotaCancelada(string pArquivoXML, System.AsyncCallback callback, object asyncState) {
			return BeginInvoke("RecepcionarConsultaNotaCancelada", new object[] {
					pArquivoXML}, callback, asyncState);
		}
		
		public string EndRecepcionarConsultaNotaCancelada(System.IAsyncResult asyncResult) {
			object[] result =  EndInvoke(asyncResult);
			return ((string)(result[0]));
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerificarExistenciaNota", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string VerificarExistenciaNota(string pArquivoXML) {
			object[] result =  Invoke("VerificarExistenciaNota", new object[] {
					pArquivoXML});
			return ((string)(result[0]));
		}
		
		public System.IAsyncResult BeginVerificarExistenciaNota(string pArquivoXML, System.AsyncCallback callback, object asyncState) {
			return BeginInvoke("VerificarExistenciaNota", new object[] {
					pArquivoXML}, callback, asyncState);
		}
		
		public string EndVerificarExistenciaNota(System.IAsyncResult asyncResult) {
			object[] result =  EndInvoke(asyncResult);
			return ((string)(result[0]));
		}
	}
}
