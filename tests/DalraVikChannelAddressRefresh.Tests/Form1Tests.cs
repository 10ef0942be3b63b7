/*
 * Each test gets a fresh instance, so the constructor copies tenant.json to its own temp file,
 * starts TenantServer under mono on it and waits for the port, and Dispose stops the server and
 * deletes the file. Run queues Form1 onto one shared STA thread and runs the test's steps there.
 * Meanwhile a 100 ms timer calls Answer, which fills in the sign-in window, Form3 and the warning
 * box from the account, answerForm3 and warning fields. Assertions then read control texts through
 * Find and Rows, or reparse the tenant file to see what the server wrote.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ChannelAddresses.Tests
{
	// Drives Form1 as Program starts it, against the tenant stand-in server on a copy of stubs/tenant.json
	// (App.config points GraphUrl and ExchangeUrl at it), and answers its windows as a user would.
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// Answer compares window titles with this exactly, double space included, so a warning box
		/// with any other title would not be recorded in warning.
		/// </summary>
		private const string Warning = "Channel Address Refresh -  Warning";
		/// <summary>
		/// A separate file per test instance, so changes the server writes in one test never reach
		/// another.
		/// </summary>
		private readonly string tenantFile = Path.GetTempFileName();
		private readonly Process server;
		private string account = "admin@contoso.example";   // typed in the sign-in window; null: Cancel
		/// <summary>
		/// Null by default: a test whose steps make Form1 open Form3 must set it, or the timer tick
		/// throws.
		/// </summary>
		private Action<Form> answerForm3;
		private string warning;                              // the warning box's text, once it showed

		public Form1Tests()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			File.Copy(Path.Combine(dir, "tenant.json"), tenantFile, true);
			// The port must agree with the address App.config gives Form1.
			server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "TenantServer.exe") + "\" \"" + tenantFile + "\" http://127.0.0.1:5072/") { UseShellExecute = false });
			// Polls for up to 30 s until a TCP connection succeeds, so no test starts before the
			// listener is up.
			Assert.True(Wait(() =>
			{
				try
				{
					using (new TcpClient("127.0.0.1", 5072))
						return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}));
		}

		public void Dispose()
		{
			// Some tests kill the server themselves, hence the check; waiting for exit before
			// deleting means the server can no longer write the file.
			if (!server.HasExited)
				server.Kill();
			server.WaitForExit();
			File.Delete(tenantFile);
		}

		[Fact]
		public void StartUpShowsTenantUserAddressListContactsAndMailEnabledChannels()
		{
			Run(form =>
			{
				// The contacts caption changes only once Form1 has loaded, so the later assertions
				// see finished lists. The contacts General_Sales and Archive_Sales against the
				// channels Sales/General and Projects/General do not pair up, hence the mismatch
				// text.
				Assert.True(Wait(() => Find(form, "groupBoxContacts").Text == "Contacts (members of 'Team Channel Contacts' address list)"));
				Assert.True(Guid.TryParse(Find(form, "labelTenantID").Text.Substring("Tenant ID: ".Length), out _));
				Assert.Equal("Logged in user: admin@contoso.example", Find(form, "labelCurrentUser").Text);
				Assert.Equal(new[] { @"\Team Channels|Team Channel Contacts|2" }, Rows(form, "listViewAddressList"));
				Assert.Equal(new[] { "TC_DEMO_General_Sales|sales-general@teams.contoso.example|TC_DEMO_General_Sales@contoso.example", "TC_DEMO_Archive_Sales|sales-archive@teams.contoso.example|TC_DEMO_Archive_Sales@contoso.example" }, Rows(form, "listViewContacts"));
				Assert.Equal(new[] { "Sales|General|sales-general@teams.contoso.example", "Projects|General|projects-general@teams.contoso.example" }, Rows(form, "listViewChannels"));
				Assert.Equal("Contacts does not match team channels. You have to (re)create contacts.", Find(form, "labelCompare").Text);
			});
		}

		[Fact]
		public void TeamsOnTheNextGraphPageShowTheirChannels()
		{
			JObject tenant = JObject.Parse(File.ReadAllText(tenantFile));
			JArray groups = (JArray)tenant["groups"];
			for (int i = 0; i < 98; i++)
				groups.Add(new JObject { ["id"] = "team-" + i, ["displayName"] = "Team " + i, ["resourceProvisioningOptions"] = new JArray("Team"), ["channels"] = new JArray() });
			groups.Add(new JObject { ["id"] = "team-101", ["displayName"] = "Marketing", ["resourceProvisioningOptions"] = new JArray("Team"), ["channels"] = new JArray(new JObject { ["displayName"] = "General", ["email"] = "marketing-general@teams.contoso.example" }) });
			File.WriteAllText(tenantFile, tenant.ToString());
			Run(form =>
			{
				// The caption ends in the bracketed channel count only once the channels have
				// loaded.
				Assert.True(Wait(() => Find(form, "groupBoxChannels").Text.EndsWith("]")));
				Assert.Equal(new[] { "Sales|General|sales-general@teams.contoso.example", "Projects|General|projects-general@teams.contoso.example", "Marketing|General|marketing-general@teams.contoso.example" }, Rows(form, "listViewChannels"));
			});
		}

		[Fact]
		public void FirstRunWithoutTheListStartsAndRecreateContactsMakesIt()
		{
			JObject tenant = JObject.Parse(File.ReadAllText(tenantFile));
			tenant["addressLists"] = new JArray();
			File.WriteAllText(tenantFile, tenant.ToString());
			// Form3 keeps its defaults, so the new list's display name becomes "Team Channels", as
			// the last assertion expects.
			answerForm3 = form3 => form3.DialogResult = DialogResult.OK;
			Run(form =>
			{
				Assert.True(Wait(() => Find(form, "groupBoxChannels").Text == "Team Channels (only mail-enabled) [2]"));
				Assert.Null(warning);
				Assert.Empty(Rows(form, "listViewAddressList"));
				((Button)Find(form, "buttonCreate")).PerformClick();
				Assert.True(Wait(() => Find(form, "labelCompare").Text == "Contacts match team channels"));
				Assert.Equal(new[] { @"\Team Channels|Team Channels|2" }, Rows(form, "listViewAddressList"));
			});
		}

		[Fact]
		public void RecreateContactsMakesTheListAndOneContactPerChannel()
		{
			answerForm3 = form3 =>
			{
				Find(form3, "textBoxName").Text = "Channel Book";
				Find(form3, "comboBoxDomain").Text = "contoso.onmicrosoft.example";
				form3.DialogResult = DialogResult.OK;
			};
			Run(form =>
			{
				Loaded(form);
				((Button)Find(form, "buttonCreate")).PerformClick();
				Assert.True(Wait(() => Find(form, "labelCompare").Text == "Contacts match team channels"));

				JObject tenant = JObject.Parse(File.ReadAllText(tenantFile));
				Assert.Equal(@"\Team Channels|Channel Book", string.Join("|", tenant["addressLists"].Single()["Identity"], tenant["addressLists"].Single()["DisplayName"]));
				// Every channel becomes one contact: the channel email is the primary SMTP
				// address, the name at the chosen domain is a secondary smtp address, and Title is
				// "Team Channel". The old Archive contact is gone.
				Assert.Equal(new[] { "TC_DEMO_General_Sales|Team Channel|SMTP:sales-general@teams.contoso.example smtp:TC_DEMO_General_Sales@contoso.onmicrosoft.example", "TC_DEMO_General_Projects|Team Channel|SMTP:projects-general@teams.contoso.example smtp:TC_DEMO_General_Projects@contoso.onmicrosoft.example" },
					tenant["recipients"].Where(r => (string)r["RecipientType"] == "MailContact").Select(r => r["Name"] + "|" + r["Title"] + "|" + string.Join(" ", r["EmailAddresses"])));
				Assert.Equal(new[] { "TC_DEMO_General_Sales|sales-general@teams.contoso.example|TC_DEMO_General_Sales@contoso.onmicrosoft.example", "TC_DEMO_General_Projects|projects-general@teams.contoso.example|TC_DEMO_General_Projects@contoso.onmicrosoft.example" }, Rows(form, "listViewContacts"));
			});
		}

		[Fact]
		public void ModifyRenamesTheAddressList()
		{
			answerForm3 = form3 =>
			{
				// Form3, opened from the rename button, comes filled with the tenant's domain.
				Assert.Equal("contoso.example", Find(form3, "comboBoxDomain").Text);
				Find(form3, "textBoxName").Text = "Renamed";
				form3.DialogResult = DialogResult.OK;
			};
			Run(form =>
			{
				Loaded(form);
				((Button)Find(form, "buttonRename")).PerformClick();
				Assert.True(Wait(() => Rows(form, "listViewAddressList").SequenceEqual(new[] { @"\Team Channels|Renamed|2" })));
				Assert.Equal("Renamed", (string)JObject.Parse(File.ReadAllText(tenantFile))["addressLists"][0]["DisplayName"]);
			});
		}

		[Fact]
		public void ModifyWhenExchangeIsNotReachableWarnsAndCloses()
		{
			answerForm3 = form3 => form3.DialogResult = DialogResult.OK;
			Run(form =>
			{
				Loaded(form);
				// The server dies only after loading, so the failure comes from the rename's
				// Exchange call.
				server.Kill();
				server.WaitForExit();
				((Button)Find(form, "buttonRename")).PerformClick();
				Assert.True(Wait(() => form.IsDisposed));
				Assert.NotNull(warning);
			});
		}

		[Fact]
		public void RefreshAllShowsANewChannelAndMarksAStaleContact()
		{
			Run(form =>
			{
				Loaded(form);
				JObject tenant = JObject.Parse(File.ReadAllText(tenantFile));
				((JArray)tenant["groups"][1]["channels"]).Add(new JObject { ["id"] = "19:design", ["displayName"] = "Design", ["email"] = "projects-design@teams.contoso.example" });
				File.WriteAllText(tenantFile, tenant.ToString());

				((Button)Find(form, "buttonRefresh")).PerformClick();
				ListView contacts = (ListView)Find(form, "listViewContacts");
				// Red marks a contact with no matching channel; only the Archive contact is
				// expected, since the new Design channel has no contact yet.
				Assert.True(Wait(() => contacts.Items.Cast<ListViewItem>().Any(item => item.ForeColor == Color.Red)));
				Assert.Contains("Projects|Design|projects-design@teams.contoso.example", Rows(form, "listViewChannels"));
				Assert.Equal(new[] { "TC_DEMO_Archive_Sales" }, contacts.Items.Cast<ListViewItem>().Where(item => item.ForeColor == Color.Red).Select(item => item.Text));
				Assert.Equal("Contacts does not match team channels. You have to (re)create contacts.", Find(form, "labelCompare").Text);
			});
		}

		[Fact]
		public void ExitClosesTheWindow()
		{
			Run(form =>
			{
				Loaded(form);
				((Button)Find(form, "buttonExit")).PerformClick();
				Assert.True(Wait(() => form.IsDisposed));
			});
		}

		[Fact]
		public void ClickOnTenantLabelCopiesTheTenantId()
		{
			Run(form =>
			{
				Loaded(form);
				Control label = Find(form, "labelTenantID");
				// OnClick is protected, so it is called through reflection to stand for a mouse
				// click; the label's Tag holds the tenant id that should reach the clipboard.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(label, new object[] { EventArgs.Empty });
				Assert.Equal(label.Tag.ToString(), Clipboard.GetText());
			});
		}

		[Fact]
		public void CancelInSignInClosesWithoutMessage()
		{
			// Answer then cancels the sign-in, the stub throws OperationCanceledException, and
			// Form1 must close without a warning.
			account = null;
			Run(form =>
			{
				Assert.True(Wait(() => form.IsDisposed));
				Assert.Null(warning);
			});
		}

		[Fact]
		public void AccountWithoutAddressListsRoleGetsTheRoleGroupMessageAndCloses()
		{
			// This account is not in addressListAdmins, so the server reports every *-AddressList
			// cmdlet as not recognized.
			account = "user@contoso.example";
			Run(form =>
			{
				Assert.True(Wait(() => form.IsDisposed));
				Assert.StartsWith("It looks like user 'user@contoso.example' is not a member of any role group that has 'Address lists' role assigned.", warning);
			});
		}

		[Fact]
		public void CancelInForm3LeavesTheTenantAsItWas()
		{
			string before = File.ReadAllText(tenantFile);
			bool answered = false;
			answerForm3 = form3 =>
			{
				form3.DialogResult = DialogResult.Cancel;
				answered = true;
			};
			Run(form =>
			{
				Loaded(form);
				((Button)Find(form, "buttonCreate")).PerformClick();
				// The button is enabled again once the cancelled dialog is over. Because the
				// server rewrites the file only when a cmdlet changed something, the file must
				// match byte for byte.
				Assert.True(Wait(() => answered && Find(form, "buttonCreate").Enabled));
				Assert.Equal(before, File.ReadAllText(tenantFile));
				Assert.Equal(2, Rows(form, "listViewContacts").Length);
			});
		}

		[Fact]
		public void EmptyNameInForm3GivesTheDefaultDisplayName()
		{
			answerForm3 = form3 =>
			{
				Find(form3, "textBoxName").Text = string.Empty;
				form3.DialogResult = DialogResult.OK;
			};
			Run(form =>
			{
				Loaded(form);
				((Button)Find(form, "buttonCreate")).PerformClick();
				Assert.True(Wait(() => Find(form, "labelCompare").Text == "Contacts match team channels"));
				Assert.Equal("Team Channels", (string)JObject.Parse(File.ReadAllText(tenantFile))["addressLists"][0]["DisplayName"]);
			});
		}

		[Fact]
		public void ExchangeNotReachableWarnsAndCloses()
		{
			// Killed before Form1 starts, so its very first Exchange call fails.
			server.Kill();
			server.WaitForExit();
			Run(form =>
			{
				Assert.True(Wait(() => form.IsDisposed));
				Assert.StartsWith("Error: '", warning);
			});
		}

		// one STA thread with Windows Forms' synchronization context for all tests: Mono's context posts to the thread that made it first
		private static readonly BlockingCollection<Action> uiThread = StartUiThread();

		private static BlockingCollection<Action> StartUiThread()
		{
			BlockingCollection<Action> work = new BlockingCollection<Action>();
			Thread thread = new Thread(() =>
			{
				// Set before any form exists on the thread, so Form1's awaits resume on this
				// thread.
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
				// Blocks until the next test queues work; IsBackground keeps the thread from
				// holding the test host open.
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			}) { IsBackground = true };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return work;
		}

		// shows Form1, as Program runs it, and runs the steps on the UI thread
		private void Run(Action<Form1> steps)
		{
			// Failures on the UI thread are captured here and rethrown on the test thread with
			// their original stack trace.
			ExceptionDispatchInfo failure = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				uiThread.Add(() =>
				{
					Form1 form = new Form1();
					using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
					{
						// The timer ticks only while this thread pumps messages, in Wait's
						// DoEvents or inside a modal dialog's loop, which is how modal windows get
						// answered.
						timer.Tick += (sender, e) => Answer();
						timer.Start();
						try
						{
							form.Show();
							steps(form);
						}
						catch (Exception ex)
						{
							failure = ExceptionDispatchInfo.Capture(ex);
						}
						// Closes a Form1 the steps left open, so the next test does not find it
						// among the open forms.
						if (!form.IsDisposed)
							form.Close();
					}
					done.Set();
				});
				done.Wait();
			}
			failure?.Throw();
		}

		// answers the sign-in window, Form3 and the warning box as a user would
		private void Answer()
		{
			// Copied first, because closing a form changes Application.OpenForms during the loop.
			foreach (Form open in new ArrayList(Application.OpenForms))
			{
				if (open.Text == "Sign in")
				{
					Find(open, "textBoxAccount").Text = account ?? string.Empty;
					open.DialogResult = account == null ? DialogResult.Cancel : DialogResult.OK;
				}
				else if (open is Form3 && open.DialogResult == DialogResult.None)
				{
					answerForm3(open);
				}
				else if (open.Text == Warning)
				{
					// Reads a private field of the message box form through reflection; if the
					// runtime lacks it, GetField returns null and the tick throws.
					warning = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
					open.Close();
				}
			}
		}

		private static void Loaded(Form1 form)
		{
			// The contacts caption starting with "Contacts (members" is the sign that loading has
			// finished.
			Assert.True(Wait(() => Find(form, "groupBoxContacts").Text.StartsWith("Contacts (members")));
		}

		private static bool Wait(Func<bool> until)
		{
			// The condition is checked once more after the 30 s deadline, so one met just in time
			// still counts.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!until() && DateTime.Now < end)
			{
				// Wait runs on the UI thread itself, so pumping here keeps Form1's continuations
				// and the answer timer running.
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return until();
		}

		/// <summary>
		/// Single fails the test when the name is missing or found more than once.
		/// </summary>
		private static Control Find(Control parent, string name) => parent.Controls.Find(name, true).Single();

		private static string[] Rows(Form form, string listView) => ((ListView)Find(form, listView)).Items.Cast<ListViewItem>()
			.Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
	}
}
