// Stand-in for Office's command bars: menus and buttons kept in memory; the host program draws
// them and raises a button's Click.
using System;
using System.Collections;

namespace GarraLix.Office9.Interop
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarControl
    {
        public string Caption = "";
        public string TooltipText = "";
        public bool Enabled = true;
        public bool BeginGroup;
        public int Id = 1;
    }

    public class CommandBarButton : CommandBarControl
    {
        public int FaceId;
        public MsoButtonStyle Style = MsoButtonStyle.msoButtonAutomatic;
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>The object the control stands for: for a button, the button itself.</summary>
        public object Control
        {
            get { return this; }
        }

        /// <summary>Takes the face from the clipboard; the stand-in menu draws captions only.</summary>
        public void PasteFace()
        {
        }

        /// <summary>What the host calls when the user clicks the item.</summary>
        public void Execute()
        {
            bool cancel = false;
            if (Click != null)
            {
                // A handler's CancelDefault is ignored, since the stub button has no action of its
                // own; in Office, setting it to true stops the control's built-in action.
                Click(this, ref cancel);
            }
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public readonly CommandBarControls Controls = new CommandBarControls();
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly ArrayList _controls = new ArrayList();

        public int Count { get { return _controls.Count; } }

        public CommandBarControl this[int index] { get { return (CommandBarControl)_controls[index - 1]; } }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control = (Type is MsoControlType && (MsoControlType)Type == MsoControlType.msoControlPopup)
                ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            // The id is only stored and the caption stays empty; Office, given the id of a
            // built-in control, adds that built-in control with its own caption and action.
            if (Id is int)
            {
                control.Id = (int)Id;
            }
            if (Before is int)
            {
                _controls.Insert((int)Before - 1, control);
            }
            else
            {
                _controls.Add(control);
            }
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return _controls.GetEnumerator();
        }
    }

    public class CommandBar
    {
        public readonly string Name;
        public readonly CommandBarControls Controls = new CommandBarControls();

        public CommandBar(string name)
        {
            Name = name;
        }

        /// <summary>The first control with the given type and id, looking into popups when recursive.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            // Tag and Visible are ignored here; Office also matches controls on them.
            return find(Controls, Type, Id, true.Equals(Recursive));
        }

        private static CommandBarControl find(CommandBarControls controls, object type, object id, bool recursive)
        {
            foreach (CommandBarControl control in controls)
            {
                bool typeMatches = !(type is MsoControlType) || ((MsoControlType)type == MsoControlType.msoControlPopup) == (control is CommandBarPopup);
                if (typeMatches && (!(id is int) || (int)id == control.Id))
                {
                    return control;
                }
                CommandBarPopup popup = control as CommandBarPopup;
                if (recursive && popup != null)
                {
                    CommandBarControl found = find(popup.Controls, type, id, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public class CommandBars
    {
        /// <summary>Id of the built-in control that is disabled while a cell is being edited.</summary>
        public const int EditSensitiveControlId = 18;

        private readonly CommandBar _worksheetMenuBar = new CommandBar("Worksheet Menu Bar");

        public CommandBars()
        {
            CommandBarControl merge = _worksheetMenuBar.Controls.Add(MsoControlType.msoControlButton, EditSensitiveControlId, null, null, true);
            merge.Caption = "&Merge Cells";
        }

        public CommandBar ActiveMenuBar { get { return _worksheetMenuBar; } }

        public CommandBar this[object index]
        {
            get
            {
                if (_worksheetMenuBar.Name.Equals(index))
                {
                    return _worksheetMenuBar;
                }
                throw new ArgumentException("No command bar named " + index);
            }
        }
    }
}
