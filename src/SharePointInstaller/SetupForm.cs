/*
 * Runs a three-page wizard. On first show it runs the system checks and enables Next only if none
 * failed. Next then shows the action choice with web application targets, and Next again hands the
 * options to an InstallProcessControl. step counts Next clicks, and OnActionChanged keeps
 * chosenAction in line with the radio buttons. SelectAction writes SelectedAction into every
 * install config. The Close button is disabled while the steps run and enabled again by the
 * Finished handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;
using ElriFen.SharePointInstaller.Model;
using ElriFen.SharePointInstaller.Resources;
using ElriFen.SharePointInstaller.Solution;
using ElriFen.SharePointInstaller.SystemCkeck;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// The setup window: system check, options, then the progress of the chosen action.
    /// </summary>
    public class SetupForm : Form
    {
        /// <summary>
        /// The order in which action radio buttons appear; each value is also tested as a flag
        /// against the product's OptionalActions.
        /// </summary>
        private static readonly InstallAction[] actions = { InstallAction.Install, InstallAction.Upgrade, InstallAction.Repair, InstallAction.Remove };

        private readonly Label titleLabel = new Label();
        private readonly Panel page = new Panel();
        private readonly Button nextButton = new Button();
        private readonly Button closeButton = new Button();
        private readonly FlowLayoutPanel optionsPanel = new FlowLayoutPanel();
        private readonly CheckedListBox applicationList = new CheckedListBox();
        private readonly CheckBox activateFeaturesBox = new CheckBox();
        private InstallAction chosenAction;
        /// <summary>
        /// Number of Next clicks: 1 shows the options page, and any later value shows progress.
        /// </summary>
        private int step;

        public SetupForm()
        {
            // Without a product config the window keeps its default title.
            if (ConfigManager.ProductConfig != null)
            {
                Text = SolutionTitleProvider.GetSolutionTitle();
            }
            ClientSize = new Size(640, 420);
            titleLabel.Dock = DockStyle.Top;
            titleLabel.Height = 32;
            titleLabel.Font = new Font(Font.FontFamily, 12, FontStyle.Bold);
            page.Dock = DockStyle.Fill;
            page.Padding = new Padding(8);

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            closeButton.Text = CommonUIStrings.abortButtonText;
            closeButton.Click += delegate { Close(); };
            nextButton.Text = "&Next >";
            nextButton.Click += delegate { ShowNextStep(); };
            buttons.Controls.Add(closeButton);
            buttons.Controls.Add(nextButton);

            Controls.Add(page);
            Controls.Add(buttons);
            Controls.Add(titleLabel);
            // The checks run on Shown, after the window is first displayed. They run synchronously
            // on the UI thread.
            Shown += delegate { ShowSystemCheck(); };
        }

        /// <summary>
        /// The checks of the system check page, in the order they run.
        /// </summary>
        internal static SystemCheckList CreateChecks()
        {
            SystemCheckList checks = new SystemCheckList();
            checks.Add(new WSSInstalledCheck { QuestionText = CommonUIStrings.wssCheckQuestionText, OkText = CommonUIStrings.wssCheckOkText, ErrorText = CommonUIStrings.wssCheckErrorText });
            // Mask of the Foundation versions, used to tell whether the product can run without a
            // server edition.
            SharePointVersion wssVersions = SharePointVersion.WSS3 | SharePointVersion.WSS4 | SharePointVersion.WSS5;
            // The server-product check is added only when the product supports none of the WSS
            // versions. For example, support for MOSS2010 alone ANDs to 0 and adds the check,
            // while WSS4 | MOSS2010 gives a non-zero result and skips it.
            if (ConfigManager.ProductConfig != null && (ConfigManager.ProductConfig.Solution.SharePointVersionsSupported & wssVersions) == 0)
            {
                checks.Add(new MOSSInstalledCheck { QuestionText = CommonUIStrings.mossCheckQuestionText, OkText = CommonUIStrings.mossCheckOkText, ErrorText = CommonUIStrings.mossCheckErrorText });
            }
            checks.Add(new AdminRightsCheck { QuestionText = CommonUIStrings.adminRightsCheckQuestionText, OkText = CommonUIStrings.adminRightsCheckOkText, ErrorText = CommonUIStrings.adminRightsCheckErrorText });
            checks.Add(new AdminServiceCheck { QuestionText = CommonUIStrings.adminServiceCheckQuestionText, OkText = CommonUIStrings.adminServiceCheckOkText, ErrorText = CommonUIStrings.adminServiceCheckErrorText });
            checks.Add(new TimerServiceCheck { QuestionText = CommonUIStrings.timerServiceCheckQuestionText, OkText = CommonUIStrings.timerServiceCheckOkText, ErrorText = CommonUIStrings.timerServiceCheckErrorText });
            checks.Add(new SolutionCheck { QuestionText = CommonUIStrings.solutionCheckQuestionText, OkText = CommonUIStrings.solutionCheckOkText, ErrorText = CommonUIStrings.solutionCheckErrorText });
            checks.Add(new SolutionFileCheck { QuestionText = CommonUIStrings.solutionFileCheckQuestionText, OkText = CommonUIStrings.solutionFileCheckOkText });
            checks.Add(new SolutionConflictCheck { QuestionText = CommonUIStrings.solutionConflictCheckQuestionText, OkText = CommonUIStrings.solutionConflictCheckOKText });
            checks.Add(new FeaturesCheck { QuestionText = CommonUIStrings.featuresCheckQuestionText });
            return checks;
        }

        /// <summary>
        /// Runs the checks in order, showing each question with its result text, and stops at the
        /// first error. True when none failed.
        /// </summary>
        internal static bool RunChecks(Action<string, string> showLine)
        {
            foreach (CheckBase check in CreateChecks())
            {
                SystemCheckResult result;
                try
                {
                    // An InstallException from a check becomes that check's result line and stops
                    // the run, as an error result does.
                    result = check.Execute();
                }
                catch (InstallException ex)
                {
                    showLine(check.QuestionText, ex.Message);
                    return false;
                }
                // Indexed by the result's numeric value, so SystemCheckResult must map 0 to 3 onto
                // no text, ok, warning and error in that order.
                string[] texts = { string.Empty, check.OkText, check.WarningText, check.ErrorText };
                showLine(check.QuestionText, texts[(int)result]);
                if (result == SystemCheckResult.Error)
                {
                    return false;
                }
            }
            return true;
        }

        private void ShowSystemCheck()
        {
            titleLabel.Text = CommonUIStrings.controlTitleSystemCheck;
            ListView checkList = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
            checkList.Columns.Add(string.Empty, 300);
            checkList.Columns.Add(string.Empty, 300);
            page.Controls.Add(checkList);
            // Each check adds one row with its question and result texts; Next stays disabled if
            // any check failed.
            nextButton.Enabled = RunChecks((question, result) => checkList.Items.Add(new ListViewItem(new[] { question, result })));
        }

        private void ShowNextStep()
        {
            page.Controls.Clear();
            // Incremented before comparing: the first click gives 1 and shows options, the second
            // gives 2 and shows progress. ShowProgress then disables Next.
            if (++step == 1)
            {
                ShowOptions();
            }
            else
            {
                ShowProgress();
            }
        }

        private void ShowOptions()
        {
            titleLabel.Text = CommonUIStrings.controlTitleOptions;
            optionsPanel.Dock = DockStyle.Fill;
            optionsPanel.FlowDirection = FlowDirection.TopDown;
            page.Controls.Add(optionsPanel);
            InstallConfig product = ConfigManager.ProductConfig;
            try
            {
                // The radio button matching the default starts checked. If the default is not
                // among OptionalActions, no button is checked and chosenAction stays the default.
                chosenAction = product.DefaultInstallAction;
                foreach (InstallAction action in actions)
                {
                    if ((product.OptionalActions & action) != 0)
                    {
                        RadioButton button = new RadioButton { Text = ActionText(action, CommonUIStrings.installTitle, CommonUIStrings.upgradeTitle, CommonUIStrings.repairTitle, CommonUIStrings.uninstallTitle), Tag = action, AutoSize = true, Checked = action == chosenAction };
                        button.CheckedChanged += OnActionChanged;
                        optionsPanel.Controls.Add(button);
                    }
                }
            }
            catch (InstallException ex)
            {
                // Reading the product's actions failed, so the message replaces the options and
                // Next is disabled; the web application list is never built.
                optionsPanel.Controls.Add(new Label { Text = ex.Message, AutoSize = true });
                nextButton.Enabled = false;
                return;
            }

            optionsPanel.Controls.Add(new Label { Text = CommonUIStrings.controlTitleWebApplicationDeployment, AutoSize = true });
            applicationList.DisplayMember = "Name";
            applicationList.Width = 400;
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
            {
                // Every web application of the farm is listed, and all start checked.
                applicationList.Items.Add(application, true);
            }
            activateFeaturesBox.Text = CommonUIStrings.controlTitleActivations;
            activateFeaturesBox.AutoSize = true;
            optionsPanel.Controls.Add(applicationList);
            optionsPanel.Controls.Add(activateFeaturesBox);
            // Applies the initial visibility for the default action, with no sender.
            OnActionChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Runs for both the button being unchecked and the one being checked, and scans every
        /// control. The radio buttons were added before the label, list and check box, so
        /// chosenAction is updated before their visibility is set. Those controls show only for
        /// Install.
        /// </summary>
        private void OnActionChanged(object sender, EventArgs e)
        {
            foreach (Control control in optionsPanel.Controls)
            {
                RadioButton button = control as RadioButton;
                if (button == null)
                {
                    control.Visible = chosenAction == InstallAction.Install;
                }
                else if (button.Checked)
                {
                    chosenAction = (InstallAction)button.Tag;
                }
            }
        }

        /// <summary>
        /// Sets each config's SelectedAction (the chosen action where it is offered, else the
        /// config's default) and returns the options for the InstallProcessControl.
        /// </summary>
        internal static InstallOptions SelectAction(InstallAction chosen, IList<SPWebApplication> targets, bool activateFeatures)
        {
            foreach (InstallConfig config in ConfigManager.AllConfigs)
            {
                // For example, with Upgrade chosen, a config offering Install and Upgrade gets
                // Upgrade, while a config offering only Install gets its own default action.
                config.SelectedAction = (config.OptionalActions & chosen) != 0 ? chosen : config.DefaultInstallAction;
            }
            // AllWebApplications is every web application in the farm, while WebApplicationTargets
            // holds only the chosen ones.
            return new InstallOptions
            {
                AllWebApplications = SPWebService.ContentService.WebApplications,
                WebApplicationTargets = targets,
                ActivateFeaturesAutomatically = activateFeatures
            };
        }

        private void ShowProgress()
        {
            List<SPWebApplication> targets = new List<SPWebApplication>();
            // Targets are collected only for Install; other actions pass an empty list, never
            // null.
            if (chosenAction == InstallAction.Install)
            {
                foreach (SPWebApplication application in applicationList.CheckedItems)
                {
                    targets.Add(application);
                }
            }
            // Features are activated automatically only for Install with the box checked.
            InstallOptions options = SelectAction(chosenAction, targets, chosenAction == InstallAction.Install && activateFeaturesBox.Checked);

            titleLabel.Text = CommonUIStrings.controlTitleInstalling;
            nextButton.Enabled = false;
            closeButton.Enabled = false;
            InstallProcessControl process = new InstallProcessControl { Dock = DockStyle.Fill };
            Label outcomeLabel = new Label { Dock = DockStyle.Bottom, Height = 48 };
            page.Controls.Add(process);
            page.Controls.Add(outcomeLabel);
            // Subscribed before Start because Start can finish synchronously: if building the step
            // list throws, Fail raises Finished before Start returns.
            process.Finished += delegate
            {
                outcomeLabel.Text = InstallConfiguration.FormatString(process.Succeeded
                    ? ActionText(chosenAction, CommonUIStrings.installSuccess, CommonUIStrings.upgradeSuccess, CommonUIStrings.repairSuccess, CommonUIStrings.uninstallSuccess)
                    : ActionText(chosenAction, CommonUIStrings.installError, CommonUIStrings.upgradeError, CommonUIStrings.repairError, CommonUIStrings.uninstallError));
                // Close is enabled again once the run ends, whatever the outcome.
                closeButton.Enabled = true;
            };
            process.Start(options);
        }

        /// <summary>
        /// Any action other than the first three, including Remove, gets the uninstall text.
        /// </summary>
        private static string ActionText(InstallAction action, string install, string upgrade, string repair, string uninstall)
        {
            switch (action)
            {
                case InstallAction.Install:
                    return install;
                case InstallAction.Upgrade:
                    return upgrade;
                case InstallAction.Repair:
                    return repair;
                default:
                    return uninstall;
            }
        }
    }
}
