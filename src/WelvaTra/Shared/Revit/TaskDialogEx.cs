/*
 * Static helpers that build a Revit TaskDialog and show it modally, returning the button the user
 * picked. Each sets the same Id, passes the title to both the constructor and Title, turns off
 * TitleAutoPrefix and allows cancellation. ShowError fixes an error icon with a single Ok button;
 * Show lets the caller choose buttons, default button and icon and adds footer text.
 * ShowWithCommand adds an optional first command link, and ShowWithVerification adds a checkbox
 * whose state comes back through an out parameter.
 */
using System.Diagnostics;
using Autodesk.Revit.UI;

namespace WelvaTra.Shared.Revit
{
    internal static class TaskDialogEx
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these methods instead of into them.
        /// </summary>
        [DebuggerStepThrough]
        public static TaskDialogResult ShowError(string title, string mainInstruction, string mainContent)
        {
            return new TaskDialog(title) // Note: this *is* the title; we're not using "main instruction" as title.
                {
                    Id = "ID_TaskDialogEx",
                    MainIcon = TaskDialogIcon.TaskDialogIconError,
                    Title = title,
                    TitleAutoPrefix = false,
                    AllowCancellation = true,
                    MainInstruction = mainInstruction,
                    MainContent = mainContent,
                    CommonButtons = TaskDialogCommonButtons.Ok,
                    DefaultButton = TaskDialogResult.Ok
                }
                .Show();
        }

        /// <summary>
        /// Like ShowError, but the caller supplies footer text, buttons, default button and icon.
        /// </summary>
        [DebuggerStepThrough]
        public static TaskDialogResult Show(
            string title,
            string mainInstruction,
            string mainContent,
            string footerText,
            TaskDialogCommonButtons buttons,
            TaskDialogResult defaultButton,
            TaskDialogIcon icon)
        {
            // Note: *this* is the title. We're not using "main instruction" as title.
            return new TaskDialog(title)
                {
                    Id = "ID_TaskDialogEx",
                    MainIcon = icon,
                    Title = title,
                    TitleAutoPrefix = false,
                    AllowCancellation = true,
                    MainInstruction = mainInstruction,
                    MainContent = mainContent,
                    FooterText = footerText,
                    CommonButtons = buttons,
                    DefaultButton = defaultButton
                }
                .Show();
        }

        /// <summary>
        /// When the added command link is clicked, Show returns TaskDialogResult.CommandLink1.
        /// </summary>
        [DebuggerStepThrough]
        public static TaskDialogResult ShowWithCommand(
            string title,
            string mainInstruction,
            string mainContent,
            string footerText,
            string commandLink1Text,
            TaskDialogCommonButtons buttons,
            TaskDialogResult defaultButton,
            TaskDialogIcon icon)
        {
            // Note: *this* is the title. We're not using "main instruction" as title.
            TaskDialog taskDialog = new TaskDialog(title)
            {
                Id = "ID_TaskDialogEx",
                MainIcon = icon,
                Title = title,
                TitleAutoPrefix = false,
                AllowCancellation = true,
                MainInstruction = mainInstruction,
                MainContent = mainContent,
                FooterText = footerText,
                CommonButtons = buttons,
                DefaultButton = defaultButton
            };
            // Null or empty text adds no link, and the dialog then matches what Show would build.
            if (!string.IsNullOrEmpty(commandLink1Text))
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, commandLink1Text);

            return taskDialog.Show();
        }

        /// <summary>
        /// DefaultButton is fixed to Ok here, whatever buttons the caller passes.
        /// </summary>
        [DebuggerStepThrough]
        public static TaskDialogResult ShowWithVerification(
            string title,
            string mainInstruction,
            string mainContent,
            string footerText,
            string verificationText,
            TaskDialogCommonButtons buttons,
            TaskDialogIcon icon,
            out bool wasVerificationChecked)
        {
            // Note: *this* is the title. We're not using "main instruction" as title.
            TaskDialog taskDialog = new TaskDialog(title)
            {
                Id = "ID_TaskDialogEx",
                MainIcon = icon,
                Title = title,
                TitleAutoPrefix = false,
                AllowCancellation = true,
                MainInstruction = mainInstruction,
                MainContent = mainContent,
                FooterText = footerText,
                VerificationText = verificationText,
                CommonButtons = buttons,
                DefaultButton = TaskDialogResult.Ok
            };
            var result = taskDialog.Show();
            // Read after Show returns, once the user has closed the dialog and the checkbox state
            // is final.
            wasVerificationChecked = taskDialog.WasVerificationChecked();

            return result;
        }
    }
}
