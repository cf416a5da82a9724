/*
 * Edits the keyframes of one effect's parameters, one KeyframeList per parameter, and turns edits
 * into effect interpolation commands. Move, insert and delete operations build
 * OperatorInterpolationAction arrays, and ExecuteModifyKeyframesCommand hands them to
 * CommandSequence, synchronously when committing and asynchronously as a simulation otherwise.
 * Moves first go out as a ChangeRequest event, and when a handler sets Handled the list does
 * nothing itself. PlayerPos, FrameLength and SeekOffset drive which items are selected and where
 * SeekCommand sends the player after a move or a jump to the previous or next key. LoadNewList
 * replaces the contents and keeps selection state for parameters that are still present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {
    /// <summary>
    /// Describes a requested move of keyframe items; a handler sets Handled to true to stop the
    /// list from issuing its own command.
    /// </summary>
    public class KeyframedParametersListChangeRequestArgs : EventArgs {

        private KeyframedParametersListChangeRequestType _type;
        private Collection< KeyframeListItem> _items;
        private MTime _moveOfs;
        private bool _commit;

        public KeyframedParametersListChangeRequestArgs(KeyframedParametersListChangeRequestType type, Collection<KeyframeListItem> items, MTime moveOfs, bool commit) {
            _type    = type;
            _items   = items;
            _moveOfs = moveOfs;
            _commit  = commit;
            // Every request starts unhandled, so the list acts itself unless a handler says
            // otherwise.
            Handled  = false;
        }

        public KeyframedParametersListChangeRequestType Type {
            get { return _type; }
        }
        public Collection<KeyframeListItem> Items {
            get { return _items; }

        }
        public MTime MoveOffset {
            get { return _moveOfs; }
        }
        public bool Commit {
            get { return _commit; }
        }
        public bool Handled { get; set; }
    }

   /// <summary>
   /// Holds which KeyframeList is selected and notifies bindings when it changes.
   /// </summary>
   public class KeyframedParametersListProperties : INotifyPropertyChanged {

        private KeyframeList _SelectedKeyframeList;

        public KeyframeList SelectedKeyframeList {
            get { return _SelectedKeyframeList; }
            set {
                // Compares references, so setting the same list again raises no PropertyChanged.
                if (_SelectedKeyframeList!=value) {
                    _SelectedKeyframeList=value;
                    OnPropertyChanged("SelectedKeyframeList");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
    }

    /// <summary>
    /// Each element is one parameter's keyframe list; InsertItem makes the collection its Parent.
    /// </summary>
    public class KeyframedParametersList : ObservableCollection<KeyframeList>, INotifyPropertyChanged {

        /// <summary>
        /// EffectID and EffectDuration are copied onto every command built in
        /// ExecuteModifyKeyframesCommand.
        /// </summary>
        public ID EffectID;
        public MTime EffectDuration;

        public event KeyframedParametersListChangeRequestHandler ChangeRequest;

        /// <summary>
        /// Must be set before any edit that reaches ExecuteModifyKeyframesCommand, since it runs
        /// every command.
        /// </summary>
        public AppFramework.ICommandSequence CommandSequence;

        private MTime _FrameLength;
        public MTime snap_tolerance=(Braveren.TaltaNia.MTime)0.001;

        private MTime _PlayerPos;
        /// <summary>
        /// Added to a key time to get the position passed to SeekCommand, mapping list time to
        /// player time.
        /// </summary>
        private MTime _SeekOffset=new MTime(0.0);

        private KeyframedParametersListProperties _Properties=new KeyframedParametersListProperties();

        public KeyframedParametersList() {
            // Keeps item selection tied to the player position; nothing in this class turns it
            // off.
            SelectionFollowsPos=true;
        }

        public MTime SeekOffset {
            get { return _SeekOffset; }
            set { _SeekOffset=value; }
        }

        // this is a tmp solution, since the keyframelist cannot tell us the position of the next frame, 
        // we need to know the playerpos (as the frame position) and the seek command that we can trigger 
        // to reach the next position
        public System.Windows.Input.ICommand SeekCommand { get; set; }

        public System.Windows.Input.ICommand CreateKeyCommand { get; set; }
        public System.Windows.Input.ICommand DeleteKeyCommand { get; set; }
        public System.Windows.Input.ICommand CopyKeyCommand { get; set; }
        public System.Windows.Input.ICommand PasteKeyCommand { get; set; }

        /// <summary>
        /// Lists are matched to existing ones by ParameterID; for a repeated id the first match
        /// wins. An empty input clears the collection and leaves SelectedKeyframeList null.
        /// </summary>
        public void LoadNewList(KeyframedParametersList tmp_kvpList) {

            KeyframeList selectedList=null;

            // INFO this is an ugly thing only done because we do not know what UIEffectParametersVM will call and when
            // therefore we will have to remember some status of the particular list 
            // we store the selection states into the new list and use it to replace the KeyframedParametersList in the command        
            foreach (var l in tmp_kvpList) {
                // look for the parameter id of this list
                // copy the selection state
                KeyframeList frameList=null;
                foreach (var m in this) {
                    if (m.ParameterID==l.ParameterID) {
                        frameList=m;
                        break;
                    }
                }
                if (frameList!=null) {
                    l.Properties.IsSelected=frameList.Properties.IsSelected;
                    if (l.Properties.IsSelected) {
                        selectedList=l;
                    }


                    // Item selection is copied index by index, so it is kept only when the item
                    // count is unchanged.
                    if (frameList.Count==l.Count) {
                        // there should be no change in selection status for keyframelistitems
                        for (int i=0; i<frameList.Count; i++) {
                            l[i].IsSelected=frameList[i].IsSelected;
                        }
                    }
                }
            }
            // Clear then Add runs InsertItem for each list, which sets its Parent to this
            // collection.
            this.Clear();
            foreach (var l in tmp_kvpList) {
                this.Add(l);
            }
            // there is no selection, we select the first list then
            if (selectedList==null && this.Count>0) {
                // In this branch only the list's own flag is set; Properties.SelectedKeyframeList
                // is not assigned here.
                this[0].Properties.IsSelected=true;
            } else {
                // we found a selected list
                Properties.SelectedKeyframeList=selectedList;
            }

            // only calculate the unified list on load, since we keep it up to date afterwards anyway manually,
            // all keyframes that are added will be added manually
            CalculeteUnifiedList();
            // Runs after the copy above, so with SelectionFollowsPos on, item selection ends up
            // following PlayerPos.
            SetSelectionToPos();
        }

        protected override void InsertItem(int index, KeyframeList item) {
            base.InsertItem(index, item);
            item.Parent=this;
        }

        /// <summary>
        /// Returns false only when the registry or the command cannot be obtained; true means a
        /// command was created and configured, whether or not CanDo allowed it to run.
        /// </summary>
        private bool ExecuteModifyKeyframesCommand(
            Braveren.TaltaNia.OperatorInterpolationAction[] actions,
            bool bCommit) {

            Braveren.AppFramework.ICommandRegistry reg=Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ICommandRegistry>();
            if (reg==null) {
                return false;
            }

            IEffectInterpolationCommand cmd=reg.CreateCommand<IEffectInterpolationCommand>();
            if (cmd==null) {
                return false;
            }

            cmd.SetActions(actions);
            cmd.EffectId=EffectID;
            cmd.EffectDuration=EffectDuration;
            // FrameLength doubles as the snap tolerance, so keys within one frame are treated as
            // coinciding.
            cmd.KeySnapTolerance=FrameLength;
            // An uncommitted edit runs as a simulation and asynchronously, which suits live
            // dragging; the commit runs synchronously.
            cmd.Simulate=!bCommit;
            
            if (cmd.CanDo()) {
                if (bCommit) {
                    CommandSequence.Execute(cmd);
                } else {
                    CommandSequence.ExecuteAsync(cmd, null, null);
                }
            }
            return true;
        }


        /// <summary>
        /// Gives ChangeRequest handlers the first chance to apply the move; only an unhandled
        /// request falls through to the command path.
        /// </summary>
        public bool ModifyKeyframesPos(
            int ParameterID,
            Collection<KeyframeListItem> kframes,
            MTime time_diff,
            bool bCommit) {

            // fire the change request for outside<->list communication
            if (ChangeRequest!=null) {
                KeyframedParametersListChangeRequestArgs e=new KeyframedParametersListChangeRequestArgs(KeyframedParametersListChangeRequestType.Move,kframes,time_diff,bCommit);
                ChangeRequest(this,e);
                if (e.Handled) {
                    return true;
                }
            }
            return __ModifyKeyframesPos(ParameterID,kframes,time_diff,bCommit);
        }

        /// <summary>
        /// A ParameterID of -1 takes each key's own parent list id, so keys from several lists can
        /// move in one command.
        /// </summary>
        private bool __ModifyKeyframesPos(
            int ParameterID,
            Collection<KeyframeListItem> kframes,
            MTime time_diff,
            bool bCommit) {

            System.Collections.ArrayList actionList=new System.Collections.ArrayList();
            MTime FinalPos=new MTime(0.0);

            foreach (KeyframeListItem uiKey in kframes) {

                // Items that are not real keys contribute no action.
                if (!uiKey.IsKey)
                    continue;
                OperatorInterpolationAction action=new OperatorInterpolationAction();

                action.type=OperatorInterpolationActionType.MofifyKeyframe;

                if (ParameterID==-1) {
                    action.ParameterID=uiKey.Parent.ParameterID;
                } else {
                    action.ParameterID=ParameterID;
                }
                action.key=uiKey.Key;

                // Each target time is shifted by time_diff and aligned by MTime.Align to
                // FrameLength, so moved keys land on the frame grid.
                MTime finalpos=(uiKey.Time+time_diff).Align((double)FrameLength);

                Braveren.TaltaNia.Keyframe finalkey=uiKey.Key;
                action.ModifiedKey=new Keyframe(new ParameterPoint(finalkey.key.Value,finalpos),
                                                uiKey.Key.AnchorPoints,
                                                uiKey.Key.Interpolation,
                                                uiKey.Key.TimeInterpolation);

                actionList.Add(action);

                // Tracks the latest target time so the player can be sent to the furthest moved
                // key.
                if (FinalPos<finalpos)
                    FinalPos=finalpos;
            }

            if (actionList.Count>0) {
                OperatorInterpolationAction[] actions=(OperatorInterpolationAction[])actionList.ToArray(typeof(OperatorInterpolationAction));
                // Seeking happens only when actions were built and a command could be created;
                // with no key items the method returns false.
                if (ExecuteModifyKeyframesCommand(actions, bCommit)) {
                    if (SeekCommand!=null) {
                        MTime finalframepos=FinalPos+SeekOffset;
                        SeekCommand.Execute(finalframepos.Seconds.ToString());
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves one key straight to pos, with no ChangeRequest, no frame alignment and no seek
        /// afterwards.
        /// </summary>
        public bool ModifyKeyframePos(int ParameterID,
                                      Braveren.TaltaNia.Keyframe key,
                                      MTime pos,
                                      bool bCommit) {

            Braveren.TaltaNia.OperatorInterpolationAction[] actions=new OperatorInterpolationAction[1];
            actions[0].type=OperatorInterpolationActionType.MofifyKeyframe;
            actions[0].ParameterID=ParameterID;
            actions[0].key=key;
            actions[0].ModifiedKey=new Keyframe(new Braveren.TaltaNia.ParameterPoint(key.key.Value,pos),
                                                key.AnchorPoints,
                                                key.Interpolation,
                                                Braveren.TaltaNia.TimeInterpolation.linear);

            if (ExecuteModifyKeyframesCommand(actions, bCommit)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only on the first list whose Properties.IsSelected is true; with none selected
        /// nothing happens.
        /// </summary>
        public void AddKeyframeAtPos(MTime pos, Braveren.TaltaNia.IOperatorProperty prop) {
            foreach (KeyframeList kff in this) {
                if (kff.Properties.IsSelected) {
                    OperatorInterpolationAction[] actions=new OperatorInterpolationAction[1];
                    actions[0].type=OperatorInterpolationActionType.InsertKeyFrame;
                    actions[0].ParameterID=kff.ParameterID;
                    // The new key takes the curve's interpolated value at pos, so inserting it
                    // keeps the parameter's value at that time.
                    Braveren.TaltaNia.ParameterValue param=prop.GetParameter(kff.ParameterID).InterpolatedValue(pos);
                    actions[0].key=new Keyframe(new Braveren.TaltaNia.ParameterPoint(param,pos),null,InterpolationTypes.linear,Braveren.TaltaNia.TimeInterpolation.linear);


                    ExecuteModifyKeyframesCommand(actions, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one command covering all lists, with one action slot per list so index i matches
        /// list i.
        /// </summary>
        public void AddKeyframeAtPosForAll(MTime pos, Braveren.TaltaNia.IOperatorProperty prop) {

            OperatorInterpolationAction[] actions=new OperatorInterpolationAction[this.Count];

            bool keysadded=false;
            for (int i=0; i<this.Count; i++) {
                // Lists that already have a key at pos get a none action and keep their key.
                if (this.Items[i].KeyAtPos(pos)==null) {
                    actions[i].type=OperatorInterpolationActionType.InsertKeyFrame;
                    actions[i].ParameterID=this.Items[i].ParameterID;
                    Braveren.TaltaNia.ParameterValue param=prop.GetParameter(this.Items[i].ParameterID).InterpolatedValue(pos);
                    actions[i].key=new Keyframe(new Braveren.TaltaNia.ParameterPoint(param,pos),null,Braveren.TaltaNia.InterpolationTypes.linear,Braveren.TaltaNia.TimeInterpolation.linear);

                    keysadded=true;
                } else {
                    actions[i].type=OperatorInterpolationActionType.none;
                }
            }
            // With no list needing a key, or an empty collection, no command is sent.
            if (keysadded) {
                ExecuteModifyKeyframesCommand(actions, true);
            }
        }

        /// <summary>
        /// Mirrors AddKeyframeAtPosForAll: lists with a key at pos get a RemoveKeyframe action, the
        /// rest get none.
        /// </summary>
        public void DeleteKeyframeAtPosForAll(MTime pos) {
            OperatorInterpolationAction[] actions=new OperatorInterpolationAction[this.Count];

            bool keysdeleted=false;
            for (int i=0; i<this.Count; i++) {
                KeyframeListItem key=this.Items[i].KeyAtPos(pos);
                if (key!=null) {
                    actions[i].type=OperatorInterpolationActionType.RemoveKeyframe;
                    actions[i].ParameterID=this.Items[i].ParameterID;
                    actions[i].key=key.Key;

                    keysdeleted=true;
                } else {
                    actions[i].type=OperatorInterpolationActionType.none;
                }
            }

            if (keysdeleted) {
                ExecuteModifyKeyframesCommand(actions, true);
            }
        }

        /// <summary>
        /// Collects every key at any listed position across all lists, then moves them together
        /// with one command.
        /// </summary>
        public void MoveKeyframeAtPosForAll(IList<MTime> poslist, MTime MoveOffset, bool Commit) {

            Collection<KeyframeListItem> keys=new Collection<KeyframeListItem>();

            // we need to collect the keys and then call MoveKeyframesPos
            // this way keys are not moved into keys that might already be there

            if (poslist.Count==0)
                return;

            for (int ii=0; ii<this.Count; ii++) {
                for (int jj=0; jj<poslist.Count; jj++) {
                    KeyframeListItem key=this.Items[ii].KeyAtPos(poslist[jj]);
                    if (key!=null) {
                        keys.Add(key);
                    }
                }
            }

            System.Console.WriteLine("MoveKeyframeAtPosForAll "+keys.Count.ToString()+" "+Commit.ToString());

            // now move the keys

            if (keys.Count>0) {
                // Passes -1 so each key keeps its own list's ParameterID, and bypasses
                // ChangeRequest by calling the private method.
                __ModifyKeyframesPos(-1,keys,MoveOffset,Commit);
            }
        }


        /// <summary>
        /// Scans from the end for the last key strictly before PlayerPos. With keys at 0, 1 and 2
        /// and PlayerPos 1, the key at 1 gives a diff of 0 and is passed over, so the key at 0 is
        /// chosen.
        /// </summary>
        public void PrevKeyframe() {
            if (Properties.SelectedKeyframeList!=null) {
                MTime CurrentTime=PlayerPos;
                MTime prev_key_time=MTime.Unassigned;
                int idx=-1;
                for (int i=Properties.SelectedKeyframeList.Count-1; i>=0; i--) {
                    MTime diff=CurrentTime-Properties.SelectedKeyframeList[i].Time;
                    if (diff>0.0) {
                        prev_key_time=Properties.SelectedKeyframeList[i].Time;
                        idx=i;
                        break;
                    }
                }
                if (!prev_key_time.IsUnassigned) {

                    for (int i=0; i<Properties.SelectedKeyframeList.Count; i++) {
                        // Leaves only the found key selected in the selected list.
                        Properties.SelectedKeyframeList[i].IsSelected=(i==idx);
                    }

                    // we follow the player but round it down
                    if (FrameLength.IsAssigned && !FrameLength.IsInfinity) {
                        prev_key_time.Trunc((double)FrameLength);
                    }
                    // SeekCommand is used without a null check, so it must be set whenever a
                    // previous key exists.
                    MTime finalpos=prev_key_time+SeekOffset;
                    // we also could set the time of the player to the prev key
                    SeekCommand.Execute(finalpos.Seconds.ToString());
                }
            }
        }

        /// <summary>
        /// Looks for the first key at or after one frame past PlayerPos, so the key under the
        /// current frame is skipped.
        /// </summary>
        public void NextKeyframe() {

            if (Properties.SelectedKeyframeList!=null) {

                MTime CurrentTime=PlayerPos;


                if (FrameLength.IsAssigned && !FrameLength.IsInfinity) {
                    // With FrameLength 0.04 and PlayerPos 1.0 the search starts at 1.04; keys at
                    // 0, 1 and 2 then give the key at 2.
                    CurrentTime+=FrameLength;
                }

                MTime next_key_time=MTime.Unassigned;
                int idx=-1;
                // Scans forward and assumes the list is ordered by time, taking the first key that
                // is not earlier than CurrentTime.
                for (int i=0; i<Properties.SelectedKeyframeList.Count; i++) {
                    MTime diff=CurrentTime-Properties.SelectedKeyframeList[i].Time;
                    if (diff<=0.0) {
                        next_key_time=Properties.SelectedKeyframeList[i].Time;
                        idx=i;
                        break;
                    }
                }
                if (!next_key_time.IsUnassigned) {


                    for (int i=0; i<Properties.SelectedKeyframeList.Count; i++) {
                        Properties.SelectedKeyframeList[i].IsSelected=(i==idx);
                    }


                    // so we always seek as far as time will take us, and round it down to the nearest frame level time
                    if (FrameLength.IsAssigned && !FrameLength.IsInfinity) {
                        next_key_time.Trunc((double)FrameLength);
                    }
                    MTime finalpos=next_key_time+SeekOffset;
                    // we also could set the time of the player to the next key
                    SeekCommand.Execute(finalpos.Seconds.ToString());
                }
            }
        }

        /// <summary>
        /// Removes only items that are both selected and real keys, and only in the selected list,
        /// all in one committed command.
        /// </summary>
        public void DeleteSelectedKeyframes() {
            if (Properties.SelectedKeyframeList!=null) {
                int id=Properties.SelectedKeyframeList.ParameterID;
                System.Collections.ArrayList actions=new System.Collections.ArrayList();
                for (int i=0; i<Properties.SelectedKeyframeList.Count; i++) {
                    if (Properties.SelectedKeyframeList[i].IsSelected && Properties.SelectedKeyframeList[i].IsKey) {
                        OperatorInterpolationAction action=new OperatorInterpolationAction();
                        action.type=OperatorInterpolationActionType.RemoveKeyframe;
                        action.ParameterID=id;
                        action.key=Properties.SelectedKeyframeList[i].Key;
                        actions.Add(action);
                    }
                }
                if (actions.Count>0) {
                    OperatorInterpolationAction[] actionlist=(OperatorInterpolationAction[])actions.ToArray(typeof(OperatorInterpolationAction));
                    ExecuteModifyKeyframesCommand(actionlist, true);
                }
            }
        }

        /// <summary>
        /// Changing the frame length raises no notification and does not re-run SetSelectionToPos.
        /// </summary>
        public MTime FrameLength {
            get { return _FrameLength; }
            set {
                if (_FrameLength!=value) {
                    _FrameLength=value;
                }
            }
        }
        /// <summary>
        /// Each change of position re-selects the items that fall on the new frame.
        /// </summary>
        public MTime PlayerPos {
            get { return _PlayerPos; }
            set {
                if (_PlayerPos!=value) {
                    _PlayerPos=value;
                    SetSelectionToPos();
                }
            }
        }

        bool SelectionFollowsPos { get; set; }

        /// <summary>
        /// With a frame length, an item is selected when its key lies in the half-open frame from
        /// the player position. With FrameLength 0.04 and PlayerPos 1.00, a key at 1.02 gives 0.02
        /// and is selected, while a key at 1.04 gives 0.04 and is not. Without a frame length only
        /// an exact time match counts.
        /// </summary>
        void SetSelectionToPos() {
            if (SelectionFollowsPos) {
                for (int i=0; i<Count; i++) {
                    KeyframeList item=Items[i];
                    for (int k=0; k<item.Count; k++) {
                        KeyframeListItem l=item[k];
                        MTime t=l.Key.key.Time-_PlayerPos;
                        if (FrameLength.IsAssigned && !FrameLength.IsInfinity) {
                            l.IsSelected=(t>=0.0 && t<FrameLength);
                        } else {
                            l.IsSelected=(t==MTime.Zero);
                        }
                    }
                }
            }
        }
        public KeyframedParametersListProperties Properties {
            get { return _Properties; }
        }



        /// <summary>
        /// Returns a new collection holding one list that merges copies of every key from every
        /// parameter, or no list at all when there are no keys; this collection is left unchanged.
        /// </summary>
        public KeyframedParametersList CalculeteUnifiedList() {

            KeyframedParametersList tmp_kvpList=new KeyframedParametersList();

            KeyframeList newkframelist=new KeyframeList();
            newkframelist.Properties.ParameterColor=System.Windows.Media.Colors.White;
            // Reads Application.Current resources, so it expects a running WPF application; the
            // skin brush colour overrides white when the resource exists.
            System.Windows.Media.SolidColorBrush getSolidColorBrush=System.Windows.Application.Current.Resources["Skin02_PZKeyCurvenormal_Brush"] as System.Windows.Media.SolidColorBrush;
            if (getSolidColorBrush!=null) {
                newkframelist.Properties.ParameterColor=getSolidColorBrush.Color;
            }

            foreach (KeyframeList kframelist in Items) {
                // maybe this could be done much smarter!
                for (int k=0; k<kframelist.Count; k++) {
                    KeyframeListItem newitem=new KeyframeListItem(kframelist[k].Key,kframelist[k].ToolTip);
                    // InsertAtPos places each copied item by its time within the merged list.
                    newkframelist.InsertAtPos(newitem);
                }
            }
            if (newkframelist.Count>0)
                tmp_kvpList.Add(newkframelist);
            return tmp_kvpList;
        }
    }
}
