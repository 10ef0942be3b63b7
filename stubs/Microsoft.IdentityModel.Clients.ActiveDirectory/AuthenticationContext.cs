// Plain stand-in for Microsoft.IdentityModel.Clients.ActiveDirectory (ADAL, Azure AD sign-in), which
// needs Internet Explorer's browser control and Azure AD. Only the members that Form1 calls. The first
// interactive sign-in in a context asks for the account in a small window; after that the context signs
// the same account in without asking. Tokens are opaque; the tenant id is a GUID made from the account's domain.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
	public enum PromptBehavior { Auto }

	public enum UserIdentifierType { RequiredDisplayableId }

	public class PlatformParameters
	{
		// Auto is the only behaviour: ask once a context, then sign the same account in without asking
		public PlatformParameters(PromptBehavior promptBehavior) { }
	}

	public class UserIdentifier
	{
		public static readonly UserIdentifier AnyUser = new UserIdentifier(null, UserIdentifierType.RequiredDisplayableId);

		public UserIdentifier(string id, UserIdentifierType type) => Id = id;

		public string Id { get; }
	}

	public class UserInfo
	{
		public string DisplayableId { get; internal set; }
	}

	public class AuthenticationResult
	{
		public string AccessToken { get; internal set; }
		public string TenantId { get; internal set; }
		public UserInfo UserInfo { get; internal set; }
	}

	public class AuthenticationContext
	{
		private string account;

		public AuthenticationContext(string authority) { }

		public Task<AuthenticationResult> AcquireTokenSilentAsync(string resource, string clientId) => AcquireTokenSilentAsync(resource, clientId, UserIdentifier.AnyUser);

		public async Task<AuthenticationResult> AcquireTokenSilentAsync(string resource, string clientId, UserIdentifier userId)
		{
			await Task.Yield();
			if (account == null || (userId.Id != null && !string.Equals(userId.Id, account, StringComparison.OrdinalIgnoreCase)))
				throw new InvalidOperationException("Failed to acquire token silently as no token was found in the cache. Call method AcquireToken");
			return Result();
		}

		public async Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, PlatformParameters parameters, UserIdentifier userId, string extraQueryParameters)
		{
			await Task.Yield();
			if (account == null)
			{
				string typed = AskAccount();
				if (string.IsNullOrWhiteSpace(typed))
					throw new OperationCanceledException("User canceled authentication");
				account = typed.Trim();
			}
			return Result();
		}

		private AuthenticationResult Result()
		{
			byte[] domain = Encoding.UTF8.GetBytes(account.Substring(account.IndexOf('@') + 1).ToLowerInvariant());
			using (MD5 md5 = MD5.Create())
				return new AuthenticationResult
				{
					AccessToken = Guid.NewGuid().ToString("N"),
					TenantId = new Guid(md5.ComputeHash(domain)).ToString(),
					UserInfo = new UserInfo { DisplayableId = account }
				};
		}

		private static string AskAccount()
		{
			using (Form form = new Form { Text = "Sign in", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new System.Drawing.Size(300, 80), StartPosition = FormStartPosition.CenterScreen })
			{
				TextBox textBoxAccount = new TextBox { Name = "textBoxAccount", Location = new System.Drawing.Point(12, 12), Width = 276 };
				Button buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(132, 45) };
				Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(213, 45) };
				form.Controls.AddRange(new Control[] { textBoxAccount, buttonOK, buttonCancel });
				form.AcceptButton = buttonOK;
				form.CancelButton = buttonCancel;
				return form.ShowDialog() == DialogResult.OK ? textBoxAccount.Text : null;
			}
		}
	}
}
