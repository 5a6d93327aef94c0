using System.Collections.Generic;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Wizard buttons and navigation events; Jumping marks a move that skips the plain previous or
    /// next step.
    /// </summary>
    public enum WizardActions
    {
        Previous = 0,
        Next = 1,
        Finish = 2,
        Cancel = 3,
        Help = 4,
        Show = 5,
        Jumping = 6
    }
    public interface IWizardPage
    {
        string Title { get; }
        string ProgressText { get; }
        /// <summary>
        /// Maps each action to whether it is currently available on this page.
        /// </summary>
        Dictionary<WizardActions, bool> Actions { get; }

        bool CanGoToNextPage();
        string NextWizardPageTitle { get; }
        /// <summary>
        /// This interface method is called whenever the right-bottom action is clicked.
        /// </summary>
        /// <returns>true if the next action was successful, false if the wizard should not progress to the next form.</returns>
        bool DoAction(WizardActions action);
    }
}
