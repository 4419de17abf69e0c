// Stand-in for the maker's web-service client: a small working HTTP client that posts a procedure call as JSON and reads back rows.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Veltafen.Client.Communicator
{
	public class WebServiceProxy
	{
		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public WebServiceProxy()
		{
		}

		public string WebServiceUrl { get; set; }

		/// <summary>Row 0 of the reply, an empty dictionary if there are no rows, or null on any failure.</summary>
		public Dictionary<string, string> Query(string interfaceId, string action, string[] parameters)
		{
			List<Dictionary<string, string>> rows = QueryList(interfaceId, action, parameters);
			if (rows == null)
				return null;
			return rows.Count > 0 ? rows[0] : new Dictionary<string, string>();
		}

		/// <summary>The rows of the reply, or null on any failure (no connection, timeout, non-200, bad JSON).</summary>
		public List<Dictionary<string, string>> QueryList(string interfaceId, string action, string[] parameters)
		{
			try
			{
				string body = JsonSerializer.Serialize(new Dictionary<string, object>
				{
					{ "id", interfaceId },
					{ "proc", action },
					{ "params", parameters ?? new string[0] }
				});
				using (var request = new HttpRequestMessage(HttpMethod.Post, WebServiceUrl))
				{
					request.Content = new StringContent(body, Encoding.UTF8, "application/json");
					using (HttpResponseMessage response = Http.Send(request))
					{
						if (response.StatusCode != HttpStatusCode.OK)
							return null;
						string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						return ParseRows(text);
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static List<Dictionary<string, string>> ParseRows(string text)
		{
			using (JsonDocument doc = JsonDocument.Parse(text))
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Array)
					return null;
				var rows = new List<Dictionary<string, string>>();
				foreach (JsonElement item in doc.RootElement.EnumerateArray())
				{
					if (item.ValueKind != JsonValueKind.Object)
						return null;
					var row = new Dictionary<string, string>();
					foreach (JsonProperty p in item.EnumerateObject())
					{
						JsonValueKind k = p.Value.ValueKind;
						row[p.Name] = k == JsonValueKind.String ? p.Value.GetString()
							: k == JsonValueKind.Null ? null : p.Value.GetRawText();
					}
					rows.Add(row);
				}
				return rows;
			}
		}
	}
}
