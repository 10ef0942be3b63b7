// Stand-in server for Exchange Online (remote PowerShell) and Microsoft Graph, which cannot be reached here.
// Usage: TenantServer.exe DATAFILE URL, e.g. TenantServer.exe tenant.json http://127.0.0.1:5071/
// The data file is the tenant: every request reads it and every change writes it back.
// POST (any path): a PowerShell pipeline, {"commands":[{"name":..,"parameters":{..}}]}, answered with
// {"output":[..],"errors":[..]}; HTTP Basic authentication with an account of the tenant and "Bearer <token>".
// GET v1.0/groups?$filter=... (in pages of 100) and v1.0/teams/{id}/channels: Graph, with a bearer token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TenantServer
{
	internal static class Program
	{
		private static string dataFile;

		private static void Main(string[] args)
		{
			dataFile = args[0];
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args[1]);
			listener.Start();
			Console.WriteLine("Tenant stand-in on " + args[1] + " with " + dataFile);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					JObject tenant = JObject.Parse(File.ReadAllText(dataFile));
					if (context.Request.HttpMethod == "GET")
						Graph(context, tenant);
					else
						PowerShell(context, tenant);
				}
				catch (Exception ex)
				{
					Reply(context, 500, Error("InternalServerError", ex.Message));
				}
			}
		}

		private static void Reply(HttpListenerContext context, int status, JObject body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static JObject Error(string code, string message) => new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };

		// "Bearer <token>" with a token
		private static bool HasToken(string authorization) => authorization.StartsWith("Bearer ") && authorization.Trim().Length > "Bearer".Length;

		private static bool Same(JToken a, string b) => string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);

		//============= Microsoft Graph ===================================

		private static void Graph(HttpListenerContext context, JObject tenant)
		{
			string auth = context.Request.Headers["Authorization"] ?? string.Empty;
			// Any non-empty bearer token passes here; Microsoft Graph validates the token itself,
			// which this stub never does.
			if (!HasToken(auth))
			{
				Reply(context, 401, Error("InvalidAuthenticationToken", "Access token is empty."));
				return;
			}
			IEnumerable<JToken> groups = tenant["groups"];
			string path = context.Request.Url.AbsolutePath;
			Match teamChannels = Regex.Match(path, "/v1.0/teams/([^/]+)/channels$");
			if (path.EndsWith("/v1.0/groups"))
			{
				string filter = context.Request.QueryString["$filter"];
				if (filter != null)
				{
					// only the form that Form1 sends: property/Any(x:x eq 'value')
					Match any = Regex.Match(filter, @"^(\w+)/Any\(x:x eq '([^']*)'\)$", RegexOptions.IgnoreCase);
					if (!any.Success)
					{
						Reply(context, 400, Error("BadRequest", "Invalid filter clause"));
						return;
					}
					groups = groups.Where(g => g[any.Groups[1].Value] is JArray values && values.Any(v => Same(v, any.Groups[2].Value)));
				}
				// a page of 100 groups, as Graph gives without $top, with the link to the next page
				const int pageSize = 100;
				// The skip token is a plain numeric offset in this stub, whereas Graph's
				// $skiptoken is an opaque string.
				int skip = int.Parse(context.Request.QueryString["$skiptoken"] ?? "0");
				JObject page = new JObject { ["value"] = new JArray(groups.Skip(skip).Take(pageSize).Select(g => new JObject { ["id"] = g["id"], ["displayName"] = g["displayName"], ["resourceProvisioningOptions"] = g["resourceProvisioningOptions"] })) };
				if (groups.Count() > skip + pageSize)
					page["@odata.nextLink"] = context.Request.Url.GetLeftPart(UriPartial.Path) + "?" + (filter == null ? string.Empty : "$filter=" + Uri.EscapeDataString(filter) + "&") + "$skiptoken=" + (skip + pageSize);
				Reply(context, 200, page);
			}
			else if (teamChannels.Success)
			{
				JToken team = groups.FirstOrDefault(g => (string)g["id"] == teamChannels.Groups[1].Value && g["resourceProvisioningOptions"].Any(v => (string)v == "Team"));
				if (team == null)
					Reply(context, 404, Error("NotFound", "No team found with Group Id " + teamChannels.Groups[1].Value));
				else
					Reply(context, 200, new JObject { ["value"] = team["channels"] });
			}
			else
			{
				Reply(context, 404, Error("BadRequest", "Resource not found for the segment '" + path + "'."));
			}
		}

		//============= Exchange Online remote PowerShell ===================================

		private static void PowerShell(HttpListenerContext context, JObject tenant)
		{
			string auth = context.Request.Headers["Authorization"] ?? string.Empty;
			string[] credential = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(new[] { ':' }, 2) : null;
			// Any account listed in the tenant gets in with any non-empty bearer token as its
			// password; Exchange Online checks the token itself, which this stub does not.
			if (credential == null || credential.Length < 2 || !tenant["accounts"].Any(a => Same(a, credential[0])) || !HasToken(credential[1]))
			{
				Reply(context, 401, Error("AccessDenied", "Access is denied."));
				return;
			}
			bool addressListAdmin = tenant["addressListAdmins"].Any(a => Same(a, credential[0]));

			JObject request;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				request = JObject.Parse(reader.ReadToEnd());

			JArray errors = new JArray();
			List<JObject> output = null;
			bool changed = false;
			foreach (JObject command in request["commands"])
			{
				string name = (string)command["name"];
				Dictionary<string, JToken> parameters = ((JObject)command["parameters"]).Properties().ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
				try
				{
					// an account without the Address Lists role does not have the *-AddressList cmdlets
					if (!name.EndsWith("-AddressList", StringComparison.OrdinalIgnoreCase) || addressListAdmin)
						output = Run(tenant, name.ToLowerInvariant(), parameters, output, errors, ref changed);
					else
						output = null;
					if (output == null)
						throw new InvalidOperationException("The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
				}
				catch (Exception ex)
				{
					// a terminating error stops the pipeline
					errors.Add(ex.Message);
					output = new List<JObject>();
					break;
				}
			}
			if (changed)
				File.WriteAllText(dataFile, tenant.ToString());
			Reply(context, 200, new JObject { ["output"] = new JArray(output ?? new List<JObject>()), ["errors"] = errors });
		}

		// runs one cmdlet on the previous one's output (input); null when there is no such cmdlet
		private static List<JObject> Run(JObject tenant, string cmdlet, Dictionary<string, JToken> parameters, List<JObject> input, JArray errors, ref bool changed)
		{
			JArray addressLists = (JArray)tenant["addressLists"];
			JArray recipients = (JArray)tenant["recipients"];
			List<JObject> output = new List<JObject>();
			switch (cmdlet)
			{
				case "get-accepteddomain":
					return tenant["acceptedDomains"].Children<JObject>().ToList();
				case "get-addresslist":
					return parameters.ContainsKey("Identity") ? Find(addressLists.Children<JObject>(), parameters["Identity"], errors) : addressLists.Children<JObject>().ToList();
				case "new-addresslist":
					JObject addressList = new JObject { ["Identity"] = "\\" + parameters["Name"], ["Name"] = parameters["Name"], ["DisplayName"] = parameters["DisplayName"], ["RecipientFilter"] = parameters["RecipientFilter"] };
					addressLists.Add(addressList);
					changed = true;
					return new List<JObject> { addressList };
				case "remove-addresslist":
					foreach (JObject target in Find(addressLists.Children<JObject>(), parameters["Identity"], errors))
					{
						target.Remove();
						changed = true;
					}
					return output;
				case "get-recipient":
					// Only -eq comparisons joined by -and or -or, with parentheses, are
					// understood; Exchange's OPATH also has operators such as -ne, -like and -not,
					// which here end in a FormatException.
					List<string> tokens = Regex.Matches((string)parameters["Filter"], @"\(|\)|'[^']*'|[^\s()]+").Cast<Match>().Select(m => m.Value).ToList();
					return recipients.Children<JObject>().Where(r =>
					{
						int position = 0;
						return Opath(tokens, ref position, r);
					}).ToList();
				case "new-mailcontact":
					string address = (string)parameters["ExternalEmailAddress"];
					// Any DisplayName parameter is ignored and Title starts empty, whereas
					// New-MailContact in Exchange takes -DisplayName.
					JObject contact = new JObject
					{
						["Identity"] = parameters["Name"],
						["Name"] = parameters["Name"],
						["DisplayName"] = parameters["Name"],
						["RecipientType"] = "MailContact",
						["objectClass"] = "contact",
						["Title"] = string.Empty,
						["PrimarySmtpAddress"] = address,
						["EmailAddresses"] = new JArray("SMTP:" + address)
					};
					recipients.Add(contact);
					changed = true;
					return new List<JObject> { contact };
				case "set-contact":
				case "remove-mailcontact":
				case "set-mailcontact":
					// the piped objects, or the one that -Identity names
					IEnumerable<JToken> identities = input != null ? input.Select(o => o["Identity"]) : new[] { parameters["Identity"] };
					foreach (JObject target in identities.SelectMany(identity => Find(recipients.Children<JObject>().Where(r => (string)r["RecipientType"] == "MailContact"), identity, errors)).ToList())
					{
						if (cmdlet == "set-contact")
							target["Title"] = parameters["Title"];
						else if (cmdlet == "remove-mailcontact")
							target.Remove();
						else
							((JArray)target["EmailAddresses"]).Add(parameters["EmailAddresses"]["Add"]);
						changed = true;
					}
					return output;
				default:
					return null;
			}
		}

		private static List<JObject> Find(IEnumerable<JObject> objects, JToken identity, JArray errors)
		{
			List<JObject> found = objects.Where(o => Same(o["Identity"], (string)identity) || Same(o["Name"], (string)identity)).ToList();
			if (found.Count == 0)
				errors.Add("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
			return found;
		}

		// OPATH: (Property -eq 'value') joined by -and / -or, in parentheses, without regard to case
		private static bool Opath(List<string> tokens, ref int position, JObject recipient)
		{
			bool result = OpathAnd(tokens, ref position, recipient);
			while (position < tokens.Count && tokens[position].Equals("-or", StringComparison.OrdinalIgnoreCase))
			{
				position++;
				result = OpathAnd(tokens, ref position, recipient) | result;
			}
			return result;
		}

		private static bool OpathAnd(List<string> tokens, ref int position, JObject recipient)
		{
			bool result = OpathTerm(tokens, ref position, recipient);
			while (position < tokens.Count && tokens[position].Equals("-and", StringComparison.OrdinalIgnoreCase))
			{
				position++;
				result = OpathTerm(tokens, ref position, recipient) & result;
			}
			return result;
		}

		private static bool OpathTerm(List<string> tokens, ref int position, JObject recipient)
		{
			if (tokens[position] == "(")
			{
				position++;
				bool result = Opath(tokens, ref position, recipient);
				if (tokens[position++] != ")")
					throw new FormatException("Invalid filter: ')' expected.");
				return result;
			}
			if (!tokens[position + 1].Equals("-eq", StringComparison.OrdinalIgnoreCase) || !tokens[position + 2].StartsWith("'"))
				throw new FormatException("Invalid filter near '" + tokens[position] + "'.");
			string property = tokens[position];
			string value = tokens[position + 2].Trim('\'');
			position += 3;
			return Same(recipient.GetValue(property, StringComparison.OrdinalIgnoreCase) ?? string.Empty, value);
		}
	}
}
