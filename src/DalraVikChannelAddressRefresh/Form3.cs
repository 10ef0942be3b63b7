/*
 * Fills a dialog with the given display name and a domain box listing each accepted domain's
 * DomainName, skipping objects whose value can't be read, then puts the given domain in the box's
 * text.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Windows.Forms;

namespace ChannelAddresses
{
	public partial class Form3 : Form
	{
		public Form3(string sDisplayName, Collection<PSObject> accepteddomains, string sDomain)
		{
			InitializeComponent();

			this.Text = Program.sAppName;
			textBoxName.Text = sDisplayName;

			if (accepteddomains != null)
			{
				foreach (PSObject accepteddomain in accepteddomains)
				{
					try
					{
						comboBoxDomain.Items.Add(accepteddomain.Properties["DomainName"].Value.ToString());
					}
					catch { }
				}
			}
			comboBoxDomain.Text = sDomain;
		}
	}
}
