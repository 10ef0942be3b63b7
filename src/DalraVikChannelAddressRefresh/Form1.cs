/*
 * Signs the user in with ADAL, lists every team's mail-enabled channels from Microsoft Graph, and
 * uses a remote Exchange PowerShell runspace to read and rebuild the address list with identity
 * "\Team Channels" and the mail contacts that sFilter selects. On load,
 * GetAuthoritativeDomains_AddressList_Contacts opens the runspace and reads accepted domains, the
 * address list and its contacts. GetGroupsUsingGraph then fills the channel list and compares it
 * with the contacts. The list views double as the data store between steps: later commands read
 * channel names and addresses back out of them. Every long step is wrapped in
 * StartAction/EndAction, and any returned error goes through ShowErrAndClose, which ends the
 * application.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Net.Mail;
using System.Configuration;

namespace ChannelAddresses
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Redirect URI for the interactive sign-in of a native client.
		/// </summary>
		private const string sRedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
		/// <summary>
		/// The common authority lets an account from any tenant sign in; the actual tenant is read
		/// from the token result.
		/// </summary>
		private const string sAuthority = "https://login.microsoftonline.com/common";

		/// <summary>
		/// Used to read, remove and describe the list. new-addresslist creates it with Name "Team
		/// Channels", so this identity finds it again after a rebuild.
		/// </summary>
		private const string sAddressListIdentity = @"\Team Channels";
		/// <summary>
		/// OPATH filter that serves as the list's RecipientFilter and as the Get-recipient filter.
		/// It selects contacts whose Title is 'Team Channel'; Set-contact gives each created
		/// contact that Title. An existing list counts only if its RecipientFilter equals this
		/// string, compared case-insensitively.
		/// </summary>
		private const string sFilter = "((Title -eq 'Team Channel') -and (objectClass -eq 'contact'))";
		/// <summary>
		/// Matched with Contains against error text, so a missing list is treated as "nothing
		/// there" rather than as a failure.
		/// </summary>
		private const string sNotFound = "couldn't be found";	// error of a cmdlet whose object does not exist, e.g. no address list yet

		/// <summary>
		/// Created on first use in GetAccessToken and kept for the form's lifetime, so its token
		/// cache allows silent acquisition on later calls.
		/// </summary>
		private AuthenticationContext _authContext = null;
		//=================Powershell======================================

		private Collection<PSObject> accepteddomains = null;

		/// <summary>
		/// Remote Exchange runspace, created on load and recreated by CheckRS when it is null;
		/// closed and disposed in Form1_FormClosing.
		/// </summary>
		private Runspace rs = null;
		/// <summary>
		/// Only the accepted-domain pipeline is kept here; every other command uses a local
		/// pipeline in a using block.
		/// </summary>
		private Pipeline pl = null;

		/// <summary>
		/// Built in GetAuthoritativeDomains_AddressList_Contacts. CheckRS reuses it to create a
		/// replacement runspace, so it must be set before CheckRS runs.
		/// </summary>
		private WSManConnectionInfo connectionInfo = null;

		/// <summary>
		/// Shared tooltip for the tenant and user labels, showing the raw value stored in each
		/// label's Tag.
		/// </summary>
		private readonly ToolTip ToolTip1 = new ToolTip();

		/// <summary>
		/// Puts the product version into the status strip and takes the window title from
		/// Program.sAppName.
		/// </summary>
		public Form1()
		{
			InitializeComponent();

			toolStripStatusLabelVersion.Text = " Version " + Application.ProductVersion + "  ";

			this.Text = Program.sAppName;
		}
		/// <summary>
		/// With blnPS true, targets the Exchange resource with the shell client id; with false,
		/// Graph with its own client id. It tries the cache silently first and then an interactive
		/// prompt. It returns the token and the signed-in UPN and also updates both header labels.
		/// </summary>
		private async Task<(string AccessToken, string UserName)> GetAccessToken(bool blnPS)
		{
			// ExchangeManagementShellappID
			string sClientId = "<exchange-management-shell-client-id>";

			string sErr = string.Empty;
			string sRetUserName = string.Empty;
			string sRetToken = string.Empty;
			string sResource = "https://outlook.office365.com";
			Exception ex = null;
			AuthenticationResult authResult = null;

			if (_authContext == null)
				_authContext = new AuthenticationContext(sAuthority);

			if (!blnPS)
			{
				sResource = "https://graph.microsoft.com";
				sClientId = "<graph-client-id>";
			}

			// Silent attempt from the cache comes first. A failure, such as an empty cache on the
			// first call, is only recorded, and control falls through to the interactive attempt.
			if (authResult == null)
			{
				try
				{
					authResult = await _authContext.AcquireTokenSilentAsync(sResource, sClientId);
				}
				catch (Exception ex1)
				{
					sErr = ex1.Message;
					ex = ex1;

				}
			}

			if (authResult == null)
			{
				try
				{
					if (authResult == null)
					{
						// PromptBehavior.Auto shows the sign-in window only when the cache can't
						// satisfy the request.
						authResult = await _authContext.AcquireTokenAsync(sResource, sClientId, new Uri(sRedirectUri), new PlatformParameters(PromptBehavior.Auto), UserIdentifier.AnyUser, null);
						// Silent Graph request for the user who just signed in. Its result is not
						// kept. If it throws, authResult is already set, so the check below clears
						// the error instead of rethrowing.
						await _authContext.AcquireTokenSilentAsync("https://graph.microsoft.com", sClientId, new UserIdentifier(authResult.UserInfo.DisplayableId, UserIdentifierType.RequiredDisplayableId));
					}
				}
				catch (Exception ex2)
				{
					sErr = ex2.Message;
					ex = ex2;
				}
			}
			// Rethrows the last exception only when no token was obtained at all. An earlier
			// failure followed by a successful attempt is discarded.
			if (!string.IsNullOrEmpty(sErr))
			{
				if (ex != null)
				{
					if (authResult == null)
						throw ex;
					else
						sErr = string.Empty;
				}
			}

			string sTenantId = "Tenant ID: ";
			string sCurrentUser = "Logged in user: ";
			if (string.IsNullOrEmpty(sErr))
			if (authResult != null)
			{// token aquired
				// The Tags hold the raw tenant id and UPN for the tooltips and the
				// copy-to-clipboard click handlers.
				labelTenantID.Tag = authResult.TenantId;
				sTenantId += labelTenantID.Tag;

				labelCurrentUser.Tag = authResult.UserInfo.DisplayableId;
				sCurrentUser += authResult.UserInfo.DisplayableId;		

				try 
				{
					sRetToken = authResult.AccessToken;
				}
				catch { }
				try
				{
					sRetUserName = authResult.UserInfo.DisplayableId;
				}
				catch { }

			}
			labelTenantID.Text = sTenantId;
			string sTmp = string.Empty;
			try
			{
				// Tag is null until a sign-in succeeds; ToString then throws and is caught,
				// leaving sTmp empty so no tooltip is set.
				sTmp = labelTenantID.Tag.ToString();
			}
			catch { }

			if (!string.IsNullOrEmpty(sTmp))
					ToolTip1.SetToolTip(labelTenantID, sTmp + "\nClick to copy to clipboard");

			labelCurrentUser.Text = sCurrentUser;
			sTmp = string.Empty;
			try
			{
				sTmp = labelCurrentUser.Tag.ToString();
			}
			catch { }

			if (!string.IsNullOrEmpty(sTmp))
				ToolTip1.SetToolTip(labelCurrentUser, sTmp + "\nClick to copy to clipboard");

			return (sRetToken, sRetUserName);
		}
		/// <summary>
		/// Runs the Exchange step first. The Graph step runs only when the Exchange step returns no
		/// error. Exceptions thrown inside the awaited calls, including a rethrown sign-in failure,
		/// are caught here and passed as text to ShowErrAndClose.
		/// </summary>
		private async void Form1_Load(object sender, EventArgs e)
		{
			StartAction();

			string sErr = string.Empty;

			try
			{
				sErr = await GetAuthoritativeDomains_AddressList_Contacts();
				if (string.IsNullOrEmpty(sErr))
				{
					sErr = await GetGroupsUsingGraph();

					SetGroupboxContactsText();
				}
			}
			catch (Exception ex)
			{
				// Matches the exception text exactly. A cancelled prompt becomes the sentinel
				// "authentication_canceled", which closes the app without a message box.
				if (ex.Message == "User canceled authentication")
				{
					sErr = "authentication_canceled";
				}
				else
				{
					sErr = "Error: '" + ex.Message + "'";
				}
			}

			ShowErrAndClose(sErr);
		}
		/// <summary>
		/// Empty error: returns and the form stays open. The sentinel: closes silently. Any other
		/// text: shows a warning, then closes.
		/// </summary>
		private void ShowErrAndClose(string sErr)
		{
			if (!string.IsNullOrEmpty(sErr))
			{
				if (sErr != "authentication_canceled")
				{
					string sCap = Program.sAppName + " -  Warning";
					sErr = sErr + Environment.NewLine + Environment.NewLine + "After clicking button 'OK' the application will be closed." + Environment.NewLine + "Try to run the application again.";
					MessageBox.Show(sErr, sCap, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}

				// close this app
				this.Close();
			}
		}

		/// <summary>
		/// Connects to Exchange PowerShell with the user's token, then runs Get-AcceptedDomain,
		/// Get-AddressList and Get-Recipient. It fills the address-list row and the contacts list,
		/// and returns the last relevant error text, or an empty string.
		/// </summary>
		private async Task<string> GetAuthoritativeDomains_AddressList_Contacts()
		{
			StartAction();

			string sErrMsg = string.Empty;
			(string Password, string AdminUserName) = await GetAccessToken(true);

			// The password field carries "Bearer " plus the token and is sent with the Basic
			// mechanism set below; the user name is the signed-in UPN.
			Password = "Bearer " + Password;

			// PSCredential only accepts a SecureString, so the string is copied in character by
			// character.
			System.Security.SecureString secureString = new System.Security.SecureString();
			foreach (char c in Password)
			{
				secureString.AppendChar(c);
			}

			PSCredential credential = new PSCredential(AdminUserName, secureString);
			// ExchangeUrl comes from the appSettings section of the application config. A missing
			// key makes new Uri(null) throw, and Form1_Load catches it.
			this.connectionInfo = new WSManConnectionInfo(new Uri(ConfigurationManager.AppSettings["ExchangeUrl"]), "http://schemas.microsoft.com/powershell/Microsoft.Exchange",credential);
			this.connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
			this.connectionInfo.SkipCACheck = false;
			this.connectionInfo.SkipCNCheck = false;
			this.connectionInfo.NoEncryption = false;
			this.connectionInfo.MaximumConnectionRedirectionCount = 4;
			System.Management.Automation.Remoting.PSSessionOption option = new System.Management.Automation.Remoting.PSSessionOption();
			// A two-hour idle timeout keeps the remote session usable between button clicks.
			option.IdleTimeout = TimeSpan.FromHours(2);
			this.connectionInfo.SetSessionOptions(option);
			// A runspace is created only when none exists. An existing one is reused, and the new
			// connectionInfo only affects runspaces that CheckRS creates later.
			if (this.rs == null)
			{
				this.rs = RunspaceFactory.CreateRunspace(this.connectionInfo);
				this.rs.Open();
			}
			if (this.rs != null)
			{
				Command cmd = new Command("Get-accepteddomain");
				using (this.pl = rs.CreatePipeline())
				{
					pl.Commands.Add(cmd);
					(string sError, Collection<PSObject> PSOutput) = RunInvoke(this.pl);
					sErrMsg = sError;
					// Stored for Form3, which offers these domains when the list is rebuilt.
					this.accepteddomains = PSOutput;
				}

				// address list
				cmd = new Command("get-addresslist");
				cmd.Parameters.Add("Identity", sAddressListIdentity);

				Collection<PSObject> AddressLists;
				using (Pipeline pl = rs.CreatePipeline())
				{
					pl.Commands.Clear();
					pl.Commands.Add(cmd);
					(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
					// A "couldn't be found" error means no list exists yet. It is not treated as
					// an error; the output is then empty and both list views stay empty.
					sErrMsg = sError.Contains(sNotFound) ? string.Empty : sError;
					AddressLists = PSOutput;
				}
				if (AddressLists != null)
				{
					foreach (PSObject AddressList in AddressLists)
					{
						string sDisplayName = string.Empty;
						string sRecipientFilter = string.Empty;
						try
						{
							sDisplayName = AddressList.Properties["DisplayName"].Value.ToString();
						}
						catch { }

						try
						{
							sRecipientFilter = AddressList.Properties["RecipientFilter"].Value.ToString();
						}
						catch { }

						// Only a list with a display name and exactly this filter
						// (case-insensitive) is shown. Otherwise the loop stops and no row is
						// added.
						if (string.IsNullOrEmpty(sDisplayName) || string.Compare(sRecipientFilter, sFilter, true) != 0)
							break;

						// Row columns: identity, display name, member count.
						ListViewItem lvi = listViewAddressList.Items.Add(sAddressListIdentity);
						lvi.SubItems.Add(sDisplayName);


						// Members are found by running the same filter as a recipient query, not
						// by reading the list's own membership.
						cmd = new Command("Get-recipient");
						cmd.Parameters.Add("filter", sFilter);

						Collection<PSObject> members;
						using (Pipeline pl = rs.CreatePipeline())
						{
							pl.Commands.Clear();
							pl.Commands.Add(cmd);
							(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
							sErrMsg = sError;
							members = PSOutput;
						}
						int iMembersN = 0;
						if (members == null)
						{
							lvi.SubItems.Add(iMembersN.ToString());     // empty cell
						}
						else {
							iMembersN = members.Count;
						}
						lvi.SubItems.Add(iMembersN.ToString());

						for (int i = 0; i < iMembersN; i++)
						{
							string sContIdentity = string.Empty;
							string sContDisplayName = string.Empty;
							string sContPrimarySMTPAddress = string.Empty;
							string sContSecondarySMTPAddress = string.Empty;
							string sContProxyAddresses = null;
							string[] ArrContProxyAddresses = null;
							try
							{
								sContIdentity = members[i].Properties["Identity"].Value.ToString();
							}
							catch { }

							try
							{
								sContDisplayName = members[i].Properties["DisplayName"].Value.ToString();
							}
							catch { }

							try
							{
								sContPrimarySMTPAddress = members[i].Properties["PrimarySMTPAddress"].Value.ToString();
							}
							catch { }

							try
							{
								sContProxyAddresses = members[i].Properties["EmailAddresses"].Value.ToString();
							}
							catch { }

							bool blnCont = true;
							// On load, the channel list is still empty because Graph runs
							// afterwards. blnCont therefore stays true, and no contact is marked
							// red in this method.
							if (!string.IsNullOrEmpty(sContProxyAddresses))
							{
								// check whether the contact is in channel addresses list - match primary address
								if (listViewChannels.Items != null && listViewChannels.Items.Count > 0)
								{
									blnCont = false;
									foreach (ListViewItem lviC in listViewChannels.Items)
									{
										// 3rd column is e-mail addres
										if (string.Compare(sContPrimarySMTPAddress, lviC.SubItems[2].Text, true) == 0)
										{
											blnCont = true;
											break;
										}
									}
								}

								try
								{
									// Split() with no arguments splits on white space.
									ArrContProxyAddresses = sContProxyAddresses.Split();
								}
								catch { }

								if (ArrContProxyAddresses != null)
								{
									for (int j = 0; j < ArrContProxyAddresses.Length; j++)
									{
										// Exchange marks the primary address with uppercase
										// "SMTP:" and secondary ones with lowercase "smtp:". The
										// first lowercase entry is shown without its prefix, e.g.
										// "SMTP:a@x smtp:b@y" gives "b@y".
										if (ArrContProxyAddresses[j].StartsWith("smtp:"))
										{
											sContSecondarySMTPAddress = ArrContProxyAddresses[j].Substring(5).Trim();
											break;
										}
									}
								}
							}

							// Columns: display name, primary address, secondary address. Tag keeps
							// the Exchange identity. Red means the primary address is not among
							// the channel e-mails.
							lvi = listViewContacts.Items.Add(sContDisplayName);
							lvi.UseItemStyleForSubItems = true;
							if (!blnCont)
								// not in adress LIst
							{
								lvi.ForeColor = Color.Red;
							}
							else {
								lvi.ForeColor = listViewContacts.ForeColor;
							}
							lvi.Tag = sContIdentity;
							lvi.SubItems.Add(sContPrimarySMTPAddress);
							lvi.SubItems.Add(sContSecondarySMTPAddress);
							sContProxyAddresses = null;
							ArrContProxyAddresses = null;
						}
						break;		// just FIRST!!!
					}
				}
			}
			// Turns a "cmdlet not recognized" error into a hint about the user's role groups.
			sErrMsg = CheckAddressRoleGroup(sErrMsg, AdminUserName);
			EndAction();
			return sErrMsg;
		}
		
		/// <summary>
		/// Exchange exposes only the cmdlets the user's roles allow. A case-insensitive prefix
		/// match on that error replaces the message; any other text is returned unchanged.
		/// </summary>
		private string CheckAddressRoleGroup(string sErrMsg, string sUserName)
		{
			// The term 'Get-AddressList' is not recognized as the name of a cmdlet
			if (sErrMsg.StartsWith("The term 'Get-AddressList' is not recognized as the name of a cmdlet", StringComparison.OrdinalIgnoreCase))
			{
				sErrMsg = "It looks like user '" + sUserName + "' is not a member of any role group that has 'Address lists' role assigned.";
			}
			return sErrMsg;
		}

		/// <summary>
		/// Invokes the pipeline and returns its output together with the text of the first error
		/// record, or the exception message. When nothing failed, the error is an empty string,
		/// never null, so callers can call Contains on it directly. Output may still come back when
		/// non-terminating errors occurred.
		/// </summary>
		private (string Error, Collection<PSObject> PSOutput) RunInvoke(Pipeline pl)
		{
			string sErr = string.Empty;
			Collection<PSObject> PSOutput = null;

			try
			{
				try
				{
					PSOutput = pl.Invoke();
					if (pl.HadErrors)
					{
						Collection<object> ej = pl.Error.ReadToEnd();
						if (ej != null)
							foreach (object o in ej)
							{
								sErr = o.ToString();
								break;
							}
					}
				}
				catch (Exception ex)
				{
					sErr = ex.Message;
				}
			}
			finally
			{
				// Stop runs even after a failed Invoke.
				pl.Stop();
			}

			return (sErr, PSOutput);
		}
		/// <summary>
		/// Every channel e-mail must appear exactly once among the contacts' primary addresses,
		/// compared case-insensitively and trimmed. Two contacts with one channel's address give 2
		/// and fail the check. Contacts that match no channel are not checked, and an empty channel
		/// list always matches.
		/// </summary>
		private void CompareChannelsWithContacts()
		{
			bool blnRet = true;

			// compare number and e-mail adresses - this should be enough
			for (int i = 0; i < listViewChannels.Items.Count; i++)
			{
				// compare 3rd column in both listWiews
				string sMail = listViewChannels.Items[i].SubItems[2].Text.Trim();
				int iFound = 0;
				for (int j = 0; j < listViewContacts.Items.Count; j++)
				{
					string sMail2= listViewContacts.Items[j].SubItems[1].Text.Trim();
					if (string.Compare(sMail2, sMail, true) == 0)
					{
						iFound++;
					}
				}
				// must be ONE
				if (iFound != 1)
				{
					// some were not there
					blnRet = false;
					break;
				}
			}
			if (blnRet)
			{
				// no more checks
				labelCompare.ForeColor = Color.Green;
				labelCompare.BackColor = Color.LightGray;
				labelCompare.Text = "Contacts match team channels";

			}
			else
			{
				labelCompare.ForeColor = Control.DefaultForeColor; // default color of text
				labelCompare.BackColor = Color.Yellow;
				labelCompare.Text = "Contacts does not match team channels. You have to (re)create contacts.";
			}
		}

		/// <summary>
		/// Clears the channel list, gets a Graph token, and reads all teams page by page. It then
		/// reads each team's channels and adds only rows that have a team name, channel name and
		/// e-mail. Channels without an e-mail address are therefore left out. On success it runs
		/// the comparison, and it always updates the group box count.
		/// </summary>
		private async Task<string> GetGroupsUsingGraph()
		{
			string sErrMsg = string.Empty;
			listViewChannels.Items.Clear();
			StartAction();

			(string accessTokenGraph, _) = await GetAccessToken(false);
			if (string.IsNullOrEmpty(accessTokenGraph))
			{
				sErrMsg = "Module GetGroupsUsingGraph - error retrieving access token.";
			}
			else
			{
				// Parsing the response using JSON.NET
				JObject jResult = null;
				JObject jResultChannel = null;

				// all teams of the tenant
				string graphRequest = ConfigurationManager.AppSettings["GraphUrl"] + "groups?$filter=resourceProvisioningOptions/Any(x:x eq 'Team')";
				HttpClient client = new HttpClient();

				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, graphRequest);

				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessTokenGraph);

				try
				{
					HttpResponseMessage response = await client.SendAsync(request);
					response.EnsureSuccessStatusCode();
					string content = await response.Content.ReadAsStringAsync();
					jResult = JObject.Parse(content);

					// the teams come in pages: add the teams of each next page
					string sNextLink = (string)jResult["@odata.nextLink"];
					// Each nextLink page's "value" array is appended to the first page's array
					// (Merge defaults to concatenation), so the loop below sees every team.
					while (!string.IsNullOrEmpty(sNextLink))
					{
						HttpRequestMessage requestNext = new HttpRequestMessage(HttpMethod.Get, sNextLink);
						requestNext.Headers.Authorization = request.Headers.Authorization;
						response = await client.SendAsync(requestNext);
						response.EnsureSuccessStatusCode();
						JObject jResultNext = JObject.Parse(await response.Content.ReadAsStringAsync());
						((JArray)jResult["value"]).Merge(jResultNext["value"]);
						sNextLink = (string)jResultNext["@odata.nextLink"];
					}
				}
				catch (Exception ex)
				{
					sErrMsg = "Module GetGroupsUsingGraph - error: " + ex.Message;
				}

				if (string.IsNullOrEmpty(sErrMsg))
				{
					// get all teams
					foreach (JToken jToken in jResult["value"])
					{
						JObject result = (JObject)jToken;

						string sTeamDisplayName = string.Empty;
						try
						{
							sTeamDisplayName = (string)result["displayName"];
						}
						catch { }
					   


						string sGroupId = string.Empty;
						try
						{
							sGroupId = (string)result["id"];
						}
						catch { }

						// foreach team - check team channels
						graphRequest = ConfigurationManager.AppSettings["GraphUrl"] + "teams/" + sGroupId + "/channels";
						HttpRequestMessage requestChannel = new HttpRequestMessage(HttpMethod.Get, graphRequest);
						requestChannel.Headers.Authorization = request.Headers.Authorization;

						try
						{
							HttpResponseMessage response = await client.SendAsync(requestChannel);
							response.EnsureSuccessStatusCode();
							string content = await response.Content.ReadAsStringAsync();
							jResultChannel = JObject.Parse(content);
						}
						catch (Exception ex)
						{
							sErrMsg = "Module GetGroupsUsingGraph - error: " + ex.Message;
						}

						if (string.IsNullOrEmpty(sErrMsg))
						{
							JToken rchannels = jResultChannel["value"];
							if (rchannels != null)
							foreach (JToken jTokenChannel in jResultChannel["value"])
							{

								JObject resultChannel = (JObject)jTokenChannel;
								{
									string sChannelDisplayName = string.Empty;
									try
									{
										sChannelDisplayName = (string)resultChannel["displayName"];
									}
									catch { }

									string sChannelEmail = string.Empty;
									try
									{
										sChannelEmail = (string)resultChannel["email"];
									}
									catch { }

									if (!string.IsNullOrEmpty(sTeamDisplayName) && !string.IsNullOrEmpty(sChannelDisplayName) && !string.IsNullOrEmpty(sChannelEmail))
									{
										//Add channel
										ListViewItem lvi = listViewChannels.Items.Add(sTeamDisplayName);
										lvi.SubItems.Add(sChannelDisplayName);
										lvi.SubItems.Add(sChannelEmail);
									}
								}
							}
						}
					}
					
				}


				// The comparison runs only when every Graph request succeeded.
				if (string.IsNullOrEmpty(sErrMsg))
				{
					CompareChannelsWithContacts();
				}
			}

			int i = 0;
			try
			{
				i = listViewChannels.Items.Count;
			}
			catch { }

			// The title shows the number of listed channels, e.g. "[3]".
			groupBoxChannels.Text = "Team Channels (only mail-enabled) [" + i.ToString() + "]";

			EndAction();
			return sErrMsg;
		}
		//============= events ===================================

		private void StartAction()
		{
			// Wait cursor, yellow status text, hidden comparison label, and disabled action
			// buttons while work runs on the UI thread. Refresh repaints immediately so the change
			// is visible before the awaited calls.
			this.Cursor = Cursors.WaitCursor;
			toolStripStatusLabelEmpty.BackColor = Color.Yellow;
			toolStripStatusLabelEmpty.Text = "Please wait...";
			labelCompare.Visible = false;
			buttonCreate.Enabled = false;
			buttonRefresh.Enabled = false;
			buttonRename.Enabled = false;
			this.Refresh();
		}

		private void EndAction()
		{

			// Reverses StartAction. Nested callers such as GetTeamChannelAddressList call it too,
			// so the buttons can be enabled before the outer action ends.
			this.Cursor = Cursors.Default;
			toolStripStatusLabelEmpty.BackColor = SystemColors.Control;
			toolStripStatusLabelEmpty.Text = string.Empty;
			labelCompare.Visible = true;
			buttonCreate.Enabled = true;
			buttonRefresh.Enabled = true;
			buttonRename.Enabled = true;
			this.Refresh();
		}

		private void ButtonExit_Click(object sender, EventArgs e)
		{
			// Closing runs Form1_FormClosing, which releases the runspace.
			this.Close();
		}
		/// <summary>
		/// On success, updates the contacts title and the comparison label from the rebuilt lists;
		/// any error closes the app.
		/// </summary>
		private async void ButtonCreate_Click(object sender, EventArgs e)
		{
			string sErr = await RecreateAddressList();
			ShowErrAndClose(sErr);
			SetGroupboxContactsText();
			CompareChannelsWithContacts();
		}

		/// <summary>
		/// Opens Form3 for a display name and domain. On OK, it removes the list and all filtered
		/// contacts, creates the list again, and creates one contact per channel. It optionally
		/// adds a secondary address to each contact, then reloads. Each stage runs only when the
		/// previous one left sErrMsg empty. Within the contact loops, sErrMsg holds the last
		/// command's result.
		/// </summary>
		private async Task<string> RecreateAddressList()
		{
			StartAction();

			string sDisplayName = string.Empty;
			string sErrMsg = string.Empty;

			labelCompare.Text = string.Empty;
			labelCompare.ForeColor = Control.DefaultForeColor; // default color of text							
			labelCompare.BackColor = Color.LightGray;

			(string Password, string AdminUserName) = await GetAccessToken(true);

			Password = "Bearer " + Password;
			System.Security.SecureString secureString = new System.Security.SecureString();
			foreach (char c in Password)
			{
				secureString.AppendChar(c);
			}

			PSCredential credential = new PSCredential(AdminUserName, secureString);

			// When the runspace is broken, CheckRS returns null with an error. Nothing is changed,
			// and the caller closes the app with that message.
			rs = CheckRS(rs, out sErrMsg);

			if (string.IsNullOrEmpty(sErrMsg))
				if (rs != null)
					if (rs.RunspaceStateInfo.State == RunspaceState.Opened)
					{
						DialogResult dRes = DialogResult.Cancel;
						try
						{
							// get original Display Name
							sDisplayName = listViewAddressList.Items[0].SubItems[1].Text.Trim();
						}
						catch { }

						// contact: custom@<domain as per email of contacts>
						string sDomain = string.Empty;
						try
						{
							// The domain is preselected from the first contact's secondary address
							// (third column). With no contacts or no secondary address, it stays
							// empty.
							MailAddress address = new MailAddress(listViewContacts.Items[0].SubItems[2].Text.Trim());
							sDomain = address.Host;
						}
						catch { }


						// Restores the normal cursor and buttons while the modal dialog is open;
						// StartAction is called again afterwards.
						EndAction();

						using (Form3 frm3 = new Form3(sDisplayName, accepteddomains, sDomain))
						{
							dRes = frm3.ShowDialog();
							sDisplayName = frm3.textBoxName.Text.Trim();
							sDomain = frm3.comboBoxDomain.Text;
						}

						StartAction();

						// An empty display name falls back to "Team Channels".
						if (string.IsNullOrEmpty(sDisplayName))
							sDisplayName = "Team Channels";

						if (dRes == DialogResult.OK)
						{
							// full destructive and destroy
							listViewAddressList.Items.Clear();
							listViewContacts.Items.Clear();
							this.groupBoxContacts.Text = "Contacts";
							this.Refresh();

							StartAction();

							// remove address list
							Command cmd = new Command("remove-addresslist");
							Command cmdContact = null;
							cmd.Parameters.Add("Identity", sAddressListIdentity);
							// Confirm false suppresses the prompt, which a remote runspace without
							// a host could not answer.
							cmd.Parameters.Add("Confirm", false);
							Collection<PSObject> results;
							using (Pipeline pl = rs.CreatePipeline())
							{
								pl.Commands.Add(cmd);
								(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
								sErrMsg = sError.Contains(sNotFound) ? string.Empty : sError;
								results = PSOutput;
							}

							if (string.IsNullOrEmpty(sErrMsg))
							{
								// remove all of the filtered contacts.
								cmd = new Command("Get-recipient");
								cmd.Parameters.Add("filter", sFilter);

								cmdContact = new Command("remove-mailcontact");
								cmdContact.Parameters.Add("Confirm", false);

								using (Pipeline pl = rs.CreatePipeline())
								{
									pl.Commands.Clear();
									pl.Commands.Add(cmd);
									pl.Commands.Add(cmdContact);
									(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
									sErrMsg = sError;
									results = PSOutput;
								}
							}

							// create addresslist
							if (string.IsNullOrEmpty(sErrMsg))
							{
								cmd = new Command("new-addresslist");
								// Name "Team Channels" is what makes sAddressListIdentity find
								// this list later.
								cmd.Parameters.Add("Name", "Team Channels");
								cmd.Parameters.Add("DisplayName", sDisplayName);
								cmd.Parameters.Add("RecipientFilter", sFilter);

								using (Pipeline pl = rs.CreatePipeline())
								{
									pl.Commands.Clear();
									pl.Commands.Add(cmd);
									(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
									sErrMsg = sError;

									results = PSOutput;
								}
							}
							// create contacts
							if (string.IsNullOrEmpty(sErrMsg))
							{
								// create contacts
								if (listViewChannels.Items.Count > 0)
								{
									for (int i = 0; i < listViewChannels.Items.Count; i++)
									{
										string sTeamName = listViewChannels.Items[i].Text;
										string sChanName = listViewChannels.Items[i].SubItems[1].Text;
										string sChanAddress = listViewChannels.Items[i].SubItems[2].Text;
										if (!string.IsNullOrEmpty(sChanName) && !string.IsNullOrEmpty(sTeamName) && !string.IsNullOrEmpty(sChanAddress))
										{
											// For example, channel "General" of team "Sales" gives
											// "TC_DEMO_General_Sales". The second loop rebuilds
											// the same name as the Identity, so both must stay
											// identical.
											string sName = "TC_DEMO_" + sChanName + "_" + sTeamName;

											cmd = new Command("new-mailcontact");
											cmd.Parameters.Add("Name", sName);
											cmd.Parameters.Add("ExternalEmailAddress", sChanAddress);
											// The new contact is piped into Set-contact. Its Title
											// "Team Channel" puts it under sFilter and therefore
											// into the list.
											cmdContact = new Command("Set-contact");
											cmdContact.Parameters.Add("Title", "Team Channel");

											using (Pipeline pl = rs.CreatePipeline())
											{
												pl.Commands.Clear();
												pl.Commands.Add(cmd);
												pl.Commands.Add(cmdContact);
												(string sError, Collection<PSObject> PSOutput)  = RunInvoke(pl);
												sErrMsg = sError;
												results = PSOutput;
											}
										}
									}

									if (!string.IsNullOrEmpty(sDomain))
									{
										for (int i = 0; i < listViewChannels.Items.Count; i++)
										{
											string sTeamName = listViewChannels.Items[i].Text;
											string sChanName = listViewChannels.Items[i].SubItems[1].Text;

											if (!string.IsNullOrEmpty(sChanName) && !string.IsNullOrEmpty(sTeamName))
											{
												string sName = "TC_DEMO_" + sChanName + "_" + sTeamName;

												// The lowercase prefix adds a secondary address, so
												// the channel address stays primary.
												string sContSecondarySMTPAddress = "smtp:" + sName + "@" + sDomain;
												// Contact via PS
												cmd = new Command("set-mailcontact");
												cmd.Parameters.Add("Identity", sName);
												// Passing @{Add=...} adds to the multi-valued
												// EmailAddresses instead of replacing it.
												Hashtable proxyAddresses = new Hashtable();
												proxyAddresses.Add("Add", sContSecondarySMTPAddress);
												cmd.Parameters.Add("EmailAddresses", proxyAddresses);
												proxyAddresses = null;

												using (Pipeline pl = rs.CreatePipeline())
												{
													pl.Commands.Clear();
													pl.Commands.Add(cmd);
													(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
													sErrMsg = sError;
													results = PSOutput;
												}											
											}											
										}
									}
									if (string.IsNullOrEmpty(sErrMsg))
									{
										// Reloads the list and contacts so the view and comparison
										// reflect what was created.
										sErrMsg = await GetTeamChannelAddressList();
									}
								}
							}
						}
					}

			EndAction();
			return sErrMsg;
		}

		/// <summary>
		/// Null: a new runspace is built from connectionInfo. Opened: returned as is. BeforeOpen:
		/// opened here. Any other state: closed, disposed and returned as null with the error
		/// "Runspace is broken.", plus any exception message.
		/// </summary>
		private Runspace CheckRS(Runspace rs, out string sErr)
		{
			sErr = string.Empty;
			if (rs == null)		// removed when it was broken: a new one
				rs = RunspaceFactory.CreateRunspace(this.connectionInfo);
			if (rs.RunspaceStateInfo.State == RunspaceState.Opened)
			{
				// all is fine
			}
			else if (rs.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
			{
				rs.Open();
			}
			else
			{
				// runspace is broken or closing
				sErr = "Runspace is broken."
					;
				// remove runspace
				try
				{
					rs.Close();
					rs.Dispose();
					GC.Collect();
				}
				catch (Exception ex)
				{
					sErr = sErr + Environment.NewLine + ex.Message;
				}
				finally
				{
					rs = null;
				}
			}
			return rs;
		}
		/// <summary>
		/// Rereads the address list and its contacts through the existing runspace. The token call
		/// also refreshes the tenant and user labels, which ButtonRefresh_Click blanks first.
		/// Unlike the load path, the red marking always checks the channel list, which is filled by
		/// then.
		/// </summary>
		private async Task<string> GetTeamChannelAddressList()
		{
			this.listViewAddressList.Items.Clear();
			this.listViewContacts.Items.Clear();

			StartAction();
			Cursor.Current = Cursors.WaitCursor;
			// Lets the wait cursor and the cleared lists paint before the remote calls.
			Application.DoEvents();

			(string Password, string AdminUserName) = await GetAccessToken(true);

			Password = "Bearer " + Password;
			System.Security.SecureString secureString = new System.Security.SecureString();
			foreach (char c in Password)
			{
				secureString.AppendChar(c);
			}

			PSCredential credential = new PSCredential(AdminUserName, secureString);


			string sErrMsg = string.Empty;
			rs = CheckRS(rs, out sErrMsg);

			if (string.IsNullOrEmpty(sErrMsg))
				if (rs != null)
					if (rs.RunspaceStateInfo.State == RunspaceState.Opened)
					{
						Command cmd = new Command("get-addresslist");
						cmd.Parameters.Add("Identity", sAddressListIdentity);
						Collection<PSObject> AddressLists;
						using (Pipeline pl = rs.CreatePipeline())
						{
							pl.Commands.Add(cmd);
							(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
							sErrMsg = sError.Contains(sNotFound) ? string.Empty : sError;
							AddressLists = PSOutput;
						}
						if (AddressLists != null)
						{
							foreach (PSObject AddressList in AddressLists)
							{
								string sDisplayName = string.Empty;
								string sRecipientFilter = string.Empty;
								try
								{
									sDisplayName = AddressList.Properties["DisplayName"].Value.ToString();
								}
								catch { }

								try
								{
									sRecipientFilter = AddressList.Properties["RecipientFilter"].Value.ToString();
								}
								catch { }

								if (string.IsNullOrEmpty(sDisplayName) || string.Compare(sRecipientFilter, sFilter, true) != 0)
									break;

								//=====================
								ListViewItem lvi = listViewAddressList.Items.Add(sAddressListIdentity);
								lvi.SubItems.Add(sDisplayName);									
								//=====================

								cmd = new Command("Get-recipient");
								cmd.Parameters.Add("filter", sFilter);
								Collection<PSObject> members;
								using (Pipeline pl = rs.CreatePipeline())
								{
									pl.Commands.Clear();
									pl.Commands.Add(cmd);
									(string sError, Collection<PSObject> PSOutput) = RunInvoke(pl);
									sErrMsg = sError;
									members = PSOutput;
								}
								int i = 0;		// number of contacts
								try
								{
									// With no members, members is null; Count throws and is
									// caught, so the count stays 0 and no contact rows are added.
									i = members.Count;
								}
								catch { }
								lvi.SubItems.Add(i.ToString());

								// all contacts
								for (int j = 0; j < i; j++)
								{
									string sContIdentity = string.Empty;
									string sContDisplayName = string.Empty;
									string sContPrimarySMTPAddress = string.Empty;
									string sContSecondarySMTPAddress = string.Empty;
									string sContProxyAddresses = null;
									string[] ArrContProxyAddresses = null;
									try
									{
										sContIdentity = members[j].Properties["Identity"].Value.ToString();
									}
									catch { }

									try
									{
										sContDisplayName = members[j].Properties["DisplayName"].Value.ToString();
									}
									catch { }

									try
									{
										sContPrimarySMTPAddress = members[j].Properties["PrimarySMTPAddress"].Value.ToString();
									}
									catch { }

									try
									{
										sContProxyAddresses = members[j].Properties["EmailAddresses"].Value.ToString();
									}
									catch { }

									// check whether the contact is in channel addresses list - match primary address
									bool blnCont = false;
									foreach (ListViewItem lviC in listViewChannels.Items)
									{
										// 3rd column is e-mail addres
										if (string.Compare(sContPrimarySMTPAddress, lviC.SubItems[2].Text, true) == 0)
										{
											blnCont = true;
											break;
										}
									}
									if (!string.IsNullOrEmpty(sContProxyAddresses))
									{
										try
										{
											ArrContProxyAddresses = sContProxyAddresses.Split();
										}
										catch { }

										if (ArrContProxyAddresses != null)
										{
											for (int k = 0; k < ArrContProxyAddresses.Length; k++)
											{
												if (ArrContProxyAddresses[k].StartsWith("smtp:"))
												{
													sContSecondarySMTPAddress = ArrContProxyAddresses[k].Substring(5).Trim();
													break;
												}
											}
										}
									}

									lvi = listViewContacts.Items.Add(sContDisplayName);
									lvi.UseItemStyleForSubItems = true;
									if (!blnCont)
									// not in adress LIst
									{
										lvi.ForeColor = Color.Red;
									}
									else {
										lvi.ForeColor = listViewContacts.ForeColor;
									}
									lvi.Tag = sContIdentity;
									lvi.SubItems.Add(sContPrimarySMTPAddress);
									lvi.SubItems.Add(sContSecondarySMTPAddress);
									sContProxyAddresses = null;
									ArrContProxyAddresses = null;
								}
								break;		// just FIRST!!!
							}
						}
						sErrMsg = CheckAddressRoleGroup(sErrMsg, AdminUserName);
					}
			EndAction();
			return sErrMsg;
		}

		/// <summary>
		/// Channels are reloaded before the address list, so contact colouring and the comparison
		/// use fresh channel data. The address list is read only if Graph succeeded.
		/// </summary>
		private async void ButtonRefresh_Click(object sender, EventArgs e)
		{
			labelCurrentUser.Text = string.Empty;
			groupBoxChannels.Text = "Team Channels (only mail-enabled)";
			string sErr = await GetGroupsUsingGraph();
			if (string.IsNullOrEmpty(sErr))
			sErr = await GetTeamChannelAddressList();

			ShowErrAndClose(sErr);
			SetGroupboxContactsText();
			CompareChannelsWithContacts();
		}

		/// <summary>
		/// Uses the display name in the first address-list row. With no row, or an empty name, the
		/// title is plain "Contacts".
		/// </summary>
		private void SetGroupboxContactsText()
		{
			string sText = "Contacts";
			if (listViewAddressList.Items.Count > 0)
			{
				sText = listViewAddressList.Items[0].SubItems[1].Text;
				if (!string.IsNullOrEmpty(sText))
				{
					sText = "Contacts (members of '" + sText + "' address list)";
				}

			}
			this.groupBoxContacts.Text = sText;
		}

		/// <summary>
		/// Runs the same rebuild as ButtonCreate_Click but does not refresh the contacts title or
		/// the comparison label afterwards.
		/// </summary>
		private async void ButtonRename_Click(object sender, EventArgs e)
		{
			string sErr = await RecreateAddressList();
			ShowErrAndClose(sErr);
		}

		/// <summary>
		/// Each release step has its own try, so a failure in one does not skip the others.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (rs != null)
			{
				try
				{
					rs.Close();
				}
				catch { }
				try
				{
					rs.Dispose();

				}
				catch { }
			}
			if (pl != null) {
				try
				{
					pl.Dispose();
				}
				catch { }
			}
		}

		private void LabelTenantID_Click(object sender, EventArgs e)
		{
			try
			{
				// Tag is null before a successful sign-in; the resulting exception is ignored.
				Clipboard.SetText(labelTenantID.Tag.ToString());
			}
			catch { }
		}

		private void LabelCurrentUser_Click(object sender, EventArgs e)
		{
			try
			{
				Clipboard.SetText(labelCurrentUser.Tag.ToString());
			}
			catch { }
		}

		private void ToolStripStatusLabelLink_Click(object sender, EventArgs e)
		{
			try
			{
				// Process.Start opens the address stored in Tag with the system's default handler.
				System.Diagnostics.Process.Start(toolStripStatusLabelLink.Tag.ToString());
			}
			catch { }
		}

		/// <summary>
		/// Empty handler still subscribed in InitializeComponent; removing it also requires
		/// removing that subscription.
		/// </summary>
		private void groupBoxAddressList_Enter(object sender, EventArgs e)
		{

		}

		private void groupBoxContacts_Enter(object sender, EventArgs e)
		{

		}
	}
}
