/*
 * Shows a step input's choices as a list that expands and collapses when tapped, acting as a
 * drop-down. Choosing an item writes its Id into the StepInput, validates the input, collapses the
 * list and shows the choice's Body as the title. The bindable SelectedItem then holds the choice's
 * Code rather than the choice itself. A previously saved Id in the input is restored on
 * construction by finding the choice with that Id and passing it through the same setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldRangeDropDown : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: nameof(Title),
                returnType: typeof(string),
                validateValue: null,
                declaringType: typeof(FlowFieldScale),
                defaultBindingMode: BindingMode.OneWay);

        private bool _contolIsfocused;
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static readonly Style _defaultPickerStyle = (Style)AppHelpers.GetResource("flowFieldPicker");

        public static readonly BindableProperty PickerStyleProperty = BindableProperty.Create(
            propertyName: nameof(PickerStyle),
            returnType: typeof(Style),
            validateValue: null,
            declaringType: typeof(FlowFieldScale),
            defaultBindingMode: BindingMode.OneWay,
            defaultValue: _defaultPickerStyle);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(IList),
            validateValue: null,
            declaringType: typeof(FlowFieldScale),
            defaultBindingMode: BindingMode.TwoWay);

        private static readonly Style _subDefaultLableStyle = (Style)AppHelpers.GetResource("flowFieldLabel");
        
        public static readonly BindableProperty SubLabelStyleProperty =
            BindableProperty.Create(
                propertyName: nameof(SubLabelStyle),
                returnType: typeof(Style), 
                validateValue: null,
                declaringType: typeof(FlowFieldGroup),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: _subDefaultLableStyle);


        private string _titleHolder;

        /// <summary>
        /// Raises a change notification on every set so that XAML bindings update.
        /// </summary>
        public string TitleHolder
        {
            get => _titleHolder;
            set
            {
                _titleHolder = value;
                OnPropertyChanged(nameof(TitleHolder));
            }
        }

        /// <summary>
        /// Tracks whether the list is open, and is raised for bindings the same way as TitleHolder.
        /// </summary>
        public bool ContolIsfocused
        {
            get => _contolIsfocused;
            set
            {
                _contolIsfocused = value;
                OnPropertyChanged(nameof(ContolIsfocused));
            }
        }


        private bool _contolIsSelected;
        public bool ContolAlredySelected
        {
            get => _contolIsSelected;
            set
            {
                _contolIsSelected = value;
                OnPropertyChanged(nameof(ContolAlredySelected));
            }

        }

        public Style PickerStyle
        {
            get => (Style)GetValue(PickerStyleProperty);
            set => SetValue(PickerStyleProperty, value);
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public bool IsSelected
        {
            get => true;
        }
        public bool IsUnselected
        {
            get => false;
        }

        public Style SubLabelStyle
        {
            get => (Style)GetValue(SubLabelStyleProperty);
            set => SetValue(SubLabelStyleProperty, value);
        }

        private StepInput Input;


        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            propertyName: nameof(SelectedItem),
            returnType: typeof(object),
            validateValue: null,
            declaringType: typeof(FlowFieldScale),
            defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Ignores the write when there are no items or the value is null, and ignores any value
        /// that is not a FlowInputChoice. Otherwise it stores the choice's Code, not the choice, so
        /// later reads return the Code.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                if (ItemsSource == null)
                    return;

                if (value == null)
                    return;

                if (value is FlowInputChoice)
                {
                    SetValue(SelectedItemProperty, (value as FlowInputChoice).Code);
                    OnPropertyChanged("IsSelected");
                    // Stores the choice's Id, which is the form the constructor and Handle_Tapped
                    // match against when restoring a selection.
                    Input.Value = (value as FlowInputChoice).Id.ToString();
                    Input.Validate();
                    list.IsVisible = false;
                    listBorder.IsVisible = false;
                    Title = (value as FlowInputChoice).Body;
                    ContolIsfocused = false;
                    ContolAlredySelected = true;
                }
            }
        }

        /// <summary>
        /// Toggles the list. Closing it shows the stored selection as the title if that selection
        /// is a string. Otherwise it re-selects the choice whose Id equals Input.Value, which
        /// resets the title to that choice's Body. Opening it clears the title and shows the
        /// placeholder title.
        /// </summary>
        void Handle_Tapped(object sender, System.EventArgs e)
        {
            if (list.IsVisible == true)
            {
                list.IsVisible = false;
                listBorder.IsVisible = false;
                ContolIsfocused = false;
                ContolAlredySelected = true;


                if (SelectedItem != null && SelectedItem is String)
                {
                    Title = SelectedItem.ToString();
                }
                else
                {
                    if (Input.Value != null)
                    {
                        SelectedItem = Input.Choices.ToList().Where(c => c.Id.ToString() == Input.Value).FirstOrDefault();
                    }
                }

            }
            else
            {
                Title = string.Empty;
                list.IsVisible = true;
                listBorder.IsVisible = true;
                ContolIsfocused = true;
                holderTitle.IsVisible = true;

            }
        }

        public FlowFieldRangeDropDown()
        {
            InitializeComponent();
        }
        public FlowFieldRangeDropDown(StepInput input)
        {
            InitializeComponent();
            // Input must be assigned before SelectedItem is set, because the setter writes to it.
            Input = input;

            Title = Input.Title;
            TitleHolder = Input.Title;
            // ItemsSource is filled before the selection is restored, since the SelectedItem
            // setter does nothing while ItemsSource is null.
            ItemsSource = Input.Choices.ToList() ?? new List<FlowInputChoice>();
            subTitleLabel.Text = string.IsNullOrEmpty(input.Body) ? input.Body : input.Body ?? "";
            subTitleLabel.IsVisible = (!string.IsNullOrEmpty(input?.Body));

            if (Input.Value != null)
            {
                // If no choice has a matching Id, FirstOrDefault gives null and the setter leaves
                // the selection and title unchanged.
                SelectedItem = Input.Choices.ToList().Where(c => c.Id.ToString() == Input.Value).FirstOrDefault();
            }




        }
    }
}
