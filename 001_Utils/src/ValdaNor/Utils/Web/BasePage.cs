/*
 * Serves as a page base class that collects user messages and exceptions during a request in two
 * per-instance stacks. It later turns them into div elements plus a registered script that calls
 * showMessageDialog or showErrorDialog on the client. AddMessage must run before ShowMessages,
 * which drains the message queue. Errors queued by AppendError are drained by HandleErrors, which
 * logs their stack traces to the Windows event log and shows a generic error dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ValdaNor.Utils.Exceptions;

namespace ValdaNor.Utils.Web {

	public class BasePage : Page {
		private Stack<Exception> stackException = new Stack<Exception>();
		private Stack<HtmlGenericControl> stackUserMessages = new Stack<HtmlGenericControl>();
		public UserInformation UserInformation {
			get {
				return Session.GetValue<UserInformation>("UserInformation");
			}
		}

		/// <summary>
		/// Adds a message to the user message queue.  Control renders when ShowMessages is called.
		/// </summary>
		/// <param name="message"></param>
		public void AddMessage(params HtmlGenericControl[] message) {
			// ShowMessages enumerates the stack from the top, so the newest message shows first:
			// AddMessage("a") then AddMessage("b") renders b's list above a's.
			foreach (HtmlGenericControl control in message)
				stackUserMessages.Push(control);
		}

		public void AddMessage( params string[] messageText) {
			// All strings passed in one call become items of a single list, so each call yields
			// one message block.
			HtmlGenericControl ul = new HtmlGenericControl("ul");
			foreach (string text in messageText){
				HtmlGenericControl li = new HtmlGenericControl("li");
				li.InnerText = text;
				ul.Controls.Add(li);
			}
			AddMessage( ul );
		}

		/// <summary>
		/// Renders queued user messages into a control and clears queue.
		/// </summary>
		/// <param name="ctrl"></param>
		public void ShowMessages(System.Web.UI.Control ctrl) {
			// With nothing queued, no div or script is emitted.
			if (stackUserMessages.Count == 0) return;

			string dialogId = "UserMessage";
			//render messages into a div
			HtmlGenericControl tempUserMessage = new HtmlGenericControl("div");
			tempUserMessage.Attributes.Add("id", dialogId);
			tempUserMessage.Attributes.Add("title", "Information");
			foreach (HtmlGenericControl ctrlMessage in stackUserMessages )
				tempUserMessage.Controls.Add( ctrlMessage);                        
			// Cleared after the controls are moved, so a second ShowMessages call in the same
			// request renders nothing.
			stackUserMessages.Clear();

			// UpdatePanel content is added through ContentTemplateContainer so that it is
			// refreshed on a partial postback.
			if (ctrl is UpdatePanel) {
				UpdatePanel upd = (UpdatePanel)ctrl;
				upd.ContentTemplateContainer.Controls.Add(tempUserMessage);
			}
			else {
				ctrl.Controls.Add(tempUserMessage);
			}

			StringBuilder js = new StringBuilder();
			// Yields showMessageDialog('#UserMessage', 'UserMessage');.
			js.AppendFormat("showMessageDialog('#{0}', '{0}');\n", dialogId, "information");
			RegisterClientScriptBlock(ctrl, dialogId, js.ToString());
		}

		protected void AddCssEntry(string cssUrl) {

			HtmlLink jsCssReference = new HtmlLink();
			jsCssReference.Attributes.Add( "href", Page.ResolveClientUrl(cssUrl) );
			jsCssReference.Attributes.Add("type", "text/css");
			jsCssReference.Attributes.Add("rel", "stylesheet");
			Page.Header.Controls.Add(jsCssReference);
		}

		protected void RegisterClientScriptInclude(string key, string jsUrl) {
			jsUrl = Page.ResolveClientUrl(jsUrl);
			ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), key, jsUrl);

		}

		protected void RegisterClientScriptBlock(string key, string jsText) {
			RegisterClientScriptBlock(Page, key, jsText);
		}

		protected void RegisterClientScriptBlock(System.Web.UI.Control ctrl, string key, string jsText) {
			ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), key, jsText, true);
		}

		#region error handling

		/// <summary>
		/// Logs the queued exceptions and shows a generic error message.
		/// </summary>
		public void HandleErrors () {
			HandleErrors( null );
		}

		/// <summary>
		/// pushes an exception to the stack, will get processed
		/// when HandleErrors is called.
		/// </summary>
		/// <param name="ex"></param>
		public void AppendError(Exception ex) {
			stackException.Push(ex);
		}

		/// <summary>
		/// Pops the errors off of the stack and shows an error message.
		/// </summary>
		/// <returns>always true</returns>
		public bool HandleErrors( Exception ex ) {
			// A lone ManagedException is shown with its own message and is not logged. If any
			// error is queued, everything goes through the logging path and the user sees the
			// generic message instead.
			if (ex is ManagedException && stackException.Count == 0) {
				ManagedException mEx = (ManagedException)ex;
				return HandleError(mEx);
			}
			else {
				if (!EventLog.SourceExists("PriderioExceptions"))
					EventLog.CreateEventSource("BasePage", "PriderioExceptions");

				// Pushed last so that it is popped and logged first.
				if (ex != null)
					stackException.Push(ex);

				StringBuilder strEx = new StringBuilder("Start Error Stack");
				Exception e;
				// Pops until the stack is empty, so each queued error is logged once, newest
				// first. Only the stack trace and type name are written, not the message.
				while (stackException.Count > 0) {
					// pop the exception off of the stack
					e = stackException.Pop();
					// write out the stacktrace to the event logs.
					strEx.AppendFormat("{0} Type = {1} \n", e.StackTrace, e.GetType().ToString());

				}

				// All drained errors go into one event log entry.
				EventLog.WriteEntry("PriderioExceptions", strEx.ToString(), EventLogEntryType.Error);

				// presents the dialog.
				ManagedException mEx = new ManagedException( "We were unable to fulfill your request");

				// Because the static type is ManagedException, this picks the overload that wraps
				// the script in document-ready when the target is a Page.
				return HandleError(mEx);
			}
		}

		/// <summary>
		/// method passes an exception to be displayed to the user.
		/// </summary>
		/// <returns></returns>
		public bool HandleError(ManagedException ex, Control ctrl) {
			HtmlGenericControl div = new HtmlGenericControl("div");
			div.Attributes.Add("id", "errorDialog");
			div.Attributes.Add("title", "Error Message");
			// The message is HTML-encoded, so any markup in it shows as text.
			div.InnerHtml = string.Format("<p>{0}</p>", HttpUtility.HtmlEncode(ex.Message));

			if (ctrl is UpdatePanel) {
				UpdatePanel upd = (UpdatePanel)ctrl;
				upd.ContentTemplateContainer.Controls.Add(div);
			}
			else {
				ctrl.Controls.Add(div);
			}

			StringBuilder js = new StringBuilder();

			if (ctrl is Page) {
				// On a full page the script is wrapped in jQuery's document-ready handler, so
				// showErrorDialog runs once the errorDialog div exists in the DOM.
				js.Append("$(document).ready(function() {");
				js.Append("showErrorDialog('errorDialog');\n");
				js.Append(" });");
			}
			else {
				js.Append("showErrorDialog('errorDialog');\n");
			}

			// With this fixed key, ScriptManager ignores a second error registration against the
			// same control type in one request.
			RegisterClientScriptBlock(ctrl, "errorDialog", js.ToString());
			return true;

		}

		public bool HandleError(Exception ex, Control ctrl) {
			HtmlGenericControl div = new HtmlGenericControl("div");
			div.Attributes.Add("id", "errorDialog");
			div.Attributes.Add("title", "Error Message");
			div.InnerHtml = string.Format("<p>{0}</p>", HttpUtility.HtmlEncode(ex.Message));

			if (ctrl is UpdatePanel) {
				UpdatePanel upd = (UpdatePanel)ctrl;
				upd.ContentTemplateContainer.Controls.Add(div);
			}
			else {
				ctrl.Controls.Add(div);
			}

			StringBuilder js = new StringBuilder();
			// Unlike the ManagedException overload, this one adds no document-ready wrapper, even
			// when ctrl is the Page.
			js.Append("showErrorDialog('errorDialog');\n");

			RegisterClientScriptBlock(ctrl, "errorDialog", js.ToString());
			return true;
		}

		public bool HandleError(ManagedException ex) {
			return HandleError(ex, Page);
		}

		public bool HandleError(Exception ex) {
			return HandleError(ex, Page);
		}

		#endregion




		/// <summary>
		/// Trims whitespace and keeps at most 10 characters, so "  abcdefghijkl " becomes
		/// "abcdefghij". A null value throws.
		/// </summary>
		protected string TrimField(string FieldValue) {
			FieldValue = FieldValue.Trim();
			if (FieldValue.Length > 10) {
				return FieldValue.Substring(0, 10);
			}
			else {
				return FieldValue;
			}
		}


	}
}
