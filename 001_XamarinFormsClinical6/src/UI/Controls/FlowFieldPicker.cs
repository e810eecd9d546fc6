/*
 * Shows a step input's choices as a pickable list and keeps the input's value in step with what
 * the user picks. The StepInput constructor copies the choices into ItemsSource, sizes the list,
 * binds SelectedItem to SelectedChoice on the binding context and restores any choices already
 * marked selected. Writing SelectedItem with a FlowInputChoice toggles that choice. In
 * single-choice mode the picked choice's Id becomes the input value; in multiple-choice mode the
 * comma-joined Ids of all selected choices do, and the input is validated after each change. The
 * setter uses _input, so it relies on the StepInput constructor having run.
 */
using System;
using System.Linq;
using Clinical6SDK.Models;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldPicker : FlowFieldGroup
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(FlowFieldPicker));

        /// <summary>
        /// Looked up once, when the type is first used, and used as the default for
        /// PickerStyleProperty.
        /// </summary>
        private static readonly Style _defaultPickerStyle =
            (Style)AppHelpers.GetResource("flowFieldPicker");

        public static readonly BindableProperty PickerStyleProperty =
            BindableProperty.Create(nameof(PickerStyle), typeof(Style), typeof(FlowFieldPicker),
                _defaultPickerStyle);

        public static readonly BindableProperty ListViewHeightRequestProperty =
            BindableProperty.Create(nameof(ListViewHeightRequest), typeof(int), typeof(FlowFieldPicker),
                null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(System.Collections.IList), typeof(FlowFieldPicker),
                null, BindingMode.TwoWay);

        /// <summary>
        /// Looked up once, when the type is first used, and used as the default for
        /// SubLabelStyleProperty.
        /// </summary>
        private static readonly Style _subDefaultLableStyle =
            AppHelpers.GetResource<Style>("flowFieldSubLabel");
        public static readonly BindableProperty SubLabelStyleProperty =
            BindableProperty.Create(nameof(SubLabelStyle), typeof(Style), typeof(FlowFieldPicker), _subDefaultLableStyle);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(Object), typeof(FlowFieldPicker), null, BindingMode.TwoWay);

        /// <summary>
        /// Decided once in the constructor from the question type; it chooses which branch the
        /// SelectedItem setter takes.
        /// </summary>
        bool _multipleChoice = false;
        /// <summary>
        /// Set only by the StepInput constructor; the SelectedItem setter writes its Value and
        /// calls Validate on it.
        /// </summary>
        StepInput _input;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public Style PickerStyle
        {
            get => (Style)GetValue(PickerStyleProperty);
            set => SetValue(PickerStyleProperty, value);
        }
        public System.Collections.IList ItemsSource
        {
            get => (System.Collections.IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        /// <summary>
        /// Both are constants; raising PropertyChanged for IsSelected makes bindings read them
        /// again after a selection changes.
        /// </summary>
        public bool IsSelected => true;
        public bool IsUnselected => false;
        public Style SubLabelStyle
        {
            get => (Style)GetValue(SubLabelStyleProperty);
            set => SetValue(SubLabelStyleProperty, value);
        }
        public int ListViewHeightRequest
        {
            get => (int)GetValue(ListViewHeightRequestProperty);
            set => SetValue(ListViewHeightRequestProperty, value);
        }

        /// <summary>
        /// Read from application resources on every access; if the lookup throws, the
        /// exclusive-last-choice rule stays on.
        /// </summary>
        public bool ControlCheckBoxValidationRule
        {
            get
            {
                try
                {
                    return AppHelpers.GetResource<bool>("ControlCheckBoxValidationRule");
                }
                catch
                {
                    return true;
                }
            }           
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                // Null input, or a disabled choice, leaves the selection unchanged. A value that
                // is not a FlowInputChoice makes the disabled check throw.
                if (ItemsSource == null
                    || value == null
                    || (value as FlowInputChoice).IsDisabled)
                {
                    return;
                }
                (value as FlowInputChoice).Selected = !(value as FlowInputChoice).Selected;

                // Any question type other than SingleChoice counts as multiple choice.
                if (_multipleChoice == true)
                {
                    // Copies the toggled state onto the list entry with the same Id. Any
                    // exception, for example when no entry matches, is swallowed.
                    try
                    {
                        (ItemsSource as System.Collections.Generic.List<FlowInputChoice>)
                            .Where(c => c.Id == (value as FlowInputChoice)?.Id)
                            .FirstOrDefault()
                            .Selected = (value as FlowInputChoice)?.Selected == true;
                    }
                    catch { }
                   

                    string code = string.Empty;
                    string sep = string.Empty;

                    _input.Value = code;
                    SetValue(SelectedItemProperty, code);

                    // Builds the value from the selection order of the list, e.g. Ids 3 and 7
                    // selected give "3,7"; no selection gives an empty string.
                    foreach (var item in (ItemsSource as System.Collections.Generic.List<FlowInputChoice>))
                    {
                        if (item.Selected)
                        {
                            code = code + sep + item.Id.ToString();
                            sep = ",";
                        }
                    }

                    FlowInputChoice aChoice = null;

                    try
                    {
                        // Finds the choice with the same Code in the binding context's choices,
                        // falling back to the first choice if the lookup throws.
                        aChoice = (BindingContext as ChoiceStepInput).Choices?.Where(c => c.Code.ToString() == (value as FlowInputChoice).Code.ToString())?.FirstOrDefault();
                    }
                    catch
                    {
                        aChoice = (BindingContext as ChoiceStepInput).Choices?.FirstOrDefault();
                    }

                    (BindingContext as ChoiceStepInput).Value = code;
                    // SelectedItemProperty holds the comma-joined Id string here, not the choice
                    // object.
                    SetValue(SelectedItemProperty, code);



                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("ItemsSource");

                    _input.Value = code;
                    _input.Validate();

                    // The last choice in Choices is treated as exclusive: it cannot be selected
                    // together with any other choice.
                    if(ControlCheckBoxValidationRule)
                    { 
                        // Code to dactivate Unkown checkBox when others are checked 
                        if ((BindingContext as ChoiceStepInput).Choices.LastOrDefault().Id == aChoice.Id)
                        {
                            // the Uknown checkbox has been check, we have to disable others
                            foreach (var item in ItemsSource as System.Collections.Generic.List<FlowInputChoice>)
                            {
                                // Another choice is still selected, so the tap on the last choice
                                // is undone and the value is rebuilt from the other selected Ids
                                // before returning.
                                if (item.Selected && item.Id != aChoice.Id)
                                {
                                    // One of the selected radioButton is not Uknown, we have to cancel the last selection
                                    aChoice.Selected = false;
                                    code = string.Join(",", (ItemsSource as System.Collections.Generic.List<FlowInputChoice>).Where(c => c.Selected && c.Id != aChoice.Id).Select(c => c.Id));
                                    (BindingContext as ChoiceStepInput).Value = code;
                                    SetValue(SelectedItemProperty, code);
                                    _input.Value = code;
                                    _input.Validate();
                                    return;
                                }
                            }

                            // No other choice is selected, so every choice is cleared and, if the
                            // last one is now selected, disabled. The last one then gets its state
                            // back and stays enabled.
                            var selected = aChoice.Selected;

                            // We can disable the other
                            foreach (var item in ItemsSource as System.Collections.Generic.List<FlowInputChoice>)
                            {
                                item.Selected = false;
                                item.IsDisabled = selected;
                            }

                            aChoice.Selected = selected;

                            if (aChoice.Selected)
                                aChoice.IsDisabled = false;
                        }
                        else
                        {
                            // The selection change in an element that is not Uknown, we must ensure to reactivate the disable component (if any)
                            if (!aChoice.Selected && (ItemsSource as System.Collections.Generic.List<FlowInputChoice>).Where(c => c.Selected)?.ToList()?.Count <= 0)
                            {
                                // There is not any more a disable element, we must reactivate all checkbox
                                foreach (var item in ItemsSource as System.Collections.Generic.List<FlowInputChoice>)
                                {
                                    // Nothing is selected any more, so every choice, including the
                                    // last one, is enabled again.
                                    item.IsDisabled = false;
                                }
                            }
                            else if (aChoice.Selected)
                            {
                                // We must disable the Unknown check box
                                (ItemsSource as System.Collections.Generic.List<FlowInputChoice>).LastOrDefault().IsDisabled = true;
                            }
                        }
                    }
                }
                else
                {
                    // Single choice: every entry is cleared before the picked one is set, so at
                    // most one stays selected.
                    foreach (var item in (ItemsSource as System.Collections.Generic.List<FlowInputChoice>))
                    {
                        item.Selected = false;
                    }
                    (value as FlowInputChoice).Selected = true;

                    (ItemsSource as System.Collections.Generic.List<FlowInputChoice>)
                        .Where(c => c.Id == (value as FlowInputChoice)?.Id)
                        .FirstOrDefault()
                        .Selected = (value as FlowInputChoice)?.Selected == true;

                    // In single-choice mode the bound value is the choice's Code, while the input
                    // value below is its Id.
                    SetValue(SelectedItemProperty, (value as FlowInputChoice)?.Code);

                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("ItemsSource");

                    _input.Value = (value as FlowInputChoice)?.Id.ToString();
                    _input.Validate();
                }
            }
        }

        public FlowFieldPicker()
        {
            InitializeComponent();
        }


        public FlowFieldPicker(StepInput input) : base(input)
        {
            InitializeComponent();

            _input = input;

            Title = AppHelpers.Localized("FlowPickerTitle");
            // Multiple-choice entries are flagged IsMultitple so the list can show them as check
            // boxes.
            _multipleChoice = (input.QuestionType == FlowQuestionType.SingleChoice ? false : true);

            if (_multipleChoice)
            {
                foreach (FlowInputChoice choice in input.Choices)
                {
                    choice.IsMultitple = true;
                }
            }

            ItemsSource = input.Choices.ToList() ?? new System.Collections.Generic.List<FlowInputChoice>();

            // Each item gets 85 units, e.g. 4 choices give 340; an empty list gets 100.
            ListViewHeightRequest = ItemsSource?.Count > 0 ? 85 * ItemsSource.Count : 100;

            // On iOS, matching parts of the device model string replace the computed height with
            // fixed values.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var deviceModel = DeviceInfo.Model;
                System.Console.WriteLine(deviceModel);

                if (deviceModel.IndexOf("iPhone10,1") >= 0 ||
                    deviceModel.IndexOf("iPhone10,4") >= 0)
                {
                    ListViewHeightRequest = 400;
                }
                else if (deviceModel.IndexOf("iPhone9,1") >= 0 ||
                    deviceModel.IndexOf("iPhone9,3") >= 0)
                {
                    ListViewHeightRequest = 250;
                }
                else if (deviceModel.IndexOf("iPhone8") >= 0)
                {
                    ListViewHeightRequest = 250;
                }
                else if (deviceModel.IndexOf("iPhone7") >= 0)
                {
                    ListViewHeightRequest = 250;
                }
                else if (deviceModel.IndexOf("iPhone6") >= 0)
                {
                    ListViewHeightRequest = 250;
                }

                // A height of 250 is lowered to 245 when the app's PermanentLink property holds
                // one particular value.
                if (ListViewHeightRequest == 250 && Application.Current.Properties.ContainsKey("PermanentLink"))
                {
                    if (Application.Current.Properties["PermanentLink"].ToString() == "KCCQ")
                    {
                        ListViewHeightRequest = 245;
                    }
                }
            }

            this.OnPropertyChanged("ListViewHeightRequest");

            // Uses the default TwoWay mode from SelectedItemProperty, so the selection flows to
            // and from SelectedChoice on the binding context.
            SetBinding(SelectedItemProperty, new Binding("SelectedChoice"));

            // Rebuilds the comma-joined value from choices already marked selected, so a revisited
            // step shows its earlier answer and is validated again.
            if (_multipleChoice == true)
            {
                if (input.Choices?.Count > 0 
                    && input.Choices?.Where(c => c.Selected)?.Count() > 0)
                {
                    string code = string.Empty;
                    string sep = string.Empty;

                    _input.Value = code;
                    SetValue(SelectedItemProperty, code);

                    foreach (var item in input.Choices)
                    {
                        if (item.Selected)
                        {
                            code = code + sep + item.Id.ToString();
                            sep = ",";
                        }
                    }

                    SetValue(SelectedItemProperty, code);

                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("ItemsSource");

                    _input.Value = code;
                    _input.Validate();
                }
            }
            else
            {
                if (input.Choices?.Count > 0)
                {
                    // A stored value is matched against choice Ids and marks that choice selected.
                    // Choices already flagged as selected are not cleared.
                    if (input.Value != null)
                    {
                        var selected = input.Choices.Where(c => c.Id.ToString() == input.Value)?.FirstOrDefault();
                        if (selected != null)
                            selected.Selected = true;
                    }
                    // If several choices are flagged, the first one in list order becomes the
                    // value and the bound code.
                    if(input.Choices?.Where(c => c.Selected)?.Count() > 0)
                    {
                        _input.Value = input.Choices.Where(c => c.Selected)?.FirstOrDefault()?.Id.ToString();
                        SetValue(SelectedItemProperty, input.Choices.Where(c => c.Selected)?.FirstOrDefault()?.Code);
                        _input.Validate();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the list's own highlight after each tap, so tapping the same row again counts as
        /// a new selection.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

    }
}
