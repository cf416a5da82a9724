using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Debug output user and levels of the media editor (ResDebug).
    /// </summary>
    public static class RD
    {
        public static uint User = 803;

        public static uint ImgModelMessage = 1;
        public static uint UIMessage = 2;
    }

    /// <summary>
    /// The scenes of a clip as a bindable list, in clip time (SeekOffset moves them onto the
    /// timeline). A change the user asks for is raised as an event for the owner to carry out.
    /// </summary>
    public class ScenesList : ObservableCollection<ScenesListItem>
    {
        private int _selectedScene = -1;

        public event EventHandler<SetNewStartTimeEventArgs> NewStartTime;
        public event SetNewIsHiddenEventArgsEventHandler NewIsHidden;
        public event EventHandler<SetNewSelectedSceneEventArgs> NewSelectedScene;
        public event EventHandler<SetDeleteEventArgs> DeleteScenes;

        public System.Windows.Input.ICommand SeekCommand { get; set; }
        public MTime SeekOffset { get; set; }
        public MTime StartPos { get; set; }
        public MTime EndPos { get; set; }
        public bool IsHidingScenes { get; set; }

        /// <summary>
        /// The index of the selected scene, -1 for none.
        /// </summary>
        public int SelectedScene
        {
            get { return _selectedScene; }
            set
            {
                _selectedScene = value;
                foreach (ScenesListItem item in this)
                    item.IsSceneSelected = item.Idx == value;
            }
        }

        /// <summary>
        /// Takes over the scene boundaries: existing items are updated, missing ones added, extra
        /// ones removed; each scene ends where the next one starts (the last at EndPos).
        /// </summary>
        public void UpdateScenes(IList<SceneBoundary> scenes)
        {
            for (int i = 0; i < scenes.Count; i++)
            {
                if (i < Count)
                    this[i].Update(i, scenes[i]);
                else
                {
                    ScenesListItem item = new ScenesListItem(i, scenes[i]);
                    item.NewIsHidden += OnItemNewIsHidden;
                    Add(item);
                }
            }
            while (Count > scenes.Count)
                RemoveAt(Count - 1);
            for (int i = 0; i < Count; i++)
                this[i].EndTime = i + 1 < Count ? this[i + 1].StartTime : EndPos.Seconds;
        }

        public void ClearScenes()
        {
            _selectedScene = -1;
            Clear();
        }

        /// <summary>
        /// A position between the timeline and the clip's scenes: toTimeline adds SeekOffset,
        /// otherwise it is taken away.
        /// </summary>
        public MTime ConvertPosition(MTime position, bool toTimeline)
        {
            return toTimeline ? position + SeekOffset : position - SeekOffset;
        }

        private void OnItemNewIsHidden(object sender, SetNewIsHiddenEventArgs e)
        {
            if (NewIsHidden != null)
                NewIsHidden(this, e);
        }

        /// <summary>
        /// The user moves the start of a scene; while the boundary is dragged bCommit is false.
        /// </summary>
        public void SetNewStartTime(int iSceneIdx, double dNewStartTime, bool bCommit)
        {
            if (NewStartTime != null)
                NewStartTime(this, new SetNewStartTimeEventArgs(iSceneIdx, dNewStartTime, bCommit));
        }

        /// <summary>
        /// The user picks a scene; the owner decides whether it becomes the selected one.
        /// </summary>
        public void SetNewSelectedScene(int iSceneIdx)
        {
            if (NewSelectedScene != null)
                NewSelectedScene(this, new SetNewSelectedSceneEventArgs(iSceneIdx));
        }

        /// <summary>
        /// The user deletes the scenes with these indexes.
        /// </summary>
        public void SetDelete(uint[] sceneIndexes)
        {
            if (DeleteScenes != null)
                DeleteScenes(this, new SetDeleteEventArgs(sceneIndexes));
        }
    }

    /// <summary>
    /// Lists the keyframes of a keyframed parameters list.
    /// </summary>
    public class KeyframesControl : ItemsControl
    {
    }

    /// <summary>
    /// Raised before a preset is applied: a handler may give the command that applies it.
    /// </summary>
    public class EffectPresetApplyingEventArgs : EventArgs
    {
        public Braveren.AppFramework.ICommand Command { get; set; }
    }

    /// <summary>
    /// The editor of one operator (an effect or a transition): its settings in a value bag; a
    /// change the user makes is written into the operator by the engine's keyframe command.
    /// </summary>
    public abstract class OperatorEditorModel : EffectPropertyModel
    {
        private IOperatorProperty _operatorProperty;

        public EffectModelKeyframeMode AllowKeyframes { get; set; }
        public bool ExtendedParameters { get; set; }
        public bool DisableResetPresetOnParamChange { get; set; }
        public Braveren.AppFramework.ICommandSequence CommandSequence { get; set; }
        public MTime Duration { get; set; }
        public MTime FrameLength { get; set; }

        public event EventHandler QueryCustomUI;
        public event EventHandler ChangingProperties;
        public event EventHandler QueryAuto;
        public event EventHandler QueryActivateTool;
        public event EventHandler<EffectPresetApplyingEventArgs> EffectPresetApplying;

        /// <summary>
        /// The user's requests in the bag (a custom editor, automatic settings, a tool) are raised
        /// by the editor; a tool's request comes from the tool.
        /// </summary>
        protected OperatorEditorModel()
        {
            _EffectPropertyBag.QueryCustomUI += (sender, e) => Raise(QueryCustomUI, this, e);
            _EffectPropertyBag.QueryAuto += (sender, e) => Raise(QueryAuto, this, e);
            _EffectPropertyBag.QueryActivateTool += (sender, e) => Raise(QueryActivateTool, sender, e);
        }

        protected static void Raise(EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// The effect or transition that the changes are written into.
        /// </summary>
        protected abstract IObjectSnapshot Operator { get; }

        protected IOperatorProperty OperatorProperty
        {
            get { return _operatorProperty; }
        }

        protected void SetOperatorProperty(IOperatorProperty value, string propertyName)
        {
            _operatorProperty = value;
            if (value == null)
                Deinit();
            else
                Init(value, 0, ExtendedParameters, AllowKeyframes != EffectModelKeyframeMode.None);
            OnPropertyChanged(propertyName);
        }

        public void UpdateValues()
        {
            if (_operatorProperty != null)
                UpdateValues(_operatorProperty);
        }

        protected override void OnEffectParametersChanged(OperatorInterpolationAction[] actions, bool bCommit)
        {
            if (ChangingProperties != null)
                ChangingProperties(this, EventArgs.Empty);
            base.OnEffectParametersChanged(actions, bCommit);
            if (Operator == null || CommandSequence == null)
                return;
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            IEffectInterpolationCommand command = registry == null ? null : registry.CreateCommand<IEffectInterpolationCommand>();
            if (command == null)
                return;
            command.EffectId = Operator.ObjectId;
            command.EffectDuration = Duration;
            command.SetActions(actions);
            command.Simulate = !bCommit;
            CommandSequence.Execute(command);
        }

        /// <summary>
        /// A preset chosen by the user is applied by the command a handler of EffectPresetApplying
        /// gives.
        /// </summary>
        protected override void OnEffectPresetChanged(string PresetName)
        {
            base.OnEffectPresetChanged(PresetName);
            if (PresetName == null)
                return;
            EffectPresetApplyingEventArgs e = new EffectPresetApplyingEventArgs();
            if (EffectPresetApplying != null)
                EffectPresetApplying(this, e);
            if (e.Command != null && CommandSequence != null)
                CommandSequence.Execute(e.Command);
        }
    }

    /// <summary>
    /// The editor of one effect.
    /// </summary>
    public class EffectModel : OperatorEditorModel, IEffectModel
    {
        private IEffect _effect;

        /// <summary>
        /// The effect edited; setting it loads its settings (TheEffectProperty) into the bag.
        /// </summary>
        public IEffect TheEffect
        {
            get { return _effect; }
            set
            {
                _effect = value;
                TheEffectProperty = value == null ? null : value.GetProperty(EffectCategory);
            }
        }

        public IOperatorProperty TheEffectProperty
        {
            get { return OperatorProperty; }
            set { SetOperatorProperty(value, "TheEffectProperty"); }
        }

        protected override IObjectSnapshot Operator
        {
            get { return TheEffect; }
        }

        /// <summary>
        /// The category the effect has a property for: video first.
        /// </summary>
        public SourceCategories EffectCategory
        {
            get
            {
                if (TheEffect != null && TheEffect.GetProperty(SourceCategories.Video) == null && TheEffect.GetProperty(SourceCategories.Audio) != null)
                    return SourceCategories.Audio;
                return SourceCategories.Video;
            }
        }

        public event EventHandler QueryCustomUIModeless;
        public event EventHandler QueryStabilize;

        public EffectModel()
        {
            _EffectPropertyBag.QueryCustomUIModeless += (sender, e) => Raise(QueryCustomUIModeless, this, e);
            _EffectPropertyBag.QueryStabilize += (sender, e) => Raise(QueryStabilize, this, e);
        }

        /// <summary>
        /// The current settings as a preset document; null without an effect.
        /// </summary>
        public XmlDocument GetCurrentPropAsPreset()
        {
            return OperatorProperty == null || OperatorProperty.XML == null ? null : (XmlDocument)OperatorProperty.XML.Clone();
        }
    }

    /// <summary>
    /// The editor of one transition, as EffectModel is of an effect.
    /// </summary>
    public class TransitionModel : OperatorEditorModel, ITransitionModel
    {
        public ITransition TheTransition { get; set; }

        public IOperatorProperty TheTransitionProperty
        {
            get { return OperatorProperty; }
            set { SetOperatorProperty(value, "TheTransitionProperty"); }
        }

        protected override IObjectSnapshot Operator
        {
            get { return TheTransition; }
        }

        /// <summary>
        /// The category the transition has a property for: video first.
        /// </summary>
        public SourceCategories TransitionCategory
        {
            get
            {
                IAccessProperty access = TheTransition == null ? null : TheTransition.As<IAccessProperty>();
                if (access != null && access.GetProperty(SourceCategories.Video) == null && access.GetProperty(SourceCategories.Audio) != null)
                    return SourceCategories.Audio;
                return SourceCategories.Video;
            }
        }

        /// <summary>
        /// Whether the licence features let the user change this transition.
        /// </summary>
        public bool FeatureMatrixEffectActivate
        {
            get { return !PixieLocked; }
        }
    }
}
