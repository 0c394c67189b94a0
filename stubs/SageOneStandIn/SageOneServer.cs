// stands in for the Sage One Accounting API (TaxInvoice/Save): an HttpListener that keeps each posted invoice in
// memory, gives it the next ID and answers with the invoice and its ID as JSON. as the API, it wants the apikey and
// companyid query parameters, and answers a body that is not an invoice (a customer and at least one line) with
// HTTP 400 and the validation message.
// run: mono SageOneStandIn.exe http://127.0.0.1:PORT/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SageOneStandIn
{
	public class SageOneServer
	{
		HttpListener mListener = new HttpListener();

		// the saved invoices, in the order posted
		public readonly List<JObject> Invoices = new List<JObject>();

		public SageOneServer(string pUrl)
		{
			mListener.Prefixes.Add(pUrl);
		}

		static void Main(string[] pArgs)
		{
			new SageOneServer(pArgs[0]).Start();
			Console.WriteLine("Sage One stand-in listening on " + pArgs[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		#region Listening
		public SageOneServer Start()
		{
			mListener.Start();
			new Thread(listen) { IsBackground = true }.Start();
			return this;
		}

		public void Stop()
		{
			mListener.Close();
		}

		void listen()
		{
			while (true)
			{
				HttpListenerContext lContext;
				try
				{
					lContext = mListener.GetContext();
				}
				catch (Exception)
				{
					// stopped
					return;
				}
				answer(lContext);
			}
		}
		#endregion

		#region TaxInvoice/Save
		void answer(HttpListenerContext pContext)
		{
			HttpListenerRequest lRequest = pContext.Request;
			string lBody = new StreamReader(lRequest.InputStream, Encoding.UTF8).ReadToEnd();
			JObject lInvoice = parse(lBody);
			if (lRequest.HttpMethod != "POST" || !lRequest.Url.AbsolutePath.EndsWith("/TaxInvoice/Save"))
			{
				write(pContext, 404, "No such method.");
			}
			else if (string.IsNullOrEmpty(lRequest.QueryString["apikey"]) || string.IsNullOrEmpty(lRequest.QueryString["companyid"]))
			{
				write(pContext, 401, "The apikey and companyid are required.");
			}
			else if (lInvoice == null || lInvoice["CustomerId"]?.Type != JTokenType.Integer || (int)lInvoice["CustomerId"] <= 0)
			{
				write(pContext, 400, "The invoice's customer is required.");
			}
			else if (!(lInvoice["Lines"] is JArray lLines) || lLines.Count == 0)
			{
				write(pContext, 400, "The invoice must have at least one line.");
			}
			else
			{
				lInvoice["ID"] = Invoices.Count + 1;
				Invoices.Add(lInvoice);
				Console.WriteLine("TaxInvoice/Save: saved " + lInvoice["Reference"] + " as ID " + lInvoice["ID"]);
				write(pContext, 200, lInvoice.ToString());
			}
		}

		static JObject parse(string pBody)
		{
			try
			{
				return JObject.Parse(pBody);
			}
			catch (Exception)
			{
				return null;
			}
		}

		static void write(HttpListenerContext pContext, int pStatus, string pText)
		{
			byte[] lBytes = Encoding.UTF8.GetBytes(pText);
			pContext.Response.StatusCode = pStatus;
			pContext.Response.ContentType = pStatus == 200 ? "application/json" : "text/plain";
			pContext.Response.KeepAlive = false;
			pContext.Response.ContentLength64 = lBytes.Length;
			pContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
			pContext.Response.Close();
		}
		#endregion
	}
}
