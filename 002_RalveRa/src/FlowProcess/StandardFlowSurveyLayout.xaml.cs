/*
 * Builds the input area of a flow step page. Each rebuild clears the old content and turns the
 * current step's inputs into views sorted by sort order. If the step has an image, that image goes
 * first and summary text may follow the inputs. It then creates the back and path buttons and
 * places the assembled container in the stepInputs host. The step's Title is blanked on the step
 * object during the build, and the old value is kept locally for the final-step summary.
 */
using FFImageLoading.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace RalveRa.FlowProcess
{
    public partial class StandardFlowSurveyLayout : FlowLayout
    {
        /// <summary>
        /// Holds the step description when the step has no inputs; cleared at the start of every
        /// BuildInputUI.
        /// </summary>
        private string InputSummary = string.Empty;
        public StandardFlowSurveyLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empties the stepInputs host after the base reset so no view from the previous step stays
        /// on screen.
        /// </summary>
        protected override void ResetInputUI()
        {
            base.ResetInputUI();
            // ReSharper disable once PossibleNullReferenceException
            this.stepInputs.Content = null;
        }

        /// <summary>
        /// BuildInputUI passes its assembled container here, which ends up as the content of
        /// stepInputs.
        /// </summary>
        protected override void DisplayInputUI(View ui)
        {
            base.DisplayInputUI(ui);
            // ReSharper disable once PossibleNullReferenceException
            this.stepInputs.Content = ui;
        }

        protected override void BuildInputUI()
        {
            ResetInputUI();

            // With no ViewModel, step is null and the build ends with an empty container and no
            // buttons.
            var step = ViewModel?.CurrentStep;

            InputSummary = string.Empty;

            // Only a step with zero inputs contributes its description as summary text.
            if (step != null && step?.Inputs.Count <= 0)
            {
                InputSummary = step.Description;
            }

            // Lazy sequence sorted ascending, so sort orders 3, 1, 2 give views in order 1, 2, 3;
            // it is enumerated when converted to a list or handed to the container.
            var inputs = (step?.Inputs ?? new StepInput[0]).OrderBy(i => i.SortOrder).Select(InputSelector.MakeInputView);
            // Kept before the title is blanked so the final-step summary can still show it.
            var stepTitle = step?.Title;
            if (step != null)
            {
                step.Title = string.Empty;
            }

            if (!string.IsNullOrEmpty(step?.ImageUrl))
            {
                var image = new CachedImage { Source = step.ImageUrl, Style = AppHelpers.GetResource<Style>("flowStepImage") };

                // The image is placed ahead of every input view.
                inputs = new[] { image }.Concat(inputs);

                // Reached only when the step has an image; the original title is appended after
                // the inputs as a summary.
                if (ViewModel.IsFinal && ViewModel.DisplayContinue)
                {
                    var items = inputs.ToList();

                    var summary = InputSelector.MakeInputSummary(stepTitle);
                    step.Title = string.Empty;

                    items.Add(summary);

                    inputs = items.ToArray();
                }

                // If both summaries apply, the description comes after the title summary.
                if (!string.IsNullOrEmpty(InputSummary) && step?.Inputs.Count <= 0)
                {
                    var items = inputs.ToList();

                    var summary = InputSelector.MakeInputSummary(InputSummary);
                    step.Title = string.Empty;

                    items.Add(summary);

                    inputs = items.ToArray();
                }
            }

            var buttons = new List<Button>();

            if (step?.Paths != null)
            {
                // Final-step path buttons get no validation triggers; IsVisible takes IsFinal,
                // which is true in this branch, and the list is assigned to ButtonContinue.
                if (ViewModel != null && ViewModel.IsFinal)
                {
                    var goBack = new Button
                    {
                        Text = AppHelpers.Localized("NavActionBack"),
                        Command = ViewModel?.GoBackAction.Command,
                        Style = AppHelpers.GetResource<Style>("flowButtonCustomBack"),
                    };
                    buttons.Add(goBack);

                    // One button per path; CommandParameter hands the path's ButtonName to the
                    // forward command.
                    foreach (var path in step.Paths)
                    {
                        buttons.Add(new Button
                        {
                            Text = path.ButtonName,
                            Command = ViewModel?.GoForwardAction.Command,
                            IsVisible = ViewModel.IsFinal,
                            CommandParameter = path.ButtonName,
                            Style = (Style)AppHelpers.GetResource("flowButtonContinue")
                        });
                    }
                    ButtonContinue = buttons;
                }
                else
                {
                    var goBack = new Button
                    {
                        Text = AppHelpers.Localized("NavActionBack"),
                        Command = ViewModel?.GoBackAction.Command,
                        Style = AppHelpers.GetResource<Style>("flowButtonCustomBack"),
                    };
                    buttons.Add(goBack);

                    foreach (var path in step.Paths)
                    {
                        // Visibility is read once from CanGoForward at build time, not bound, so
                        // later changes do not show or hide the button.
                        var buttonNext = new Button
                        {
                            Text = path.ButtonName,
                            Command = ViewModel?.GoForwardAction.Command,
                            IsVisible = ViewModel.CanGoForward,
                            CommandParameter = path.ButtonName,
                            Style = AppHelpers.GetResource<Style>("flowButtonContinue"),
                        };

                        // The "Isvalidated" binding resolves against the button's binding context;
                        // when it is true, the button gets the light background and white text and
                        // is enabled.
                        DataTrigger buttonNextValidated = new DataTrigger(typeof(Button))
                        {
                            Binding = new Binding("Isvalidated"),
                            Value = true
                        };

                        Setter buttonNextValid = new Setter
                        {
                            Property = Button.BackgroundColorProperty,
                            Value = AppHelpers.GetResource<Color>("ButtonLightBackground"),
                        };

                        Setter buttonNextValidText = new Setter()
                        {
                            Property = Button.TextColorProperty,
                            Value = Color.White
                        };

                        Setter buttonNextValidEnabled = new Setter
                        {
                            Property = Button.IsEnabledProperty,
                            Value = true,
                        };

                        buttonNextValidated.Setters.Add(buttonNextValid);
                        buttonNextValidated.Setters.Add(buttonNextValidText);
                        buttonNextValidated.Setters.Add(buttonNextValidEnabled);

                        // Mirror trigger for false. If the bound value is neither true nor false,
                        // neither trigger applies and the button keeps its style.
                        DataTrigger buttonNextValidatedFalse = new DataTrigger(typeof(Button))
                        {
                            Binding = new Binding("Isvalidated"),
                            Value = false
                        };

                        Setter buttonNextInValid = new Setter
                        {
                            Property = Button.BackgroundColorProperty,
                            Value = AppHelpers.GetResource<Color>("ButtonDisabledBackground")
                        };


                        Setter buttonNextInValidText = new Setter()
                        {
                            Property = Button.TextColorProperty,
                            Value = AppHelpers.GetResource<Color>("ButtonDisabledText")
                        };
                        Setter buttonNextInValidEnabled = new Setter
                        {
                            Property = Button.IsEnabledProperty,
                            Value = false,
                        };

                        buttonNextValidatedFalse.Setters.Add(buttonNextInValid);
                        buttonNextValidatedFalse.Setters.Add(buttonNextInValidText);
                        buttonNextValidatedFalse.Setters.Add(buttonNextInValidEnabled);

                        buttonNext.Triggers.Add(buttonNextValidated);
                        buttonNext.Triggers.Add(buttonNextValidatedFalse);

                        buttons.Add(buttonNext);
                    }

                    // Non-final steps assign their list to Buttons instead of ButtonContinue.
                    Buttons = buttons;
                }

            }

            // Built after the buttons; the lazy input sequence is enumerated by this point at the
            // latest.
            var stack = InputSelector.MakeInputContainer(inputs);
            DisplayInputUI(stack);
        }
    }
}
