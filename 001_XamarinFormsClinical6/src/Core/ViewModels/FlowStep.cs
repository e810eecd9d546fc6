/*
 * Models one step of a flow, built from a step DTO or filled with fixed sample data by the
 * parameterless constructor. Each path becomes a FlowStepPath holding NextStep transitions. Each
 * input becomes a StepInput whose "Isvalidated" changes are forwarded to IsValidatedAction. When
 * the user presses a button, NextStepId gathers the answers through CollectAnswers and checks them
 * against that button's transitions to choose the following step id. Reset drops the input
 * subscriptions and RefreshActions restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms.Clinical6.Core.Helpers;
using System.ComponentModel;
using Humanizer;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// One button's way out of a step: its name, its Capture flag and the transitions it can lead
    /// to.
    /// </summary>
    public class FlowStepPath
    {
        private readonly List<NextStep> _nextSteps;

        public FlowStepPath(FlowPathDto path)
        {
            ButtonName = path.ButtonName;
            Capture = path.Capture;
            _nextSteps = new List<NextStep>();
            if(path != null)
            {   
                NextButtonText = path.ButtonName;
                
                foreach (var next in path.NextDtoSteps)
                {
                    _nextSteps.Add(new NextStep(next.Step, next.Condition));
                }
            }
            // A path with no transitions ends the flow, so it is marked as the last step.
            if(_nextSteps.Count == 0)
            {
                IsLastStep = true;
            }
        }

        public string ButtonName { get; private set; }
        public bool Capture { get; private set; }
        public IReadOnlyList<NextStep> NextSteps => _nextSteps;

        public string NextButtonText { get; }

        public bool IsLastStep { get; set; }
    }

    /// <summary>
    /// FlowStep is one step/question in the flow.
    /// </summary>
    public class FlowStep
    {
        private List<StepInput> _stepInputs;
        private readonly List<NextStep> _nextSteps;

        /// <summary>
        /// Sample step with one required numeric range input from 0 to 100 and one path that has no
        /// transitions.
        /// </summary>
        public FlowStep()
        {
            Id = 222;
            ShowProgressBar = true;
            
            Footer = "Mock FlowStep Footer";
            Title = "Mock FlowStep Title";
            Subtitle = "Mock FlowStep Subtitle";
            Description = "Mock FlowStep Description";
            HelpText = "Mock FlowStep HelpText";
            ContentType = "Mock FlowStep ContentType";
            SortOrder = 0;
            ImageUrl = "cardimageflowa";
            var pathDto = new FlowPathDto
            {
                ButtonName = "Mock PathDto ButtonName",
                Capture = false,
                NextDtoSteps = Array.Empty<FlowPathNextDto>(),
            };
          
            Paths= new List<FlowStepPath>
            {
                new FlowStepPath(pathDto)
                {
                    // The path has no next steps, so its constructor set IsLastStep to true; this
                    // initializer runs afterwards and sets it back to false.
                    IsLastStep = false
                }
            };
            IsLastStep = false;
            
            var input = new FlowInputDto
            {
                QuestionType = "numeric",
                Id = 12,
                Code = "WSPAI06",
                StorageAttribute = "12",
                Max = "100",
                MaxLabel = "The best health you can imagine",
                Min = "0",
                MinLabel = "The worst health you can imagine",
                MidLabel = "This is the middle label",
                Interval = 1,
                TickLabelInterval = 10,
                TickMajorInterval = 10,
                TickMinorInterval = 2,
                ValidationExpression = null,
                ValidationDetails = new FlowValidation(),
                Instructions = null,
                Required = true,
                Title = @"Please refer to hte numbers on the scale to indicate how your health is TODAY.",
                Body = null,
                Style = "range",
               
            };
            var step = new FlowStepDto
            {
                Title = "Mock FlowStepDto Title",
                SliderOrientation = "vertical",                
            };
            _stepInputs = new List<StepInput>
            {
                StepInput.MakeFromDto(input, step),
            };
           
            _stepInputs[0].SortOrder = 0;
            // Subscribes the single sample input in the same way the DTO constructor subscribes
            // every input.
            _stepInputs[0].PropertyChanged += new PropertyChangedEventHandler(Input_PropertyChanged);
        }

        public FlowStep(FlowStepDto step, int sortOrder = 0)
        {
            Id = step.Id;

            ShowProgressBar = step.ShowProgressBar;
            Footer = step.Footer;
            
            Title = step.Title;
            Subtitle = step.Subtitle;
            
            // A description that is the literal text "null", or that repeats the title, is dropped
            // so it is not shown twice.
            Description = step.Description == "null" || step.Description == Title ? null : step.Description;
           
            HelpText = step.HelpText;
            ContentType = step.ContentType;
            SortOrder = sortOrder;

            string imageUrl = step.FlowImage?.Original;
            // Only a well-formed absolute URI is kept; otherwise ImageUrl stays null.
            if (!String.IsNullOrEmpty(imageUrl) && Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
            {
                ImageUrl = imageUrl;
            }
            // load paths for this step
            Paths = new List<FlowStepPath>();
            
            foreach (var path in step.PathsDto)
            {
                Paths.Add(new FlowStepPath(path));
            }

            var nextPath = Paths?.FirstOrDefault();
            // Example: no paths, or one path with zero next steps, makes this the last step; two
            // paths that both have zero next steps do not.
            if(Paths.Count == 0 || (Paths.Count == 1 && nextPath != null && nextPath.IsLastStep))
            {
                IsLastStep = true;
            }

            // Each input's SortOrder is its position in the DTO list. A null input list gives an
            // empty list, so later loops and CollectAnswers work with zero inputs.
            _stepInputs = step.InputsDto?.Select((input, index) =>
            {
                var stepInput = StepInput.MakeFromDto(input, step);
                stepInput.SortOrder = index;
                return stepInput;
            }).ToList() ?? new List<StepInput>();

            foreach (var input in _stepInputs)
            {
                input.PropertyChanged += new PropertyChangedEventHandler(Input_PropertyChanged);;
            }
        }

        /// <summary>
        /// The string must match the property name that StepInput raises from its Isvalidated
        /// setter. That setter raises the name on every assignment, so the action runs after each
        /// validation even when the result is unchanged.
        /// </summary>
        private void Input_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Isvalidated")
            {
                IsValidatedAction?.Invoke();
            }
        }


        public int Id { get; }
        
        public string HelpText { get; }

        public string Description { get; set; }
        public string ImageUrl { get; set; }

        public int SortOrder { get; }

        public IReadOnlyList<StepInput> Inputs => _stepInputs;

        /// <summary>
        /// Maps input Id to the current Value, which may be null. Two inputs with the same Id make
        /// ToDictionary throw ArgumentException.
        /// </summary>
        public IDictionary<int, string> CollectAnswers()
        {
            return _stepInputs.ToDictionary(input => input.Id, input => input.Value);
        }

        /// <summary>
        /// Besides clearing Completed, this unsubscribes every input, so IsValidatedAction stays
        /// silent until RefreshActions is called. Removal works with a new delegate instance
        /// because delegates compare equal when their target and method match.
        /// </summary>
        public void Reset()
        {
            Completed = false;
            foreach (var input in _stepInputs)
            {
                input.Reset();
                input.PropertyChanged -= new PropertyChangedEventHandler(Input_PropertyChanged);
            }
        }

        /// <summary>
        /// Removing before adding leaves one subscription per input, so calling this repeatedly
        /// does not stack handlers.
        /// </summary>
        public void RefreshActions()
        {
            foreach (var input in _stepInputs)
            {
                input.PropertyChanged -= new PropertyChangedEventHandler(Input_PropertyChanged);
                input.PropertyChanged += new PropertyChangedEventHandler(Input_PropertyChanged);
            }
        }

        /// <summary>
        /// Gets the Id of the next step based on current user inputs. Returns null if no matching transition found.
        /// </summary>
        public int? NextStepId(string buttonName)
        {
            // The path is matched by exact button name. Example: with transitions to 5 (field 12 >
            // 50) and then to 6 (no condition), an answer of "30" skips 5 and returns 6. If every
            // transition has conditions and none match, the first transition's target is used. The
            // result is null only when the path has no transitions.
            var path = Paths.Find(p => p.ButtonName == buttonName); 
            var values = CollectAnswers();
            var next = path.NextSteps.FirstOrDefault(step => step.Matches(values))?.Next;
            if(!next.HasValue)
            {
                next = path.NextSteps.FirstOrDefault()?.Next;
            }
            return next;
        }

        /// <summary>
        /// Validates all inputs.
        /// </summary>
        /// <returns>True if all inputs are valid, otherwise false</returns>
        public bool Validate() => _stepInputs.All(input => input.Validate());

        /// <summary>
        /// Reads the cached flags without running validation again; a step with no inputs counts as
        /// validated.
        /// </summary>
        public bool IsValidated => _stepInputs.All(input => input.Isvalidated);

        /// <summary>
        /// True when at least one input is required.
        /// </summary>
        public bool IsRequired => _stepInputs.Where(input => input.Required).FirstOrDefault() != null;

        public Action IsValidatedAction { get; set; }

        public Action<string> ChangeRange { get; set; }
        public IReadOnlyList<NextStep> NextSteps => _nextSteps;

        public List<FlowStepPath> Paths { get; private set; }
        public bool IsLastStep { get; set; }
        public bool IsFirstStep { get; set; }
        
        public string NextButtonText { get; }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Footer { get; set; }
        public bool ShowProgressBar { get; }
        public bool Completed { get; set; } = false;
        public string ContentType { get; }
    }
}
