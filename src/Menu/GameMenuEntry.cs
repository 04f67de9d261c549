/*
 * Describes one selectable line in a game menu and how selecting it changes it. Selection can flip
 * an On/Off toggle, step a percentage in tens, or cycle through a fixed list of values. It then
 * rebuilds the visible caption from the stored base text and the entry's current state. If the
 * entry is tied to a MenuParameter, its resulting Value is written into the parameter dictionary
 * reached through its owning GameMenu. Any attached callback then runs.
 */
using System.Linq;

namespace Battlepaths.Menu
{
    public class MenuEntrySelectionCallbackArgs
    {
    }

    public class GameMenuEntry
    {
        private string captionText_;

        /// <summary>
        /// The base text is kept apart from Caption, so each rebuild appends exactly one suffix to
        /// the original words instead of stacking suffixes.
        /// </summary>
        public GameMenuEntry(string caption, string description, int nextMenuId, MenuParameter parameter, string value, bool deactivated, bool togglable, bool toggleValue)
        {
            captionText_ = caption;
            Deactivated = deactivated;
            Description = description;
            NextMenuId = nextMenuId;
            Parameter = parameter;
            IsTogglable = togglable;
            ToggleValue = toggleValue;
            Value = value;
           
            MakeCaption();
        }
        
        public GameMenuEntry(string caption, string description, int nextMenuId, MenuParameter parameter, string value, bool deactivated) : this(caption, description, nextMenuId, parameter, value, deactivated, false, false)
        {
        }
        
        /// <summary>
        /// Entries built with this constructor are never deactivated; the callback is attached
        /// after the chained constructors have run.
        /// </summary>
        public GameMenuEntry(string caption, string description, int nextMenuId, MenuParameter parameter, string value, dMenuEntrySelectionCallback callbackFunction) : this (caption, description, nextMenuId, parameter, value, false)
        {
            CallbackFunction = callbackFunction;
        }
        
        public GameMenuEntry(string caption, int nextMenuId, MenuParameter parameter, string value) : this (caption, "", nextMenuId, parameter, value, null)
        {
        }
        
        /// <summary>
        /// Plain navigation entry: empty description, no parameter, empty value, no callback,
        /// active and not togglable.
        /// </summary>
        public GameMenuEntry(string caption, int nextMenuId) : this(caption, nextMenuId, MenuParameter.None, "")
        {
        }
        
        /// <summary>
        /// The captions returned by the navigation change after this call, so a caption the caller
        /// looked up earlier may no longer match the entry.
        /// </summary>
        public void Select()
        {
            if (IsTogglable)
            {
                ToggleValue = !ToggleValue;
            }
            
            if (IsPercentage)
            {
                // The value steps by 10 and wraps only after passing 100. For example, 90 becomes
                // 100, and 100 becomes 110 and then resets to 0.
                PercentageValue = PercentageValue + 10;
                    
                if (PercentageValue > 100)
                {
                    PercentageValue = 0;
                }
            }
            
            if (IsValueSet)
            {
                // Cycles with wraparound. With three values, index 2 becomes 0.
                CurrentValueIndex = (CurrentValueIndex + 1) % Values.Count();
            }
            
            // Runs before the parameter write because MakeCaption is what copies the new state
            // into Value.
            MakeCaption();
            
            if (Parameter != MenuParameter.None)
            {
                GameMenu.Parent.Parameters[Parameter] = Value;
            }

            if (CallbackFunction != null)
            {
                CallbackFunction.Invoke(null);
            }
        }
        
        /// <summary>
        /// If an entry has more than one mode flag, toggle wins over percentage, and percentage
        /// wins over value set. Only the matching branch refreshes Value; a plain entry keeps the
        /// Value it was given.
        /// </summary>
        public void MakeCaption()
        {
            if (IsTogglable)
            {
                if (ToggleValue)
                {
                    Value = "On";
                    Caption = captionText_ + " On";
                }

                else
                {
                    Value = "Off";
                    Caption = captionText_ + " Off";
                }
            }
            
            else if (IsPercentage)
            {
                Value = PercentageValue.ToString();
                Caption = captionText_ + " " + Value + "%";
            }
            
            else if (IsValueSet)
            {
                // Assumes Values is set and CurrentValueIndex lies within it whenever IsValueSet
                // is true.
                Value = Values[CurrentValueIndex];
                Caption = captionText_ + " " + Value;
            }
            
            else
            {
                Caption = captionText_;
            }
        }
        
        public string Caption { get; set; }
        public dMenuEntrySelectionCallback CallbackFunction { get; set; }
        public bool Deactivated { get; set; }
        public string Description { get; set; }
        public GameMenu GameMenu { get; set; }
        public int NextMenuId { get; set; }
        public MenuParameter Parameter { get; set; }
        public bool IsPercentage { get; set; }
        public int PercentageValue { get; set; }
        public bool IsTogglable { get; set; }
        public bool ToggleValue { get; set; }
        public bool IsValueSet { get; set; }
        public int CurrentValueIndex;
        public string[] Values { get; set; }
        public string Value { get; set; }
    }
}
