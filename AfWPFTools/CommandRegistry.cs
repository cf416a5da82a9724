using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;

namespace Braveren.AppFramework.WPF
{
    using ICommand = System.Windows.Input.ICommand;
public class CommandRegistry
{
    /// <summary>
    /// This is the main Command that shows the Command Dialog.
    /// </summary>
    private static ModelCommand _customizeCommand;
    /// <summary>
    /// This is the global context name.  This value is gotten from the resource string.
    /// </summary>
    private static string _globalContext = "";
    /// <summary>
    /// This is the default context name.  This value is gotten from the resource string.
    /// </summary>
    private static string _defaultContext = "";

    /// <summary>
    /// This is the default ViewCommandList.  This is used when the Default Settings are requested.
    /// </summary>
    private static ViewCommandList DefaultRegisteredCommands = new ViewCommandList();

    /// <summary>
    /// This is the command registered by external users.
    /// </summary>
    internal static ViewCommandList RegisteredCommands = new ViewCommandList();

    /// <summary>
    /// This is the list of registered contexts.
    /// </summary>
    public static ObservableCollection<string> RegisteredContexts = new ObservableCollection<string>();

    /// <summary>
    /// This is the currently loaded command contexts and the objects they were added from (DependencyObjects).
    /// </summary>
    public static ContextDictionary ActiveContexts = new ContextDictionary();

    /// <summary>
    /// This is the currently loaded commands.
    /// </summary>
    private static ActiveCommandDictionary ActiveCommands = new ActiveCommandDictionary();

    public static event ActiveContextsChangedHandler ActiveContextsChanged;
    public static event ActiveViewCommandListsChangedHandler ActiveViewCommandListsChanged;

    /// <summary>
    /// This dependency property is used to help find where the context should be set to.  Since a context is a fixed string,
    /// if two elements are nested, the innermost one stomps the context name.  The logical parent does not change so this property 
    /// is used to indicate that the elements context is the same as the logical parent.
    /// </summary>
    public static readonly DependencyProperty ForceCommandsRippleUpProperty =
        DependencyProperty.RegisterAttached("ForceCommandsRippleUp", typeof(bool), typeof(CommandRegistry), new PropertyMetadata(false));
    /// <summary>
    /// This is the UI element's Context.  If it is set to "Global" it is available when any UI Element is loaded on the screen.
    /// </summary>
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty ContextProperty =
        DependencyProperty.RegisterAttached("Context", typeof(string), typeof(CommandRegistry),
                                                     new PropertyMetadata(null, new PropertyChangedCallback(ContextChanged)));

    /// <summary>
    /// This is the ViewCommandList that is to be used by this UI Element.
    /// </summary>
    public static DependencyProperty ViewCommandsProperty =
        DependencyProperty.RegisterAttached("ViewCommands", typeof(ViewCommandList), typeof(CommandRegistry),
                                                     new PropertyMetadata(null, new PropertyChangedCallback(ViewCommandsChanged)));
    /// <summary>
    /// This property is used to indicate if a control and it's ViewCommands are active.
    /// </summary>
    public static DependencyProperty IsCommandsDisabledProperty =
        DependencyProperty.RegisterAttached("IsCommandsDisabled", typeof(bool), typeof(CommandRegistry),
                                                     new PropertyMetadata(false, new PropertyChangedCallback(IsCommandsDisabledChanged)));

    /// <summary>
    /// This property is used to supress Input.KeyDown of the spacebar key when a button has the focus
    /// </summary>
    public static DependencyProperty SupressButtonSpaceKeyProperty =
        DependencyProperty.RegisterAttached("SupressButtonSpaceKey", typeof(bool), typeof(CommandRegistry),
                                                     new PropertyMetadata(false, new PropertyChangedCallback(SupressButtonSpaceKeyChanged)));


    /// <summary>
    /// Dependency property that indicates that the ItemCollection has a context listener.
    /// </summary>
    public static DependencyProperty ListenToContextProperty =
        DependencyProperty.RegisterAttached("ListenToContext", typeof(bool), typeof(CommandRegistry),
                                                     new PropertyMetadata(false, new PropertyChangedCallback(ContextListenerChanged)));

    /// <summary>
    /// Dependency property that holds the ID used to identify and place dynamically inserted elements.
    /// </summary>
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty MenuIDProperty =
        DependencyProperty.RegisterAttached("MenuID", typeof(string), typeof(CommandRegistry));

    /// <summary>
    /// These dependency properties are used to indicate where an element must be dynamically inserted to.  This insertion point
    /// can be identified-by the Start/End which is a range (a search exists for a valid insertion point) or can be directly indicated
    /// if the ID is in the Before/After list.  If neither Start/End are set a search is done for the "best" insertion point...
    /// </summary>
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty MenuDynamicInsertStartIDProperty =
        DependencyProperty.RegisterAttached("MenuDynamicInsertStartID", typeof(string), typeof(CommandRegistry));
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty MenuDynamicInsertEndIDProperty =
        DependencyProperty.RegisterAttached("MenuDynamicInsertEndID", typeof(string), typeof(CommandRegistry));
    /// <summary>
    /// These dependency properties are used to indicate where an element must be dynamically inserted to.  This insertion point
    /// can be identified-by the Start/End which is a range (a search exists for a valid insertion point) or can be directly indicated
    /// if the ID is in the Before/After list.  If neither Start/End are set a search is done for the "best" insertion point...
    /// </summary>
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty MenuDynamicInsertBeforeIDProperty =
        DependencyProperty.RegisterAttached("MenuDynamicInsertBeforeID", typeof(string), typeof(CommandRegistry));
    [Localizability(LocalizationCategory.NeverLocalize)]
    public static DependencyProperty MenuDynamicInsertAfterIDProperty =
        DependencyProperty.RegisterAttached("MenuDynamicInsertAfterID", typeof(string), typeof(CommandRegistry));

    private static DependencyProperty MenuDynamicRefCountProperty =
        DependencyProperty.RegisterAttached("MenuDynamicRefCount", typeof(int), typeof(CommandRegistry));

    private static List<FrameworkElement> ContextListeners = new List<FrameworkElement>();

    static CommandRegistry()
    {
        // The customize command has no CanExecute handler, so it is passed null.
        _customizeCommand = new ModelCommand(ShowCommandDialog, null);

        // read the global context name
        ResourceDictionary dict = new ResourceDictionary();

        // A failed resource load is swallowed, which leaves both context names as "" and
        // RegisteredContexts empty.
        try
        {
            dict.Source = new Uri("pack://application:,,,/AfWPFTools;component/KeyMapping/ModelViewCommandStrings.xaml", UriKind.Absolute);
            _defaultContext = (string)dict["DefaultContextName"];
            _globalContext = (string)dict["GlobalContextName"];
            RegisteredContexts.Add(DefaultContext);
        }
        catch { }
    }

    /// <summary>
    /// Display the command dialog.
    /// </summary>
    /// <param name="Parameter">Not Used.</param>
    private static void ShowCommandDialog(object Parameter)
    {
        CommandDialog CommandMapping = new CommandDialog();

        CommandMapping.lbCommands.DataContext = RegisteredCommands;
        CommandMapping.cbContexts.DataContext = RegisteredContexts;
        CommandMapping.cbContexts.SelectedIndex = 0;
        CommandMapping.ShowDialog();

        //The user may have changed things around...
        UpdateActiveCommands();
    }

    /// <summary>
    /// This routine is used to update all the currently active commands and the default commands.
    /// </summary>
    public static void Update()
    {
        foreach (ViewCommand command in RegisteredCommands)
        {
            UpdateDefaultGestures(command);
        }

        UpdateActiveCommands();
    }

    /// <summary>
    /// This routine is used to update (clear the gestures and re-add) all the active commands.
    /// </summary>
    private static void UpdateActiveCommands()
    {
        foreach (KeyValuePair<object, ViewCommandList> kvp in ActiveCommands)
        {
            foreach (ViewCommand vc in kvp.Value)
            {
                UpdateCommand(vc, kvp.Key);
            }
        }
    }

    /// <summary>
    /// Test to determine if the command has its default settings.
    /// </summary>
    /// <param name="cmd">command to test</param>
    /// <returns>True if the ViewCommand has the default settings</returns>
    public static bool IsCommandHasDefaultGestures(ViewCommand cmd)
    {
        // Defaults are the snapshot taken the first time a command of this name was registered.
        // Later registrations with the same name are ignored.
        ViewCommand DefaultCommand = DefaultRegisteredCommands.GetViewCommandByName(cmd.Name);

        if (DefaultCommand != null)
        {
            // quick length check...
            if (DefaultCommand.ContextGestures.Count != cmd.ContextGestures.Count)
                return false;

            // are all the gestures in the default gesture set?
            foreach (ContextGesture gesture in cmd.ContextGestures)
            {
                //are all the default gestures in the command
                if (DefaultCommand.ContextGestures.Count(x => x.Key == gesture.Key && x.Modifiers == gesture.Modifiers) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        // A command with no default snapshot is reported as non-default.
        return false;
    }

    /// <summary>
    /// This routine is used to reset the command gestures back to the default settings.
    /// </summary>
    /// <param name="cmd">The command to reset.</param>
    /// <returns>True if it worked</returns>
    public static bool ResetCommandGestures(ViewCommand cmd)
    {
        ViewCommand DefaultCommand = DefaultRegisteredCommands.GetViewCommandByName(cmd.Name);

        if (DefaultCommand != null)
        {
            cmd.ContextGestures.Clear();

            foreach (ContextGesture gesture in DefaultCommand.ContextGestures)
            {
                cmd.ContextGestures.Add(new ContextGesture(gesture.Context, gesture.Key, gesture.Modifiers));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// This is the main ModelCommand.  This command dialog is used to display available view commands and gestures.
    /// </summary>
    public static ModelCommand CustomizeCommand
    {
        get { return _customizeCommand; }
    }

    /// <summary>
    /// This routine is used to add a new command.  If the command already exists the routine just returns.
    /// </summary>
    /// <param name="NewCommand">New Command</param>
    public static void RegisterCommand(ViewCommand NewCommand)
    {
        // The name is the identity. A second registration with the same name leaves the first
        // command and its defaults unchanged.
        foreach (ViewCommand command in RegisteredCommands)
        {
            if (NewCommand.Name == command.Name)
                return;
        }

        // Empty contexts are normalised before the snapshot, so the defaults hold DefaultContext
        // rather than "".
        UpdateDefaultGestures(NewCommand);

        // add it to the current list
        RegisteredCommands.Add(NewCommand);

        // add it to a backup list so we can restore to default settings if needed.
        ViewCommand c = new ViewCommand { Name = NewCommand.Name };
        foreach (ContextGesture cg in NewCommand.ContextGestures)
        {
            c.ContextGestures.Add(new ContextGesture(cg.Context, cg.Key, cg.Modifiers));
        }
        DefaultRegisteredCommands.Add(c);
    }

    /// <summary>
    /// This routine is used to add a list of commands to what is current registered.  The update routine should be called
    /// prior to this to update the current command list with the last settings.  If commands already exist they are ignored.
    /// </summary>
    /// <param name="NewCommands">New commands to add</param>
    public static void RegisterCommandList(ViewCommandList NewCommands)
    {
        if (NewCommands != null)
            foreach (ViewCommand command in NewCommands)
            {
                RegisterCommand(command);
            }
    }

    /// <summary>
    /// This routine is used to accept user settings from the command dialog.  The commands are added to the registered command list.
    /// </summary>
    public static ViewCommandList UserSettings
    {
        get
        {
            return RegisteredCommands;
        }
        set
        {
            foreach (ViewCommand command in value)
            {
                // Only names that are already registered are updated. Unknown names in the
                // incoming settings are ignored.
                for (int i = 0; i < RegisteredCommands.Count; i++)
                {
                    if (RegisteredCommands[i].Name == command.Name)
                    {
                        // This normalises the incoming command itself, so a caller's empty
                        // contexts are rewritten in place.
                        UpdateDefaultGestures(command);

                        RegisteredCommands[i].ContextGestures.Clear();
                        foreach (ContextGesture cg in command.ContextGestures)
                        {
                            ContextGesture newCG = new ContextGesture(cg.Context, cg.Key, cg.Modifiers);
                            RegisteredCommands[i].ContextGestures.Add(newCG);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This routine helps make it easier to create a new command to update the registered command list.
    /// </summary>
    /// <param name="Name">Command Name</param>
    /// <param name="Description">Command Description</param>
    /// <returns/>
    public static ViewCommand RegisterCommand(string Name, string Description)
    {
        ViewCommand newViewCommand = new ViewCommand(Name, Description);

        RegisterCommand(newViewCommand);

        return newViewCommand;
    }

    /// <summary>
    /// This routine helps make it easier to create a new command to update the registered command list.
    /// </summary>
    /// <param name="Name">Command Name</param>
    /// <param name="Description">Command Description</param>
    /// <param name="Parameter">Parameter passed back to the command execute routine</param>
    /// <returns>The newly created ViewCommand</returns>        
    public static ViewCommand RegisterCommand(string Name, string Description, object Parameter)
    {
        ViewCommand newViewCommand = new ViewCommand(Name, Description, Parameter);

        RegisterCommand(newViewCommand);

        return newViewCommand;
    }

    /// <summary>
    /// This routine helps make it easier to create a new command to update the registered command list.
    /// </summary>
    /// <param name="Name">Command Name</param>
    /// <param name="Description">Command Description</param>
    /// <param name="Parameter">Parameter passed back to the command execute routine</param>
    /// <param name="ContextGestures">The context and which gestures to use (uses at least one)</param>        
    public static ViewCommand RegisterCommand(string Name, string Description, object Parameter, ContextGesture c)
    {
        ViewCommand newViewCommand = new ViewCommand(Name, Description, Parameter, c);

        RegisterCommand(newViewCommand);

        return newViewCommand;
    }

    /// <summary>
    /// This routine helps make it easier to create a new command to update the registered command list.
    /// </summary>
    /// <param name="Name">Command Name</param>
    /// <param name="Description">Command Description</param>
    /// <param name="Parameter">Parameter passed back to the command execute routine</param>
    /// <param name="ContextGestures">The context and which gestures to use (uses at least one)</param>        
    public static ViewCommand RegisterCommand(string Name, string Description, object Parameter, ContextGesture[] ca)
    {
        ViewCommand newViewCommand = new ViewCommand(Name, Description, Parameter, ca);

        RegisterCommand(newViewCommand);

        return newViewCommand;
    }

    /// <summary>
    /// This routine is used to register a new context.
    /// </summary>
    /// <param name="NewContext">The new context name</param>
    public static void RegisterContext(string NewContext)
    {
        if (!RegisteredContexts.Contains(NewContext))
        {
            // Index 1 keeps the default context at index 0, which is the entry the command dialog
            // selects first. If the constructor failed to load the resource strings, the list is
            // empty and this insert throws.
            RegisteredContexts.Insert(1, NewContext);
        }
    }

    /// <summary>
    /// Use this property to find the Global context name.
    /// </summary>
    public static string GlobalContext
    {
        get { return _globalContext; }
    }

    public static string DefaultContext
    {
        get { return _defaultContext; }
    }

    /// <summary>
    /// This routine is used to add a new context.
    /// </summary>
    /// <param name="ContextName"></param>
    public static void AddContext(string ContextName, UIElement ui)
    {
        // A null or empty context is ignored, so elements without a Context property never enter
        // ActiveContexts.
        if (ContextName == null || ContextName == "")
            return;

        List<UIElement> contextObjects;

        if (ActiveContexts.TryGetValue(ContextName, out contextObjects))
        {
            if (!contextObjects.Contains(ui))
            {
                contextObjects.Add(ui);
            }
        }
        else
        {
            contextObjects = new List<UIElement>();
            contextObjects.Add(ui);
            ActiveContexts.Add(ContextName, contextObjects);
        }

        // fixup any pending gestures...
        foreach (ViewCommandList vcl in ActiveCommands.Values)
        {
            foreach (ViewCommand vc in vcl)
            {
                foreach (ContextGesture cg in vc.ContextGestures)
                {
                    // A gesture left unbound because its context was inactive is bound to the
                    // element that just activated the context. The element must not already have
                    // the same key combination bound.
                    if ((cg.Context == ContextName) && (cg.UI == null))
                    {
                        // The first element to load for a context takes every pending gesture.
                        // Later elements only get instance copies from UpdateCommand.
                        if (!UIHasGesture(ui, cg))
                            cg.UI = ui;
                    }
                }
            }

        }


        // let my listeners know that the context has changed
        if (ActiveContextsChanged != null)
            ActiveContextsChanged(ui, ContextName, ActiveChangedAction.Loaded);
    }

    /// <summary>
    /// This routine is used to remove a context.
    /// </summary>
    /// <param name="ContextName"></param>
    public static void RemoveContext(string ContextName, UIElement ui)
    {
        if (ContextName == null || ContextName == "")
            return;

        List<UIElement> contextObjects;

        if (ActiveContexts.TryGetValue(ContextName, out contextObjects))
        {
            // The context is dropped only when its last element leaves. Gestures are unbound for
            // this element only.
            contextObjects.Remove(ui);

            if (contextObjects.Count == 0)
            {
                ActiveContexts.Remove(ContextName);
            }
        }

        // fixup any pending gestures...
        foreach (ViewCommandList vcl in ActiveCommands.Values)
        {
            foreach (ViewCommand vc in vcl)
            {
                foreach (ContextGesture cg in vc.ContextGestures)
                {
                    if (cg.UI == ui)
                        cg.UI = null;
                }
            }

        }

        // let my listeners know that the context has changed
        if (ActiveContextsChanged != null)
            ActiveContextsChanged(ui, ContextName, ActiveChangedAction.Unloaded);
    }

    /// <summary>
    /// Test to see if the gesture passed in is already being used.
    /// </summary>
    /// <param name="ui">the element to test</param>
    /// <param name="mbcg">The gesture to test</param>
    /// <returns>True if it is already being used, else false</returns>
    private static bool UIHasGesture(UIElement ui, ContextGesture mbcg)
    {
        foreach (InputBinding ip in ui.InputBindings)
        {
            if (mbcg.CompareGesture(ip.Gesture))
                return true;
        }

        return false;
    }

    /// <summary>
    /// This routine is used to find the context from an element up to the root.
    /// </summary>
    /// <param name="d">The element to look for.</param>
    /// <returns>The context if found, or "" if not found</returns>
    public static string RippleContextUp(DependencyObject d)
    {
        string Context = null;

        while (d != null)
        {
            if (d is UIElement)
            {
                Context = GetContext(d as UIElement);
            }

            if ((Context != null) && (Context != ""))
            {
                return Context;
            }

            // Unlike RippleCommandUp, this walk follows FrameworkElement.Parent, goes through
            // popups, and ignores disabled flags.
            if (d is System.Windows.FrameworkElement)
                d = (d as System.Windows.FrameworkElement).Parent;
            else
            {
                d = VisualTreeHelper.GetParent(d);
            }
        }

        return "";
    }

    /// <summary>
    /// This routine is used to add a ViewCommandList to the currently active commands.  If the list exists it will be replaced with the new one...
    /// </summary>
    /// <param name="vl">View Command List</param>
    /// <param name="source">The source of the list (UI element key)</param>
    public static void AddCommands(ViewCommandList vl, object source)
    {
        if (vl == null || source == null)
            return;

        //only add them if not already in the active list
        foreach (ViewCommand command in vl)
        {
            UpdateCommand(command, source);
        }

        // Gestures are refreshed on every call, but the list is stored, announced and templated
        // only the first time a source is seen. A new list for a known source is therefore not
        // stored.
        if (!ActiveCommands.ContainsKey(source))
        {
            ActiveCommands.Add(source, vl);

            if (ActiveViewCommandListsChanged != null)
                ActiveViewCommandListsChanged(source, vl, ActiveChangedAction.Loaded);

            if (source is UIElement)
                UpdateMenuTemplates(vl, source as UIElement);

            AddMenuTemplates(vl);
        }
    }

    /// <summary>
    /// This routine is used to remove and clear all the ContextGesture (which contain the InputBindings)
    /// created for the ViewCommands.  This should be done when the UI element is unloaded for example or when the context
    /// is no longer valid.
    /// </summary>
    /// <param name="vl">The list loaded</param>
    public static void RemoveCommands(ViewCommandList vl, object source)
    {
        if (vl == null)
            return;

        foreach (ViewCommand command in vl)
        {
            // The index advances only when nothing is removed, because Remove shifts later items
            // down into the current slot.
            for (int i = 0; i < command.ContextGestures.Count; )
            {
                ContextGesture cg = command.ContextGestures[i];

                // Every gesture is unbound, whether kept or removed, so no binding is left on an
                // element that is going away.
                cg.UI = null;

                // if we created this gesture due to a multiple instance type scenario, delete it now it 
                // is no longer needed since we have removed the UI element...
                if (cg._createdForMultipleInstance)
                {
                    command.ContextGestures.Remove(cg);
                }
                else i++;
            }
        }

        ActiveCommands.Remove(source);

        RemoveViewCommandTemplates(vl);

        if (ActiveViewCommandListsChanged != null)
            ActiveViewCommandListsChanged(source, vl, ActiveChangedAction.Unloaded);
    }

    /// <summary>
    /// This routine is used to update a command's gestures from the registered command list.  This normally gets called
    /// when the user has re-created their command list.
    /// </summary>
    /// <param name="command"/>
    private static void UpdateCommandGestures(ViewCommand command)
    {
        foreach (ViewCommand c in RegisteredCommands)
        {
            if (c.Name == command.Name)
            {
                // A registered Command only replaces this command's Command when it is non-null. A
                // null registration leaves the active command's own Command in place.
                if (c.Command != null)
                    command.Command = c.Command;

                // we need to save the UI and context params so we can reload them...
                Dictionary<string, UIElement> uis = new Dictionary<string, UIElement>();

                // Before the gestures are rebuilt from the registered settings, each context's
                // bound element is saved. A gesture that was rewritten from the default context is
                // keyed under DefaultContext, so it finds the registered default-context entry
                // again.
                foreach (ContextGesture cg in command.ContextGestures)
                {
                    string CorrectContext = cg.Context;

                    if (cg._createdFromDefaultContext)
                    {
                        CorrectContext = DefaultContext;
                    }

                    if (cg.UI != null)
                    {
                        // When several gestures share a context, only the first bound element is
                        // kept.
                        if (!uis.ContainsKey(CorrectContext))
                            uis.Add(CorrectContext, cg.UI);
                        // UI is cleared before Clear, which presumably detaches the old binding
                        // from its element.
                        cg.UI = null;
                    }
                }

                // The registered gestures are read before the clear: a list registered as it is
                // active (a Registration's AddCommands and RegisterCommandList of one list) holds
                // the same command here.
                List<ContextGesture> registered = new List<ContextGesture>(c.ContextGestures);
                command.ContextGestures.Clear();

                foreach (ContextGesture cg in registered)
                {
                    ContextGesture newGest = new ContextGesture(cg.Context, cg.Key, cg.Modifiers);
                    newGest.ProcessRepeat = cg.ProcessRepeat;
                    command.ContextGestures.Add(newGest);

                    // A rebuilt gesture takes back the element saved under its registered context.
                    // Gestures for contexts with no saved element stay unbound until AddContext or
                    // RippleCommandUp binds them.
                    if (uis.ContainsKey(cg.Context))
                        newGest.UI = uis[cg.Context];
                }
            }
        }
    }

    /// <summary>
    /// This routine is used to update the gestures of a custom command.
    /// </summary>
    /// <param name="command"></param>
    private static void UpdateDefaultGestures(ViewCommand command)
    {
        foreach (ContextGesture cg in command.ContextGestures)
        {
            if (cg.Context == null || cg.Context == "")
                cg.Context = DefaultContext;
        }
    }

    /// <summary>
    /// This routine is used to update a ViewCommand's UI.
    /// </summary>
    /// <param name="v">The ViewCommand</param>
    private static void UpdateCommand(ViewCommand v, object source)
    {
        // reset the default contexts
        UpdateDefaultGestures(v);

        // pull the gesture data from the registered command list...
        UpdateCommandGestures(v);

        ContextGestureList cgCopy = new ContextGestureList();
        foreach (ContextGesture cg in v.ContextGestures)
        {
            // Walking up the tree binds this gesture to the nearest ancestor with a context. If
            // the gesture's context was the default one, it is rewritten to that ancestor's
            // context.
            UIElement ui = RippleCommandUp(cg, source);

            // Every other active element registered under the same context gets its own copy of
            // the gesture, so one shortcut works in every open instance. A copy is made only when
            // that element has no binding for the same key combination yet.
            if (ActiveContexts.ContainsKey(cg.Context))
            {
                foreach (UIElement u in ActiveContexts[cg.Context])
                {
                    if (u != ui)
                    {
                        // this is the case where we have the same gestures for multiple instances.
                        // This only applies to ContextGestures that have a 
                        // command (not the standard system ones) so for multi-instance applications
                        // the default gestures should be left blank.
                        ContextGesture instanceGesture = new ContextGesture(cg.Context, cg.Key, cg.Modifiers);
                        if (!UIHasGesture(u, instanceGesture))
                        {
                            instanceGesture.Command = cg.Command;
                            instanceGesture.CommandParameter = cg.CommandParameter;
                            instanceGesture.UI = u;
                            // This flag marks the copy for deletion in RemoveCommands, so instance
                            // copies never pile up across load and unload cycles.
                            instanceGesture._createdForMultipleInstance = true;
                            cgCopy.Add(instanceGesture);
                        }
                    }
                }
            }

        }

        // Copies are collected first and added after the loop, because adding to ContextGestures
        // while enumerating it would invalidate the enumerator.
        foreach (ContextGesture cg in cgCopy)
            v.ContextGestures.Add(cg);
    }

    /// <summary>
    /// This routine is used to set the ForceCommandsRippleUp property.
    /// </summary>
    /// <param name="d">The dependency object</param>
    /// <param name="value">the value to set</param>
    public static void SetForceCommandsRippleUp(DependencyObject d, bool value)
    {
        d.SetValue(ForceCommandsRippleUpProperty, value);
    }

    /// <summary>
    /// This routine is used to get the ForceCommandsRippleUp property.
    /// </summary>
    /// <param name="d">the dependency object</param>
    /// <returns>The value of the property</returns>
    public static bool GetForceCommandsRippleUp(DependencyObject d)
    {
        return ((bool)d.GetValue(ForceCommandsRippleUpProperty));

    }

    /// <summary>
    /// This routine is used to ripple the ContextGesture up the tree (from the element that the ViewCommandList was loaded on)
    /// until we find the context we are looking for.
    /// </summary>
    /// <param name="cg">The contextual gesture that was converted to an InputBinding (CommandBinding)</param>
    /// <param name="key">The element that the ViewCommandList was loaded from</param>
    private static UIElement RippleCommandUp(ContextGesture cg, object key)
    {
        DependencyObject element = key as DependencyObject;

        while (element != null)
        {
            UIElement ui = element as UIElement;

            if (ui != null)
            {
                // we are not *in* this part of the tree at all... so stop looking
                if (CommandRegistry.GetIsCommandsDisabled(ui))
                    return null;

                string ctxt = GetContext(ui);

                if (!string.IsNullOrEmpty(ctxt))
                {
                    if ((cg.Context == DefaultContext) || (cg.Context == ctxt))
                    {
                        cg.Context = ctxt;
                        cg.UI = ui;
                        // This marks the context as rewritten, so UpdateCommandGestures can map it
                        // back to DefaultContext.
                        cg._createdFromDefaultContext = true;
                        return ui;
                    }
                }
            }

            // don't use visual tree helper if we can avoid it...
            DependencyObject logicalParent = LogicalTreeHelper.GetParent(element);

            if (logicalParent != null)
            {
                // A Popup's logical parent ends the search unless ForceCommandsRippleUp is set on
                // that Popup. Gestures inside popups therefore do not reach the owner's context by
                // default.
                if (logicalParent is Popup)
                {
                    if (!GetForceCommandsRippleUp(logicalParent))
                        return null;
                }

                element = logicalParent;
            }
            else
            {
                element = VisualTreeHelper.GetParent(element);
            }
        }

        return null;
    }

    /// <summary>
    /// This routine is used to find the most common command.
    /// </summary>
    /// <param name="ViewCommandName">The view command name</param>
    /// <returns> The command</returns>
    public static ICommand GetActiveModelCommand(string ViewCommandName)
    {
        foreach (ViewCommandList l in ActiveCommands.Values)
        {
            foreach (ViewCommand c in l)
            {
                if (ViewCommandName == c.Name)
                    return c.Command;
            }
        }

        return null;
    }

    /// <summary>
    /// This routine is used to find the command that the user has registered.
    /// </summary>
    /// <param name="ViewCommandName">The view command name</param>
    /// <returns>The command</returns>
    public static ICommand GetModelCommand(string ViewCommandName)
    {
        foreach (ViewCommand c in RegisteredCommands)
        {
            if (ViewCommandName == c.Name)
                return c.Command;
        }

        return null;
    }

    /// <summary>
    /// This function is used to set all instances of the pass in ViewCommand with a new command.
    /// </summary>
    /// <param name="ViewCommandName">The view command name</param>
    /// <param name="NewCommand">the new command</param>
    /// <returns>True if it worked</returns>
    public static bool SetModelCommand(string ViewCommandName, ICommand NewCommand)
    {
        foreach (ViewCommand c in RegisteredCommands)
        {
            if (ViewCommandName == c.Name)
            {
                c.Command = NewCommand;
            }
        }

        foreach (ViewCommandList vList in ActiveCommands.Values)
        {
            foreach (ViewCommand c in vList)
            {
                if (ViewCommandName == c.Name)
                {
                    c.Command = NewCommand;

                    // force an update on the gesture(s)
                    foreach (ContextGesture cg in c.ContextGestures)
                    {
                        // Setting UI to null and back forces the gesture to rebuild its binding
                        // with the new command or key.
                        UIElement ui = cg.UI;
                        cg.UI = null;
                        cg.UI = ui;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// This function is used to set all active and user commands.
    /// </summary>
    /// <param name="ViewCommandName">The view command name</param>
    /// <param name="context">the context to modify</param>
    /// <param name="NewGesture">the new gesture</param>
    /// <returns>True if it worked</returns>
    public static bool SetGesture(string ViewCommandName, string context, InputGesture NewGesture)
    {
        bool found = false;

        // Registered and active copies are both updated, so the change survives the next rebuild
        // in UpdateCommandGestures.
        foreach (ViewCommand cmd in RegisteredCommands)
        {
            if (ViewCommandName == cmd.Name)
            {
                foreach (ContextGesture cg in cmd.ContextGestures)
                {
                    if (context == cg.Context)
                    {
                        cg.Gesture = NewGesture;
                        found = true;
                    }
                }
            }
        }

        foreach (ViewCommandList vList in ActiveCommands.Values)
        {
            foreach (ViewCommand cmd in vList)
            {
                if (ViewCommandName == cmd.Name)
                {
                    foreach (ContextGesture cg in cmd.ContextGestures)
                    {
                        if (context == cg.Context)
                        {
                            cg.Gesture = NewGesture;
                            UIElement ui = cg.UI;
                            cg.UI = null;
                            cg.UI = ui;
                            found = true;
                        }
                    }
                }
            }
        }

        return found;
    }

    /// <summary>
    /// This routine is used to find the gesture for a given command and context.
    /// </summary>
    /// <param name="ViewCommandName">The view command name</param>
    /// <param name="context">The context name</param>
    /// <returns>The gesture, or null if none was found</returns>
    public static InputGesture GetGesture(string ViewCommandName, string context)
    {
        ContextGesture cg = GetContextGesture(ViewCommandName, context);

        if (cg != null)
            return cg.Gesture;

        return null;
    }

    /// <summary>
    /// This routine is used to fire a view command from a set of keys.
    /// </summary>
    /// <param name="source">The starting visual.  We find the context by walking the visual tree.</param>
    /// <param name="key">The key depressed.</param>
    /// <param name="mods">The modifier keys depressed.</param>
    /// <param name="Parameter">The parameter to pass back to the ExecuteCommand if the CanExecute is true.</param>        
    public static void FireModelCommandFromKeys(UIElement source, Key key, ModifierKeys mods, object Parameter)
    {
        foreach (ViewCommandList l in ActiveCommands.Values)
        {
            foreach (ViewCommand c in l)
            {
                foreach (ContextGesture cg in c.ContextGestures)
                {
                    // The first gesture whose key and bound element contain the source wins. Its
                    // command runs only when CanExecute allows it, and the search stops either
                    // way.
                    if (cg.Key == key && cg.Modifiers == mods)
                    {
                        if (cg.UI != null)
                            if (c.Command != null)
                            {
                                // we need to test if the source of this command is in the context of where 
                                // the gesture resides
                                DependencyObject d = source;
                                while (d != null)
                                {
                                    if (d == cg.UI)
                                    {
                                        // ok... we are able to execute it... let's try...
                                        if (c.Command.CanExecute(Parameter))
                                            c.Command.Execute(Parameter);
                                        return;
                                    }
                                    // Containment is checked on the visual tree only, so sources
                                    // inside a popup never reach elements outside it.
                                    d = VisualTreeHelper.GetParent(d);
                                }
                            }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This routine is used to get a registered view command.
    /// </summary>
    /// <param name="viewCommandName">the name of the view command</param>
    /// <returns></returns>
    public static ViewCommand GetRegisteredViewCommand(string viewCommandName)
    {
        foreach (ViewCommand cmd in RegisteredCommands)
        {
            if (viewCommandName == cmd.Name)
                return cmd;
        }

        return null;
    }

    /// <summary>
    /// This routine is used to get a context gesture from the registered context list.
    /// </summary>
    /// <param name="viewCommandName">the ViewComment name</param>
    /// <param name="context">the context to use</param>
    /// <returns>the context gesture</returns>
    public static ContextGesture GetRegisteredContextGesture(string viewCommandName, string context)
    {
        ViewCommand vc = GetRegisteredViewCommand(viewCommandName);

        if (vc == null)
            return null;

        foreach (ContextGesture cg in vc.ContextGestures)
        {
            if (context == cg.Context)
                return cg;
        }

        return null;
    }

    /// <summary>
    /// This routine is used to find the context gestures.
    /// </summary>
    /// <param name="viewCommandName">the name of the ViewCommand to find</param>
    /// <param name="context">the context to get</param>
    /// <returns>the found context gesture or null if it was not found</returns>
    public static ContextGesture GetContextGesture(string viewCommandName, string context)
    {
        foreach (ViewCommand cmd in RegisteredCommands)
        {
            if (viewCommandName == cmd.Name)
            {
                foreach (ContextGesture cg in cmd.ContextGestures)
                {
                    if (context == cg.Context)
                        return cg;
                }
            }
        }

        foreach (ViewCommandList vList in ActiveCommands.Values)
        {
            foreach (ViewCommand cmd in vList)
            {
                if (viewCommandName == cmd.Name)
                {
                    foreach (ContextGesture cg in cmd.ContextGestures)
                    {
                        if (context == cg.Context)
                            return cg;
                    }
                }
            }
        }

        return null;
    }

#region Context DP
    public static void SetContext(UIElement element, string value)
    {
        element.SetValue(ContextProperty, value);
    }

    public static string GetContext(UIElement element)
    {
        return (string)element.GetValue(ContextProperty);
    }

    public static void ContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement)
        {
            AddHandlers(d as FrameworkElement);
        }
    }
#endregion 

#region ViewCommands DP
    public static void SetViewCommands(UIElement element, ViewCommandList value)
    {
        element.SetValue(ViewCommandsProperty, value);
    }
    public static ViewCommandList GetViewCommands(UIElement element)
    {
        return (ViewCommandList)element.GetValue(ViewCommandsProperty);
    }
    public static void ViewCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        FrameworkElement element = d as FrameworkElement;
        
        if (element == null)
            return;
        
        AddHandlers(element);

        // The old list is always detached. The new one is attached only while the element is
        // visible and enabled. Otherwise it waits for the next visibility change.
        DetachUICommands(element, (e.OldValue) as ViewCommandList);

        if (element.IsVisible && !CommandRegistry.GetIsCommandsDisabled(element))
        {
            AttachUICommands(element, (e.NewValue) as ViewCommandList);
        }

        RefreshCanExecutes(element);
    }
#endregion

#region IsCommandsDisabled DP

    public static bool GetIsCommandsDisabled(UIElement element)
    {
        return (bool)element.GetValue(IsCommandsDisabledProperty);
    }

    public static void SetIsCommandsDisabled(UIElement element, bool value)
    {
        element.SetValue(IsCommandsDisabledProperty, value);
    }

    private static void IsCommandsDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        UIElement element = d as UIElement;
        if (element != null)
        {
            // The name is misleading: true here means commands are disabled, so the subtree is
            // detached.
            bool enabled = GetIsCommandsDisabled(element);
            Queue<UIElement> elements = new Queue<UIElement>();
            elements.Enqueue(element);

            while (elements.Count > 0)
            {
                UIElement currentElement = elements.Dequeue();
                foreach (object obj in LogicalTreeHelper.GetChildren(currentElement))
                {
                    if (obj is UIElement)
                        elements.Enqueue((UIElement)obj);
                }
                int childcount = VisualTreeHelper.GetChildrenCount(currentElement);
                for (int i = 0; i < childcount; i++)
                {
                    UIElement child = VisualTreeHelper.GetChild(currentElement, i) as UIElement;
                    if (child != null)
                    {
                        // Logical and visual children can overlap, and this check stops direct
                        // duplicates. It is a linear scan over the queue, and an element already
                        // dequeued can still be queued again.
                        if (!elements.Contains(child))
                            elements.Enqueue(child);
                    }
                }

                if (enabled)
                {
                    if (ActiveCommands.ContainsKey(currentElement))
                        DetachUI(currentElement);
                }
                else
                {
                    // Only visible elements are re-attached. Hidden ones are attached by the
                    // visibility handler later.
                    if (currentElement.IsVisible)
                        AttachUI(currentElement);
                }
            }
        }
    }
#endregion

#region UI Handlers

    private static void AddHandlers(FrameworkElement e)
    {
        // Removing the handler before adding it keeps exactly one subscription, however often the
        // properties change.
        e.IsVisibleChanged -= OnAttachedObjectIsVisibleChanged;
        e.IsVisibleChanged += OnAttachedObjectIsVisibleChanged;

        e.DataContextChanged -= OnAttachedObjectDataContextChanged;
        e.DataContextChanged += OnAttachedObjectDataContextChanged;
    }
    private static void AttachUICommands(UIElement ui, ViewCommandList ViewCommands)
    {
        if (ViewCommands == null || ui == null)
            return;

        BindCommandsToDataContext(ui as FrameworkElement);

        AddCommands(ViewCommands, ui);
    }
    private static void AttachUI(UIElement ui)
    {
        // The context is registered before commands are added, so UpdateCommand can already see
        // this element in ActiveContexts.
        AddContext(GetContext(ui), ui);
        AttachUICommands(ui, GetViewCommands(ui));
        RefreshCanExecutes(ui);
    }
    private static void DetachUICommands(UIElement ui, ViewCommandList ViewCommands)
    {
        if (ViewCommands == null || ui == null)
            return;

        ClearBindCommandsFromDataContext(ui);

        RemoveCommands(ViewCommands, ui);
    }
    private static void DetachUI(UIElement ui)
    {
        // Commands are removed before the context, so gestures are unbound while the element is
        // still listed under its context.
        DetachUICommands(ui, GetViewCommands(ui));
        RemoveContext(GetContext(ui), ui);
        RefreshCanExecutes(ui);
    }

    private static void OnAttachedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        UIElement element = sender as UIElement;

        if (element != null)
        {
            if (element.IsVisible && !GetIsCommandsDisabled(element))
            {
                AttachUI(element);
            }
            else
            {
                DetachUI(element);
            }
        }
    }
    private static void OnAttachedObjectDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is FrameworkElement && e.OldValue != e.NewValue)
        {
            BindCommandsToDataContext(sender as FrameworkElement);
            RefreshCanExecutes(sender as UIElement);
        }
    }


#endregion

#region Binding methods...

    private static void BindCommandsToDataContext(ViewCommandList ViewCommands, object DataContext)
    {
        if (ViewCommands == null)
            return;

        foreach (ViewCommand vc in ViewCommands)
        {
            vc.BindingContext = DataContext;
        }
    }
    private static void BindCommandsToDataContext(FrameworkElement sender)
    {
        if (sender == null)
            return;

        BindCommandsToDataContext(GetViewCommands(sender), (sender).DataContext);
    }
    private static void ClearBindCommandsFromDataContext(UIElement sender)
    {
        BindCommandsToDataContext(GetViewCommands(sender), null);
    }
    internal static ICommand FindCommandToFire(string CommandName)
    {
        ViewCommand vc = FindViewCommandToFire(CommandName);
        if (vc != null)
        {
            return vc.Command;
        }
        return null;
    }
    internal static ViewCommand FindViewCommandToFire(string CommandName)
    {
        if (string.IsNullOrEmpty(CommandName))
            return null;

        // Lists on the focused element's ancestors take priority. The fallback scans all active
        // lists in dictionary order.
        DependencyObject d = Keyboard.FocusedElement as DependencyObject;

        while (d != null)
        {
            if (d is UIElement)
            {
                ViewCommandList comList = GetViewCommands(d as UIElement);

                if (comList != null)
                {
                    foreach (ViewCommand vc in comList)
                    {
                        // This is a suffix match without regard to case. For example, "Save"
                        // matches "File.Save", and the first suffix match wins.
                        if (vc.Name.EndsWith(CommandName, StringComparison.OrdinalIgnoreCase))
                        {
                            return vc;
                        }
                    }
                }
            }

            d = VisualTreeHelper.GetParent(d);
        }

        foreach (ViewCommandList vl in ActiveCommands.Values)
        {
            foreach (ViewCommand vc in vl)
            {
                if (vc.Name.EndsWith(CommandName, StringComparison.OrdinalIgnoreCase))
                {
                    return vc;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// This routine is used to fire the can execute changed handler on all the ViewCommands
    /// </summary>
    /// <param name="element"></param>
    private static void RefreshCanExecutes(UIElement element)
    {
        if (element == null)
            return;

        ViewCommandList comList = GetViewCommands(element);

        if (comList == null)
            return;

        foreach (ViewCommand vc in comList)
        {
            // Notifier can't get a reference otherwise

            ModelCommand model = vc.Command as ModelCommand;

            if (model != null)
            {
                // This flag is refreshed on every call because remote command availability can
                // change between attach cycles.
                model.WasUsedAsRemoteCommandTarget = RemoteModelCommand.IsRemoteCommandExists(vc.Name);
                model.OnCanExecuteChanged();
            }
        }
    }

#endregion

#region SupressButtonSpaceKey DP

    public static void SetSupressButtonSpaceKey(FrameworkElement element, bool value)
    {
        element.SetValue(SupressButtonSpaceKeyProperty, value);
    }
    public static bool GetSupressButtonSpaceKey(FrameworkElement element)
    {
        return (bool)element.GetValue(SupressButtonSpaceKeyProperty);
    }
    public static void SupressButtonSpaceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement)
        {
            (d as FrameworkElement).PreviewKeyDown -= new KeyEventHandler(CheckForButtonSpacebar);
            (d as FrameworkElement).PreviewKeyDown += new KeyEventHandler(CheckForButtonSpacebar);
        }
    }

    private static void CheckForButtonSpacebar(object sender, KeyEventArgs e)
    {
        UIElement element = sender as UIElement;

        if (element == null)
            return;

        // Space is only intercepted when a button is the original source. Without this, the button
        // would consume the key as a click and a Space shortcut bound on this element would not
        // fire.
        if (e.Key == Key.Space && e.OriginalSource is System.Windows.Controls.Primitives.ButtonBase)
        {
            ICommand cmd = null;

            foreach (InputBinding ip in element.InputBindings)
            {
                SingleKeyGesture gesture = ip.Gesture as SingleKeyGesture;
                if (gesture != null && gesture.Key == Key.Space && gesture.Modifiers == ModifierKeys.None)
                {
                    cmd = ip.Command;
                    break;
                }
            }

            if (cmd == null)
                return;

            if (cmd.CanExecute(null) == false)
                return;

            cmd.Execute(null);

            // The event is marked handled only after the command has run, so the button does not
            // also click.
            e.Handled = true;
        }
    }
#endregion

#region ListenToContext DP
    public static void SetListenToContext(FrameworkElement element, bool value)
    {
        element.SetValue(ListenToContextProperty, value);
    }

    public static bool GetListenToContext(FrameworkElement element)
    {
        return (bool)element.GetValue(ListenToContextProperty);
    }

    public static void ContextListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only container types that GetHostItems can handle register as listeners. Setting the
        // property on any other element type has no effect.
        if (d is ItemsControl || d is ToolBarTray || d is Panel)
        {
            AddListenerHandlers(d as FrameworkElement);
        }
    }

    private static void AddListenerHandlers(FrameworkElement e)
    {
        e.Loaded -= OnListenerLoaded;
        e.Loaded += OnListenerLoaded;

        e.Unloaded -= OnListenerUnloaded;
        e.Unloaded += OnListenerUnloaded;
    }

    /// <summary>
    /// The listener list stays free of duplicates. Initialisation only happens on the first Loaded
    /// event after an Unloaded event, or after never being loaded.
    /// </summary>
    private static void OnListenerLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement && ContextListeners.Contains(sender as FrameworkElement) == false)
        {
            ContextListeners.Add(sender as FrameworkElement);
            InitListener(sender as FrameworkElement);
        }
    }

    private static void OnListenerUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement && ContextListeners.Contains(sender as FrameworkElement))
        {
            ContextListeners.Remove(sender as FrameworkElement);
        }
    }
    #endregion

#region Dyamic Insert DP

    public static void SetMenuID(UIElement element, string value)
    {
        element.SetValue(MenuIDProperty, value);
    }
    public static string GetMenuID(UIElement element)
    {
        return (string)element.GetValue(MenuIDProperty);
    }

    public static void SetMenuDynamicInsertStartID(FrameworkElement element, string value)
    {
        element.SetValue(MenuDynamicInsertStartIDProperty, value);
    }
    public static string GetMenuDynamicInsertStartID(FrameworkElement element)
    {
        return (string)element.GetValue(MenuDynamicInsertStartIDProperty);
    }

    public static void SetMenuDynamicInsertEndID(FrameworkElement element, string value)
    {
        element.SetValue(MenuDynamicInsertEndIDProperty, value);
    }
    public static string GetMenuDynamicInsertEndID(FrameworkElement element)
    {
        return (string)element.GetValue(MenuDynamicInsertEndIDProperty);
    }


    public static void SetMenuDynamicInsertBeforeID(FrameworkElement element, string value)
    {
        element.SetValue(MenuDynamicInsertBeforeIDProperty, value);
    }
    public static string GetMenuDynamicInsertBeforeID(FrameworkElement element)
    {
        return (string)element.GetValue(MenuDynamicInsertBeforeIDProperty);
    }

    public static void SetMenuDynamicInsertAfterID(FrameworkElement element, string value)
    {
        element.SetValue(MenuDynamicInsertAfterIDProperty, value);
    }
    public static string GetMenuDynamicInsertAfterID(FrameworkElement element)
    {
        return (string)element.GetValue(MenuDynamicInsertAfterIDProperty);
    }


    private static void SetMenuDynamicRefCount(UIElement element, int value)
    {
        element.SetValue(MenuDynamicRefCountProperty, value);
    }
    private static int GetMenuDynamicRefCount(UIElement element)
    {
        return (int)element.GetValue(MenuDynamicRefCountProperty);
    }

    /// <summary>
    /// A template matches a listener when their source contexts are equal and, where HostType or
    /// HostName is set, the listener's type and name are equal too. A null HostType or HostName
    /// matches any listener.
    /// </summary>
    private static bool ListenerMatches(FrameworkElement listener, ViewCommandTemplate mt)
    {
        string SourceContext = CommandRegistry.RippleContextUp(listener);

        if (mt.SourceContext == SourceContext)
        {
            if (mt.HostType == null || mt.HostType == listener.GetType())
            {
                if (mt.HostName == null || mt.HostName == listener.Name)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static void InitListener(FrameworkElement listener)
    {
        // This runs when a listener first loads, so templates from lists activated earlier are
        // inserted into it now.
        for (int i = 0; i < ActiveCommands.Count; i++)
        {
            foreach (ViewCommandTemplate mt in ActiveCommands.Values.ElementAtOrDefault(i).ViewCommandTemplates)
            {
                if (ListenerMatches(listener,mt) == true)
                {
                    AddViewCommandTemplateToListener(mt, listener);
                }
            }
        }
    }

    /// <summary>
    /// This has to run before AddMenuTemplates, because listener matching compares the resolved
    /// SourceContext.
    /// </summary>
    private static void UpdateMenuTemplates(ViewCommandList vcl, UIElement source)
    {
        string Context = RippleContextUp(source);

        foreach (ViewCommandTemplate mt in vcl.ViewCommandTemplates)
        {
            // Empty or default source contexts are resolved to the context found by walking up
            // from the element that loaded the list. Explicit contexts are left as they are.
            if (mt.SourceContext == null || mt.SourceContext == "" || mt.SourceContext == DefaultContext)
            {
                mt.SourceContext = Context;
            }
        }
    }
    private static bool AddMenuTemplates(ViewCommandList vcl)
    {
        bool Success = true;

        foreach (ViewCommandTemplate mt in vcl.ViewCommandTemplates)
        {
            bool found = false;
            foreach (FrameworkElement element in ContextListeners)
            {
                if (ListenerMatches(element, mt) == true)
                {
                    found = true;
                    // Success is overwritten by the last matching listener before it is ANDed with
                    // found, so an earlier listener's failure can be masked by a later success.
                    Success = AddViewCommandTemplateToListener(mt, element);
                }
            }

            // A template that matches no loaded listener counts as failure. The insertion is still
            // retried later from InitListener when a matching listener loads.
            Success &= found;
        }

        foreach (ViewCommand vc in vcl)
        {
            foreach (ContextGesture cg in vc.ContextGestures)
            {
                if (cg.Template != null)
                {
                    bool found = false;
                    foreach (FrameworkElement element in ContextListeners)
                    {
                        string ElementContext = RippleContextUp(element);
                        if (cg.Context == ElementContext)
                        {
                            found = true;
                            // A gesture's template takes the context of the listener that hosts
                            // it, which keeps later ListenerMatches checks consistent with that
                            // listener.
                            cg.Template.SourceContext = ElementContext;
                            Success = AddViewCommandTemplateToListener(cg.Template, element);
                        }
                    }

                    Success &= found;
                }
            }
        }

        return Success;
    }

    private static bool RemoveViewCommandTemplates(ViewCommandList vcl)
    {
        bool Success = true;

        foreach (ViewCommand vc in vcl)
        {
            foreach (ContextGesture cg in vc.ContextGestures)
            {
                if (cg.Template != null)
                {
                    bool found = false;
                    foreach (FrameworkElement element in ContextListeners)
                    {
                        string ElementContext = CommandRegistry.RippleContextUp(element);
                        if (cg.Context == ElementContext)
                        {
                            found = true;
                            Success = RemoveViewCommandTemplateFromListener(cg.Template, element);
                        }
                    }

                    Success &= found;
                }
            }
        }

        foreach (ViewCommandTemplate mt in vcl.ViewCommandTemplates)
        {
            bool found = false;

            foreach (FrameworkElement element in ContextListeners)
            {
                string ElementContext = CommandRegistry.RippleContextUp(element);

                if (ListenerMatches(element, mt) == true)
                {
                    found = true;
                    Success = RemoveViewCommandTemplateFromListener(mt, element);
                }
            }

            Success &= found;
        }

        return Success;
    }

    private static bool AddViewCommandTemplateToListener(ViewCommandTemplate tui, FrameworkElement listener)
    {
        if (tui.Template == null)
            return false;

        FrameworkElement uiElement = (FrameworkElement)tui.Template.LoadContent();

        if (uiElement == null)
        {
            return false;
        }

        FrameworkElement Host = FindTemplateHost(listener, GetMenuID(uiElement));

        if (Host == null)
        {
            return false;
        }

        IList HostItems = GetHostItems(Host);

        if (HostItems == null)
        {
            return false;
        }

        // A ToolBarTray host only accepts ToolBar children, because its ToolBars collection is
        // typed to ToolBar.
        if (Host is ToolBarTray && (uiElement is ToolBar) == false)
        {
            return false;
        }

        string DynStart = GetMenuDynamicInsertStartID(Host);
        string DynEnd = GetMenuDynamicInsertEndID(Host);
        string DynBefore = GetMenuDynamicInsertBeforeID(uiElement);
        string DynAfter = GetMenuDynamicInsertAfterID(uiElement);
        string MenuID = GetMenuID(uiElement);
        if (MenuID == null)
            return false;

        // see if its already there...
        for (int i = 0; i < HostItems.Count; i++)
        {
            if (HostItems[i] is UIElement)
            {
                string HostMenuID = GetMenuID(HostItems[i] as UIElement);
                if (HostMenuID != null && HostMenuID == MenuID)
                {
                    // keep track of # of times inserted... 
                    int refCount = GetMenuDynamicRefCount(HostItems[i] as UIElement);
                    refCount++;
                    SetMenuDynamicRefCount(HostItems[i] as UIElement, refCount);
                    return true;
                }
            }
        }

        // initial ref count for when getewways are added...
        SetMenuDynamicRefCount(uiElement as UIElement, 1);

        // Placement order is fixed: an explicit Before ID, then an explicit After ID, then the
        // Start range, then the End range, then append. An element's own Before/After always wins
        // over the host's Start/End range.
        if (DynBefore != null)
        {
            for (int i = 0; i < HostItems.Count; i++)
            {
                string n = GetMenuID(HostItems[i] as UIElement);

                if (n != null && n == DynBefore)
                {
                    HostItems.Insert(i, uiElement);
                    return true;
                }
            }
        }

        if (DynAfter != null)
        {
            for (int i = 0; i < HostItems.Count; i++)
            {
                string n = GetMenuID(HostItems[i] as UIElement);

                if (n != null && n == DynAfter)
                {
                    HostItems.Insert(i + 1, uiElement);
                    return true;
                }
            }
        }



        if (DynStart != null)
        {
            for (int i = 0; i < HostItems.Count; i++)
            {
                string startId = GetMenuID(HostItems[i] as UIElement);

                if (startId != null && startId == DynStart)
                {
                    // Found 'start' - rest of info is optional, may not exist
                    for (int j = i + 1; j < HostItems.Count; j++)
                    {
                        startId = GetMenuID(HostItems[j] as UIElement);
                        if (startId != null)
                        {
                            // The first item after Start that sorts before MenuID, or the End
                            // marker, becomes the insertion point. The comparison is
                            // culture-sensitive string ordering, so items between Start and End
                            // are expected to follow a consistent order.
                            if (startId.CompareTo(MenuID) < 0 || startId == DynEnd)
                            {
                                HostItems.Insert(j, uiElement);
                                return true;
                            }
                        }
                    }
                }

            }
            // No end-mark found after menu, so just add at end
            HostItems.Add(uiElement);
            return true;
        }

        // See if found using only 'End' side of range
        if (DynEnd != null && MenuID != null)
        {
            for (int i = HostItems.Count - 1; i > -1; i--)
            {
                string endId = GetMenuID(HostItems[i] as UIElement);

                if (endId != null && endId == DynEnd)
                {
                    // Found 'End' - rest of info is optional, may not exist
                    for (int j = i - 1; j > -1; j--)
                    {
                        endId = GetMenuID(HostItems[j] as UIElement);
                        // Walking backwards from End, the item is inserted at the first position
                        // whose ID sorts after MenuID. That puts the new element in front of that
                        // item, not after it.
                        if (endId != null && endId.CompareTo(MenuID) > 0)
                        {
                            HostItems.Insert(j, uiElement);
                            return true;
                        }
                    }
                }

            }
            // No position found before the end-mark, so just insert at the beginning
            HostItems.Insert(0, uiElement);
            return true;
        }



        HostItems.Add(uiElement);

        return true;
    }

    private static bool RemoveViewCommandTemplateFromListener(ViewCommandTemplate tui, FrameworkElement listener)
    {
        if (tui.Template == null)
            return false;

        // LoadContent builds a new element instance, and that instance is used only to read its
        // MenuID. The match against host items is by MenuID, never by reference, because the
        // template never yields the instance that was inserted.
        FrameworkElement uiElement = (FrameworkElement)tui.Template.LoadContent();

        if (uiElement == null)
        {
            return false;
        }

        FrameworkElement Host = FindTemplateHost(listener, GetMenuID(uiElement));

        // this is probably a gateway...
        if (Host == null)
        {
            return true;
        }

        string MenuID = GetMenuID(uiElement);

        if (MenuID == null)
            return false;


        IList HostItems = GetHostItems(Host);

        if (HostItems == null)
        {
            return false;
        }

        for (int i = 0; i < HostItems.Count; i++)
        {
            if (HostItems[i] is UIElement)
            {
                string hostMenuID = GetMenuID(HostItems[i] as UIElement);

                if (hostMenuID != null && hostMenuID == MenuID)
                {
                    // take into account refcounting to keep multiple instances in sync...
                    int refCount = GetMenuDynamicRefCount(HostItems[i] as UIElement);

                    // The count is floored at zero, so a removal with no matching insert cannot go
                    // negative. The item is detached only when the count reaches 0.
                    if (refCount > 0) 
                        refCount--;

                    SetMenuDynamicRefCount(HostItems[i] as UIElement, refCount);

                    if (refCount == 0)
                        HostItems.Remove(HostItems[i]);

                    return true;
                }
            }
        }
        return false;
    }

    public static bool IsViewCommandTemplatePresent(string hostName)
    {
        foreach (ViewCommandList vcl in ActiveCommands.Values)
        {
            foreach (ViewCommandTemplate vct in vcl.ViewCommandTemplates)
            {
                if (vct.HostName == hostName)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static FrameworkElement FindTemplateHost(FrameworkElement listener, string MenuID)
    {

        if (MenuID == null || MenuID == "")
            return null;

        // MenuID is a '|' separated path. For example, "File|Recent|Item" walks into the host item
        // with ID "File", then "File|Recent", and inserts into the last of these. Each level is
        // matched by its full cumulative prefix, not by its own segment.
        string[] menulevels = MenuID.Split('|');

        int LastLevel = menulevels.Length - 1;

        // technically no host.. its where we say to put it...
        if (LastLevel == 0)
            return listener;

        FrameworkElement Host = listener as FrameworkElement;

        string CheckStringID = "";

        for (int i = 0; i < LastLevel; i++)
        {
            CheckStringID += menulevels[i];

            if (Host == null)
                break;

            IList HostList = GetHostItems(Host);

            if (HostList != null)
            {
                for (int j = 0; j < HostList.Count; j++)
                {
                    if (HostList[j] is FrameworkElement && GetMenuID(HostList[j] as UIElement) == CheckStringID)
                    {
                        // Only the item found at the last parent level is returned. If any level
                        // is missing, the loop ends and null is returned.
                        if (i == LastLevel - 1)
                            return HostList[j] as FrameworkElement;
                        else
                        {
                            Host = HostList[j] as FrameworkElement;
                            break;
                        }
                    }
                }
            }
            CheckStringID += "|";
        }

        return null;
    }

    /// <summary>
    /// Only ItemsControl, ToolBarTray and Panel can hold dynamic items. Any other host type returns
    /// null, and insertion or removal is refused.
    /// </summary>
    private static IList GetHostItems(FrameworkElement host)
    {
        if (host is ItemsControl)
            return (host as ItemsControl).Items;
        else if (host is ToolBarTray)
            return (host as ToolBarTray).ToolBars;
        else if (host is Panel)
            return (host as Panel).Children;

        return null;
    }


#endregion

}
}
