// Stand-in for System.Management.Automation (Windows PowerShell remoting), which does not run here.
// Only the members that Form1 calls. A real client: Open and Invoke POST the pipeline as JSON,
// {"commands":[{"name":..,"parameters":{..}}]}, to the connection's URI with the credential as HTTP
// Basic authentication; the answer is {"output":[{..}],"errors":[".."]}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
	public class PSObject
	{
		public PSObject(JObject properties)
		{
			foreach (JProperty property in properties.Properties())
				Properties.Add(property.Name, new PSPropertyInfo { Value = ToValue(property.Value) });
		}

		public PSMemberInfoCollection<PSPropertyInfo> Properties { get; } = new PSMemberInfoCollection<PSPropertyInfo>();

		private static object ToValue(JToken token)
		{
			if (token is JArray array)
			{
				PSListValue list = new PSListValue();
				foreach (JToken item in array)
					list.Add(ToValue(item));
				return list;
			}
			return (token as JValue)?.Value;
		}

		// a list prints as PowerShell prints it: its items joined by one space
		private class PSListValue : ArrayList
		{
			public override string ToString() => string.Join(" ", ToArray());
		}
	}

	public class PSPropertyInfo
	{
		public object Value { get; internal set; }
	}

	public class PSMemberInfoCollection<T> where T : class
	{
		private readonly Dictionary<string, T> members = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

		internal void Add(string name, T member) => members[name] = member;

		public T this[string name] => members.TryGetValue(name, out T member) ? member : null;
	}

	public class PSCredential
	{
		public PSCredential(string userName, SecureString password)
		{
			UserName = userName;
			Password = password;
		}

		public string UserName { get; }
		public SecureString Password { get; }
	}
}

namespace System.Management.Automation.Remoting
{
	public class PSSessionOption
	{
		public TimeSpan IdleTimeout { get; set; }
	}
}

namespace System.Management.Automation.Runspaces
{
	public enum AuthenticationMechanism { Basic }

	public enum RunspaceState { BeforeOpen, Opened, Closed, Broken }

	public class WSManConnectionInfo
	{
		/// <summary>
		/// The shellUri argument is ignored in this stub, whereas the real class uses it to choose
		/// the remote shell.
		/// </summary>
		public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
		{
			ConnectionUri = uri;
			Credential = credential;
		}

		public Uri ConnectionUri { get; }
		public PSCredential Credential { get; }
		/// <summary>
		/// These settings are stored but never read by Send in this stub, unlike the real class,
		/// where they change how the connection is made.
		/// </summary>
		public AuthenticationMechanism AuthenticationMechanism { get; set; }
		public bool SkipCACheck { get; set; }
		public bool SkipCNCheck { get; set; }
		public bool NoEncryption { get; set; }
		public int MaximumConnectionRedirectionCount { get; set; }

		// one HTTP request a pipeline: there is no session to keep open
		public void SetSessionOptions(PSSessionOption options) { }
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) => new Runspace(connectionInfo);
	}

	public class RunspaceStateInfo
	{
		public RunspaceState State { get; internal set; }
	}

	public class Runspace : IDisposable
	{
		private readonly WSManConnectionInfo connectionInfo;

		internal Runspace(WSManConnectionInfo connectionInfo) => this.connectionInfo = connectionInfo;

		public RunspaceStateInfo RunspaceStateInfo { get; } = new RunspaceStateInfo { State = RunspaceState.BeforeOpen };

		public void Open()
		{
			try
			{
				// Opening here sends one request with an empty command list; the real runspace
				// opens a remote session instead.
				Send(new JArray());
				RunspaceStateInfo.State = RunspaceState.Opened;
			}
			catch
			{
				RunspaceStateInfo.State = RunspaceState.Broken;
				throw;
			}
		}

		public void Close() => RunspaceStateInfo.State = RunspaceState.Closed;

		public void Dispose() => Close();

		public Pipeline CreatePipeline() => new Pipeline(this);

		internal JObject Send(JArray commands)
		{
			NetworkCredential credential = new NetworkCredential(connectionInfo.Credential.UserName, connectionInfo.Credential.Password);
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
				return JObject.Parse(client.UploadString(connectionInfo.ConnectionUri, new JObject { ["commands"] = commands }.ToString()));
			}
		}
	}

	public class Command
	{
		public Command(string command) => CommandText = command;

		public string CommandText { get; }
		public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
	}

	public class PipelineReader<T>
	{
		internal Collection<T> Items { get; } = new Collection<T>();

		public Collection<T> ReadToEnd() => new Collection<T>(Items.ToList());
	}

	public class Pipeline : IDisposable
	{
		private readonly Runspace runspace;

		internal Pipeline(Runspace runspace) => this.runspace = runspace;

		public Collection<Command> Commands { get; } = new Collection<Command>();
		public PipelineReader<object> Error { get; } = new PipelineReader<object>();
		public bool HadErrors => Error.Items.Count > 0;

		public Collection<PSObject> Invoke()
		{
			JArray commands = new JArray(Commands.Select(c => new JObject { ["name"] = c.CommandText, ["parameters"] = JObject.FromObject(c.Parameters) }));
			JObject answer = runspace.Send(commands);
			foreach (JToken error in answer["errors"])
				Error.Items.Add((string)error);
			return new Collection<PSObject>(answer["output"].Select(o => new PSObject((JObject)o)).ToList());
		}

		/// <summary>
		/// Stop does nothing in this stub, whereas the real Pipeline stops a running invocation.
		/// </summary>
		public void Stop() { }

		public void Dispose() { }
	}
}
