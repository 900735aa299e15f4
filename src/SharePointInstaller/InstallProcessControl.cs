/*
 * Builds the full list of steps from every install config up front, then runs them from a WinForms
 * timer on the UI thread, one Execute per tick. A step that returns false is pending: it is
 * retried every second until it returns true or ten minutes pass since the last step completed.
 * completedCommands is both the index of the next step and the count of steps to undo. On any
 * exception, including one raised while the list is built, Fail rolls back the completed steps in
 * reverse. Finish then sets Succeeded and raises Finished.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using ElriFen.SharePointInstaller.CommandFactory;
using ElriFen.SharePointInstaller.Model;
using ElriFen.SharePointInstaller.Resources;
using ElriFen.SolutionInstaller.WebConfigModification;

namespace ElriFen.SharePointInstaller
{
    /// <summary>
    /// Runs the steps of the chosen actions one timer tick at a time, so the window stays
    /// responsive, and rolls back the completed steps when one fails.
    /// </summary>
    public class InstallProcessControl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// How long a step may stay pending (its Execute returning false) before it fails.
        /// </summary>
        private static readonly TimeSpan stepTimeLimit = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Milliseconds between retries of a pending step.
        /// </summary>
        private const int pendingPause = 1000;

        private readonly Label descriptionLabel = new Label();
        private readonly Label messageLabel = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Timer timer = new Timer();
        private CommandList commands = new CommandList();
        /// <summary>
        /// Index of the next step to run, and also the number of steps that Fail must undo.
        /// </summary>
        private int completedCommands;
        /// <summary>
        /// Reset whenever a step completes, so the time limit applies to each step separately, not
        /// to the whole run.
        /// </summary>
        private DateTime stepStarted;

        public event EventHandler Finished;

        public bool Succeeded { get; private set; }

        public InstallProcessControl()
        {
            descriptionLabel.Dock = DockStyle.Top;
            progressBar.Dock = DockStyle.Top;
            messageLabel.Dock = DockStyle.Fill;
            // Docked controls are laid out in reverse order of adding, so the Fill label goes in
            // first and the description label, added last, ends up on top.
            Controls.Add(messageLabel);
            Controls.Add(progressBar);
            Controls.Add(descriptionLabel);
            timer.Tick += OnTick;
        }

        public void Start(InstallOptions options)
        {
            try
            {
                commands = CreateCommands(options);
            }
            catch (Exception ex)
            {
                // No step has run yet, so Fail undoes nothing and only reports the error; the
                // timer never starts.
                Fail(ex);
                return;
            }
            progressBar.Maximum = commands.Count;
            stepStarted = DateTime.Now;
            // A 1 ms interval lets the first step run almost at once, after Start has returned to
            // the message loop.
            timer.Interval = 1;
            timer.Start();
        }

        private CommandList CreateCommands(InstallOptions options)
        {
            CommandList list = new CommandList();
            foreach (InstallConfig config in ConfigManager.AllConfigs)
            {
                list.AddRange(CreateFactory(config, options).CreateCommands(this));
            }

            // The config section is optional. A missing section, or one of another type because of
            // the as cast, gives null, and the extra step is skipped.
            SPBAuthorizedTypes authorizedTypes = ConfigurationManager.GetSection("authorizedTypes") as SPBAuthorizedTypes;
            // This tests the product config's action, not each config's own. The step is appended
            // after all the solution steps.
            if (ConfigManager.ProductConfig.SelectedAction == InstallAction.Install && authorizedTypes != null)
            {
                list.Add(new AddAuthorizedTypesCommand(this, options.WebApplicationTargets, authorizedTypes));
            }
            return list;
        }

        private static ICommandFactory CreateFactory(InstallConfig config, InstallOptions options)
        {
            switch (config.SelectedAction)
            {
                case InstallAction.Install:
                    return new InstallSolutionCommandFactory(config, options);
                case InstallAction.Upgrade:
                    return new UpgradeSolutionCommandFactory(config, options);
                case InstallAction.Repair:
                    return new RepairSolutionCommandFactory(config, options);
                case InstallAction.Remove:
                    return new RemoveSolutionCommandFactory(config, options);
                default:
                    return new NoCommandFactory();
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again while a slow step runs. It is
            // restarted only at the end of a tick that neither finished nor failed.
            timer.Stop();
            // Checked at the start of a tick, so success is reported on the tick after the last
            // step. With an empty list it comes on the first tick.
            if (completedCommands == commands.Count)
            {
                messageLabel.Text = CommonUIStrings.messageLabelTextSuccess;
                Finish(true, CommonUIStrings.descriptionLabelTextSuccess);
                return;
            }

            Command command = commands[completedCommands];
            try
            {
                if (!string.IsNullOrEmpty(command.Description))
                {
                    descriptionLabel.Text = command.Description;
                }
                if (command.Execute())
                {
                    completedCommands++;
                    progressBar.Value = completedCommands;
                    stepStarted = DateTime.Now;
                    // Back to the short interval so the next step follows at once.
                    timer.Interval = 1;
                }
                else if (DateTime.Now - stepStarted > stepTimeLimit)
                {
                    // For example, a step that first returned false at 0 s is retried every
                    // second; the first false after 10 minutes lands here. The catch below then
                    // handles it like any other failure.
                    throw new InstallException(CommonUIStrings.installExceptionTimeout);
                }
                else
                {
                    // The step stays at the same index and is retried after the pause.
                    timer.Interval = pendingPause;
                }
            }
            catch (Exception ex)
            {
                Fail(ex);
                return;
            }
            timer.Start();
        }

        /// <summary>
        /// Shows the error, then rolls back the completed steps in reverse order.
        /// </summary>
        private void Fail(Exception error)
        {
            log.Error(error.Message, error);
            messageLabel.Text = CommonUIStrings.messageLabelTextError + " " + error.Message;

            bool rolledBack = true;
            // The failing step itself is not rolled back, because completedCommands counts only
            // the steps whose Execute returned true.
            for (int i = completedCommands - 1; i >= 0; i--)
            {
                try
                {
                    // The return value is ignored. A rollback that throws is logged and marks the
                    // outcome, but the loop goes on to undo the earlier steps.
                    commands[i].Rollback();
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                    rolledBack = false;
                }
            }
            Finish(false, rolledBack ? CommonUIStrings.descriptionLabelTextRollbackSuccess : CommonUIStrings.descriptionLabelTextRollbackError);
        }

        private void Finish(bool succeeded, string outcome)
        {
            descriptionLabel.Text = outcome;
            Succeeded = succeeded;
            // Raised once, on success and on failure alike.
            if (Finished != null)
            {
                Finished(this, EventArgs.Empty);
            }
        }
    }
}
