/*
 * Client for a SOAP web service with one operation, Service, which sends two strings and gets one
 * string back. The constructor sets the endpoint address and the timeout, and callers may change
 * both before calling. Service blocks until the reply arrives. BeginService and EndService split
 * the same call in two, and EndService returns the string once the IAsyncResult from BeginService
 * completes.
 */
using System;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Library
{
	// ===================================================
	// WEB SERVICES PROXY
	// ===================================================

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="ManagerSoap", Namespace="http://www.telnovio.example/Service/")]
	public class ManagerSoap : System.Web.Services.Protocols.SoapHttpClientProtocol {

		/// <remarks/>
		public ManagerSoap() {
			this.Url = "http://www.telnovio.example/Service/Service.asmx";
			// Timeout is in milliseconds, so 60000 allows a synchronous call 60 seconds before it
			// fails.
			this.Timeout = 60000;
		}

		// ==================================================
		// SERVICE

		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.telnovio.example/Service/Service", RequestNamespace="http://www.telnovio.example/Service/", ResponseNamespace="http://www.telnovio.example/Service/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string Service(string Data, string Key) {
			object[] results = this.Invoke("Service", new object[] {
						Data,
						Key});
			// The wrapped literal response carries a single return value, so the result is the
			// first element of the array Invoke returns.
			return ((string)(results[0]));
		}

		/// <remarks/>
		public System.IAsyncResult BeginService(string Data, string Key, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("Service", new object[] {
						Data,
						Key}, callback, asyncState);
		}

		/// <remarks/>
		public string EndService(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		// ==================================================

	} // Class

} // Namespace
