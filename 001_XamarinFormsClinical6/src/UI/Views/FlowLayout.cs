/*
 * The frame of a flow step: progress, title, subtitle and description, the step's inputs and its
 * buttons. A layout may put its own view in FormContent (in XAML) and show the inputs there; the
 * inputs are built again each time the view model shows another step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    /// <summary>
    /// Places a scroll area above a fixed row of buttons in a two-row grid. Header properties
    /// redraw the labels through UpdateHeader. The ViewModel property rebuilds the inputs and
    /// buttons whenever CurrentStep changes. Subclasses can replace BuildInputUI, ResetInputUI and
    /// DisplayInputUI to lay the inputs out another way.
    /// </summary>
    public class FlowLayout : ContentView
    {
        /// <summary>
        /// When ViewModel changes, the PropertyChanged subscription moves from the old model to the
        /// new one and the inputs are rebuilt at once, so a model that already has a current step
        /// shows it right away.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(FlowProcessViewModel), typeof(FlowLayout), null,
                propertyChanged: (b, o, n) => ((FlowLayout)b).OnViewModelChanged((FlowProcessViewModel)o, (FlowProcessViewModel)n));
        /// <summary>
        /// FormBusy is watched through its own PropertyChanged event, so the spinner follows the
        /// tracker's IsBusy without the property being set again.
        /// </summary>
        public static readonly BindableProperty FormBusyProperty = Header(nameof(FormBusy), typeof(BusyTracker), null);
        public static readonly BindableProperty TitleProperty = Header(nameof(Title), typeof(string), null);
        public static readonly BindableProperty SubtitleProperty = Header(nameof(Subtitle), typeof(string), null);
        public static readonly BindableProperty DescriptionProperty = Header(nameof(Description), typeof(string), null);
        public static readonly BindableProperty HtmlDescriptionProperty = Header(nameof(HtmlDescription), typeof(string), null);
        public static readonly BindableProperty ShowDescriptionProperty = Header(nameof(ShowDescription), typeof(bool), true);
        public static readonly BindableProperty ShowProgressProperty = Header(nameof(ShowProgress), typeof(bool), false);
        public static readonly BindableProperty ProgressProperty = Header(nameof(Progress), typeof(double), 0d);
        public static readonly BindableProperty AllowScrollProperty = Header(nameof(AllowScroll), typeof(bool), true);

        /// <summary>
        /// All header properties share this one callback, and it redraws every label through
        /// UpdateHeader, so the order in which bindings set them does not matter.
        /// </summary>
        static BindableProperty Header(string name, System.Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(FlowLayout), defaultValue, propertyChanged: (b, o, n) => ((FlowLayout)b).OnHeaderChanged(o, n));
        }

        readonly ProgressBar _progress = new ProgressBar();
        readonly ActivityIndicator _busy = new ActivityIndicator();
        readonly Label _title = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        readonly Label _subtitle = new Label { FontSize = 16 };
        readonly Label _description = new Label();
        readonly ContentView _form = new ContentView();
        readonly StackLayout _buttons = new StackLayout { Padding = new Thickness(20, 10), Spacing = 10 };
        readonly ScrollView _scroll;
        /// <summary>
        /// True only while DisplayInputUI has put the generated inputs into the form, so
        /// ResetInputUI removes only that content and never a view a layout supplied.
        /// </summary>
        bool _ownsForm;
        /// <summary>
        /// Buttons and ButtonContinue both draw into the same button row, so whichever was set last
        /// is the one shown.
        /// </summary>
        List<Button> _buttonList;
        List<Button> _buttonContinue;

        public FlowLayout()
        {
            // The header, spinner and form share one vertical stack inside the scroll view, so
            // long step content scrolls while the buttons stay in place.
            _scroll = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    Spacing = 12,
                    Children = { _progress, _busy, _title, _subtitle, _description, _form }
                }
            };
            var frame = new Grid { RowSpacing = 0 };
            // The star row takes the height the auto-sized button row leaves, which keeps the
            // buttons pinned to the bottom.
            frame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            frame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            frame.Children.Add(_scroll, 0, 0);
            frame.Children.Add(_buttons, 0, 1);
            Content = frame;
            // Property-changed callbacks do not run for default values, so this call applies the
            // starting state; without it the empty title and subtitle labels would stay visible.
            UpdateHeader();
        }

        public FlowProcessViewModel ViewModel { get => (FlowProcessViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        public BusyTracker FormBusy { get => (BusyTracker)GetValue(FormBusyProperty); set => SetValue(FormBusyProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Subtitle { get => (string)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        public string HtmlDescription { get => (string)GetValue(HtmlDescriptionProperty); set => SetValue(HtmlDescriptionProperty, value); }
        public bool ShowDescription { get => (bool)GetValue(ShowDescriptionProperty); set => SetValue(ShowDescriptionProperty, value); }
        public bool ShowProgress { get => (bool)GetValue(ShowProgressProperty); set => SetValue(ShowProgressProperty, value); }
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public bool AllowScroll { get => (bool)GetValue(AllowScrollProperty); set => SetValue(AllowScrollProperty, value); }

        // The view the inputs go in; empty until a layout sets it or the inputs are shown.
        public View FormContent
        {
            get => _form.Content;
            // Assigning FormContent, even null, marks the form as the layout's own; after a null
            // assignment, the next DisplayInputUI fills it again and takes ownership.
            set
            {
                _form.Content = value;
                _ownsForm = false;
            }
        }

        // The button that ends the step, for layouts that have one.
        public Button ButtonDone { get; protected set; }

        public List<Button> Buttons
        {
            get => _buttonList;
            set
            {
                _buttonList = value;
                // Setting the list replaces the buttons on screen; a null list just empties the
                // row.
                ShowButtons(value);
            }
        }

        // The buttons of the last step.
        public List<Button> ButtonContinue
        {
            get => _buttonContinue;
            set
            {
                _buttonContinue = value;
                ShowButtons(value);
            }
        }

        void ShowButtons(IEnumerable<Button> buttons)
        {
            _buttons.Children.Clear();
            // A null list becomes an empty sequence, so the row is still cleared.
            foreach (var button in buttons ?? Enumerable.Empty<Button>())
                _buttons.Children.Add(button);
        }

        void OnHeaderChanged(object oldValue, object newValue)
        {
            // Only FormBusy holds a BusyTracker, so for the other properties both checks do
            // nothing. Unsubscribing from the old tracker stops a replaced tracker from still
            // redrawing this layout.
            if (oldValue is BusyTracker oldTracker)
                oldTracker.PropertyChanged -= Busy_PropertyChanged;
            if (newValue is BusyTracker newTracker)
                newTracker.PropertyChanged += Busy_PropertyChanged;
            UpdateHeader();
        }

        void Busy_PropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateHeader();

        void UpdateHeader()
        {
            _progress.IsVisible = ShowProgress;
            _progress.Progress = Progress;
            // Visibility and spinning both follow the tracker; when there is no tracker, the
            // spinner is hidden.
            _busy.IsVisible = _busy.IsRunning = FormBusy?.IsBusy ?? false;
            _title.Text = Title;
            _title.IsVisible = !string.IsNullOrEmpty(Title);
            _subtitle.Text = Subtitle;
            _subtitle.IsVisible = !string.IsNullOrEmpty(Subtitle);
            // The description goes to the label as HTML when ContainsHtml reports markup, and
            // otherwise as plain text.
            _description.TextType = Description.ContainsHtml() ? TextType.Html : TextType.Text;
            _description.Text = Description;
            // The description is shown only when ShowDescription is on and there is text; for
            // example, ShowDescription true with an empty description still hides it.
            _description.IsVisible = ShowDescription && !string.IsNullOrEmpty(Description);
            // Neither turns scrolling off, so content taller than the row is clipped instead of
            // scrolling.
            _scroll.Orientation = AllowScroll ? ScrollOrientation.Vertical : ScrollOrientation.Neither;
        }

        void OnViewModelChanged(FlowProcessViewModel oldModel, FlowProcessViewModel newModel)
        {
            if (oldModel != null)
                oldModel.PropertyChanged -= ViewModel_PropertyChanged;
            if (newModel != null)
                newModel.PropertyChanged += ViewModel_PropertyChanged;
            BuildInputUI();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of step rebuilds the inputs and buttons; other view model changes
            // leave them alone.
            if (e.PropertyName == nameof(FlowProcessViewModel.CurrentStep))
                BuildInputUI();
        }

        // Shows the inputs of the current step and a button for each of its paths.
        protected virtual void BuildInputUI()
        {
            // Clearing first means a null step leaves none of the previous step's generated inputs
            // on screen.
            ResetInputUI();
            var step = ViewModel?.CurrentStep;
            if (step == null)
                return;

            // Inputs are shown in SortOrder. Select is lazy, so each field is created when
            // MakeInputContainer enumerates the sequence.
            var inputs = step.Inputs.OrderBy(i => i.SortOrder).Select(InputSelector.MakeInputView);
            DisplayInputUI(InputSelector.MakeInputContainer(inputs));

            var buttons = new List<Button>();
            // Back comes first when the model allows it, then one button per path. Each path
            // button sends its ButtonName as the command parameter, and shows ForwardButtonName as
            // its text when the path has no name.
            if (ViewModel.CanGoBack)
                buttons.Add(new Button { Text = AppHelpers.Localized("NavActionBack"), Command = ViewModel.GoBackAction.Command });
            foreach (var path in step.Paths ?? new List<FlowStepPath>())
                buttons.Add(new Button { Text = path.ButtonName ?? ViewModel.ForwardButtonName, Command = ViewModel.GoForwardAction.Command, CommandParameter = path.ButtonName });
            // Since buttons.Count can be zero only when there are no paths, this adds a plain
            // forward button exactly when Paths is null or empty. For example, CanGoBack with no
            // paths gives Back then the forward button, and two paths give Back and the two path
            // buttons.
            if (buttons.Count == 0 || (step.Paths?.Count ?? 0) == 0)
                buttons.Add(new Button { Text = ViewModel.ForwardButtonName, Command = ViewModel.GoForwardAction.Command, CommandParameter = ViewModel.ForwardButtonName });
            // Going through the Buttons setter puts the new list on screen.
            Buttons = buttons;
        }

        // Takes the inputs away when this layout put them in FormContent itself.
        protected virtual void ResetInputUI()
        {
            // Content that a layout supplied is left in place.
            if (_ownsForm)
                _form.Content = null;
        }

        // Puts the inputs in FormContent unless a layout has its own view there.
        protected virtual void DisplayInputUI(View ui)
        {
            // A view that a layout already put in FormContent takes precedence, and the generated
            // container is not shown.
            if (_form.Content == null)
            {
                _form.Content = ui;
                _ownsForm = true;
            }
        }
    }
}
