using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Xunit;

namespace Valnelix.Tests.UI
{
	[Collection("UI")]
	public class WizardFormTests
	{
		private static PWWizardPage AddPage(WizardForm wizard, string name, int index, List<string> shown)
		{
			PWWizardPage page = new PWWizardPage();
			page.Name = name;
			page.IndicatorText = "{" + name + "}";
			page.PageIndex = index;
			// OnShow also fires when a page is left. The sign records whether the page was visible
			// at that moment.
			page.OnShow += delegate(object sender, PageHandledEventArgs e) { shown.Add(name + (page.Visible ? "+" : "-")); };
			wizard.AddPage(page);
			return page;
		}

		private static void Pump()
		{
			// Several passes, so that messages queued by earlier ones are handled too.
			for (int i = 0; i < 10; i++)
				Application.DoEvents();
		}

		[Fact]
		public void StepsThroughItsPagesPassingHiddenOnesAndGoesBack()
		{
			List<string> shown = new List<string>();
			using (WizardForm wizard = new WizardForm())
			{
				PWWizardPage welcome = AddPage(wizard, "WelcomePage", 0, shown);
				PWWizardPage types = AddPage(wizard, "TypePage", 1, shown);
				types.Hidden = true;
				// TypePage is hidden, so Next from the welcome page lands on this page (checked
				// below).
				PWWizardPage finish = AddPage(wizard, "FinishPage", 1, shown);
				wizard.Show();
				Pump();
				// The first page comes up by itself; the other pages have loaded without OnShow.
				Assert.Equal(new[] { "WelcomePage+" }, shown);
				// The first page has nothing to go back to, and Finish belongs to the last page.
				Assert.Equal(WizardForm.NavigationButtons.Next | WizardForm.NavigationButtons.Cancel, wizard.EnabledNavigationButtons);

				wizard.ToNextPage();
				Assert.True(finish.Visible);
				Assert.False(types.Visible);
				Assert.Equal(WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Finish | WizardForm.NavigationButtons.Cancel, wizard.EnabledNavigationButtons);

				// GotoPage can show a hidden page directly. GoBack then retraces the pages in the
				// order they were visited: TypePage, FinishPage, WelcomePage.
				wizard.GotoPage("TypePage");
				wizard.GoBack();
				wizard.GoBack();
				Assert.True(welcome.Visible);
				Assert.Equal(new[] { "WelcomePage+", "WelcomePage-", "FinishPage+", "FinishPage-", "TypePage+", "TypePage-", "FinishPage+", "FinishPage-", "WelcomePage+" }, shown);
				wizard.Close();
			}
		}

		[Fact]
		public void APageCancelsNextOrNamesTheNextPage()
		{
			List<string> shown = new List<string>();
			using (WizardForm wizard = new WizardForm())
			{
				PWWizardPage tree = AddPage(wizard, "ModulesTreePage", 0, shown);
				PWWizardPage module = AddPage(wizard, "EthernetModulePage", 1, shown);
				PWWizardPage configure = AddPage(wizard, "ConfigureModulePage", 2, shown);
				tree.NextPageName = "ConfigureModulePage";
				// The first Next is cancelled and must leave the wizard on this page. After that,
				// NextPageName passes over EthernetModulePage.
				bool cancel = true;
				tree.BeforeNextPage += delegate(object sender, System.ComponentModel.CancelEventArgs e) { e.Cancel = cancel; };
				bool loaded = false;
				configure.Load += delegate { loaded = true; };
				wizard.Show();
				Pump();
				// Pages load before the wizard first goes to them, so what a page sets up in its
				// Load doesn't undo what the page before handed over.
				Assert.True(loaded);

				wizard.ToNextPage();
				Assert.True(tree.Visible);
				cancel = false;
				wizard.ToNextPage();
				Assert.True(configure.Visible);
				Assert.False(module.Visible);
				wizard.Close();
			}
		}
	}
}
