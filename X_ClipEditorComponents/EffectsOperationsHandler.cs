/*
 * Wraps one clip's effect lists for an editor. Corrections, property overrides and source effects
 * are read from the source object, while track effects are read from the parent track and clip
 * pair. Callers fill the public fields first. Each collection property then asks
 * EffectCollectionHandler for its list on every access, so no list is stored in this class. Query
 * methods turn an IEffect or OperatorId into a position, and the Activate, Add, Remove and Move
 * methods pass that position to a handler call that carries _CommandSequence. Activate_AnyEffect
 * searches the four lists in a fixed order.
 */
using System;
using Braveren.TaltaNia;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// No constructor sets the five public fields, so each starts at its default and must be
    /// assigned before any member that reads it is used.
    /// </summary>
    public class EffectsOperationsHandler
    { 
        /// <summary>
        /// Passed to every call that changes a collection (activate, add, remove, move), so all
        /// edits made through this class go into this one command sequence.
        /// </summary>
        public ICommandSequence _CommandSequence;
        /// <summary>
        /// Owner of the correction, property override and source effect collections; it is also
        /// cast to IBaseClip when track effects are moved or all activated at once.
        /// </summary>
        public ISource _Source = null;
        /// <summary>
        /// Only read by the track effect calls that change state: activation, adding and moving.
        /// </summary>
        public ISequence _ParentSequence = null;
        /// <summary>
        /// Together with _iClip, selects the track effect collection that Effects returns.
        /// </summary>
        public ITrack _ParentTrack = null;
        public IBaseClip _iClip = null;

        /// <summary>
        /// Each of the four collection properties may return null, and the members below test for
        /// null before indexing or counting.
        /// </summary>
        public IEffectCollection Corrections
        {
            get
            {
                return EffectCollectionHandler.GetCollection(_Source, EffectUsage.Correction);
            }
        }

        public IEffectCollection PropertyOverrides
        {
            get
            {
                return EffectCollectionHandler.GetCollection(_Source, EffectUsage.PropertyOverride);
            }
        }
        
        public IEffectCollection SourceEffects
        {
            get
            {
                return EffectCollectionHandler.GetCollection(_Source, EffectUsage.SourceEffect);
            }
        }

        /// <summary>
        /// Unlike the three source-side lists, track effects are looked up by parent track and clip
        /// instead of by usage.
        /// </summary>
        public IEffectCollection Effects
        {
            get
            {
                return EffectCollectionHandler.GetCollection(_ParentTrack, _iClip);
            }
        }
       
        /// <summary>
        /// A missing collection counts as active, so the getter returns true when there are no
        /// corrections. The setter only calls ActivateAllEffects when the collection exists and its
        /// state differs from value, so setting the current value again, or setting any value with
        /// no collection, sends nothing to the command sequence.
        /// </summary>
        public bool CorrectionsActive
        {
            get
            {
                return (Corrections == null || Corrections.IsActive());
            }
            set
            {
                if (Corrections != null && Corrections.IsActive() != value)
                {
                    EffectCollectionHandler.ActivateAllEffects(_Source, value, Braveren.TaltaNia.EffectUsage.Correction, _CommandSequence);
                }
            }
        }

        /// <summary>
        /// Same rules as CorrectionsActive, applied to the source effect collection.
        /// </summary>
        public bool SourceEffectsActive
        {
            get
            {
                return (SourceEffects == null || SourceEffects.IsActive());
            }
            set
            {
                if (SourceEffects != null && SourceEffects.IsActive() != value)
                {
                    EffectCollectionHandler.ActivateAllEffects(_Source, value, Braveren.TaltaNia.EffectUsage.SourceEffect, _CommandSequence);
                }
            }
        }

        /// <summary>
        /// The getter treats a missing collection as active. The setter has no null or change
        /// check: it always calls ActivateAllEffects, even when the value already matches.
        /// </summary>
        public bool EffectsActive
        {
             get
            {
                return (Effects == null || Effects.IsActive());
            }
            set
            {
                EffectCollectionHandler.ActivateAllEffects(_ParentSequence, _ParentTrack, _Source.As<IBaseClip>(), value, _CommandSequence);
            }
        }


        /// <summary>
        /// Operator ids a subclass wants at the front of the correction list, one per position.
        /// Null here means ApplyStaticCorrections adds nothing and returns 0.
        /// </summary>
        protected virtual OperatorId[] StaticCorrections
        {
            get { return null; }
        }


        /// <summary>
        /// For each position i of StaticCorrections, adds that operator at position i with preset 1
        /// when the correction list is missing or shorter than i+1, or when it holds a different
        /// operator id at i. A null property at i leaves the slot alone. Example: with two static
        /// ids and a list holding one matching item, i=0 is kept and i=1 is added. Returns the
        /// number of static corrections.
        /// </summary>
        protected virtual int ApplyStaticCorrections(IBaseClip clip)
        {
            ISource pSource = clip.As<ISource>();
            IEffectCollection collection = EffectCollectionHandler.GetCollection(pSource, EffectUsage.Correction);

            if (StaticCorrections != null)
            {
                for (int i = 0; i < StaticCorrections.Length; ++i)
                {
                    bool addStaticCorrection = false;
                    // The collection is fetched once before the loop, and Count <= i covers both
                    // an empty list and one shorter than the static set.
                    if (collection == null || collection.Count <= i)
                        addStaticCorrection = true;
                    else
                    {
                        // An item whose Categories carry both Video and Audio is read through its
                        // Video property, because the Video test comes first.
                        Braveren.TaltaNia.SourceCategories pSourceCat = (collection[i].Categories & Braveren.TaltaNia.SourceCategories.Video) != 0 ? Braveren.TaltaNia.SourceCategories.Video : Braveren.TaltaNia.SourceCategories.Audio;
					    IOperatorProperty prop = collection[i].GetProperty(pSourceCat);
                        if (prop != null && prop.ID != StaticCorrections[i])
                            addStaticCorrection = true;
                    }

                    if (addStaticCorrection)
                        EffectCollectionHandler.AddEffect(pSource, StaticCorrections[i], 1, i, EffectUsage.Correction, _CommandSequence, false);
                }
            }

            collection = EffectCollectionHandler.GetCollection(pSource, EffectUsage.Correction);
            IEffectCollection effIter = EffectCollectionHandler.GetCollection(pSource, EffectUsage.SourceEffect);

			return StaticCorrections != null ? StaticCorrections.Length : 0;
        }
 
        /// <summary>
        /// Finds by operator id through the handler. When there is no property override list, it
        /// returns -1 without calling the handler.
        /// </summary>
        public int GetIndex_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, OperatorId effid)
        {
            int iNewIndex = -1;
            if (PropertyOverrides != null)
                iNewIndex = EffectCollectionHandler.FindPropertyOverridesPos(_Source, effid, EffectCategories);
            
            return iNewIndex;
        }

        /// <summary>
        /// The overloads that take an IEffect share this pattern: GetEffectIndexes fills three out
        /// values and only the overall position is returned. Callers below treat any negative
        /// result as not found, and -1 is also what comes back when the list is missing.
        /// </summary>
        public int GetIndex_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

            if (PropertyOverrides != null)
                EffectCollectionHandler.GetEffectIndexes(PropertyOverrides, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

            return iNewIndex;
        }

        public int GetIndex_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

            if (Corrections != null)
                EffectCollectionHandler.GetEffectIndexes(Corrections, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

            return iNewIndex;
        }

        /// <summary>
        /// Id-based lookup for corrections. It returns -1 without calling the handler when there is
        /// no correction list.
        /// </summary>
        public int GetIndex_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, OperatorId effid)
        {
            int iNewIndex = -1;
            if (Corrections != null)
                iNewIndex = EffectCollectionHandler.FindCorrectionPos(_Source, effid, EffectCategories);
            return iNewIndex;
        }

        public int GetIndex_SourceEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

            if (SourceEffects != null)
                EffectCollectionHandler.GetEffectIndexes(SourceEffects, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

            return iNewIndex;
        }


        public int GetIndex_Effect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;
			if (Effects != null)
				EffectCollectionHandler.GetEffectIndexes(Effects, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);
            return iNewIndex;
        }


        /// <summary>
        /// Returns the effect's position among items of the given category, counted from the end
        /// when there are several. Example: with three items of that category, type index 0 gives 2
        /// and type index 2 gives 0. With one item the type index is returned unchanged. With no
        /// collection the result is -1, because iTypeIndex keeps -1 and the total stays 0.
        /// </summary>
        public int GetCategoryIndex_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

            if (PropertyOverrides != null)
                EffectCollectionHandler.GetEffectIndexes(PropertyOverrides, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

            return iTypeTotalCount > 1 ? iTypeTotalCount - 1 - iTypeIndex : iTypeIndex;
        }

        /// <summary>
        /// Same reversal as GetCategoryIndex_PropertyOverrides, applied to the correction list.
        /// </summary>
        public int GetCategoryIndex_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

			if (Corrections != null)
                EffectCollectionHandler.GetEffectIndexes(Corrections, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

			return iTypeTotalCount > 1 ? iTypeTotalCount - 1 - iTypeIndex : iTypeIndex;
        }

        /// <summary>
        /// Same reversal as GetCategoryIndex_PropertyOverrides, applied to the source effect list.
        /// </summary>
        public int GetCategoryIndex_SourceEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

			if (SourceEffects != null)
                EffectCollectionHandler.GetEffectIndexes(SourceEffects, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);

			return iTypeTotalCount > 1 ? iTypeTotalCount - 1 - iTypeIndex : iTypeIndex;
        }

        /// <summary>
        /// Same reversal as GetCategoryIndex_PropertyOverrides, applied to the track effect list.
        /// </summary>
        public int GetCategoryIndex_Effect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
			int iNewIndex = -1;
			int iTypeIndex = -1;
			int iTypeTotalCount = 0;

			if (Effects != null)
                EffectCollectionHandler.GetEffectIndexes(Effects, effect, EffectCategories, out iNewIndex, out iTypeIndex, out iTypeTotalCount);


			return iTypeTotalCount > 1 ? iTypeTotalCount - 1 - iTypeIndex : iTypeIndex;
        }


        /// <summary>
        /// Calls the full overload with bSubCommand false.
        /// </summary>
        public void Activate_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate)
        {
            Activate_Correction(EffectCategories, effect, bActivate, false);
        }

        /// <summary>
        /// Finds the effect in the correction list and calls SetEffectActive only when it is found
        /// and its state differs from bActivate. A null effect, a missing list or an effect not in
        /// the list changes nothing. bSubCommand is handed on to the handler.
        /// </summary>
        public void Activate_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate, bool bSubCommand)
        {
            if (effect != null)
            {
                int iIndex = -1;
                int iNewIndex = GetIndex_Correction(EffectCategories, effect);
                iIndex = iNewIndex;

                if (iIndex >= 0 && bActivate != Corrections.IsActive(iIndex))
                    EffectCollectionHandler.SetEffectActive(_Source, iIndex, bActivate, Braveren.TaltaNia.EffectUsage.Correction, _CommandSequence, bSubCommand);
            }

        }

        /// <summary>
        /// Acts on the raw position with no range or current-state check, so SetEffectActive is
        /// called even if the item is already in the requested state.
        /// </summary>
        public void Activate_Correction(int iIndex, bool bActive)
        {
            EffectCollectionHandler.SetEffectActive(_Source, iIndex, bActive, Braveren.TaltaNia.EffectUsage.Correction, _CommandSequence);
        }


        public void Activate_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate)
        {
            Activate_PropertyOverrides(EffectCategories, effect, bActivate, false);
        }
        
        /// <summary>
        /// Same checks as the full Activate_Correction overload, applied to the property override
        /// list.
        /// </summary>
        public void Activate_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate, bool bSubCommand)
        {
            if (effect != null)
            {
                int iIndex = -1;
                int iNewIndex = GetIndex_PropertyOverrides(EffectCategories, effect);
                iIndex = iNewIndex;

                if (iIndex >= 0 && bActivate != PropertyOverrides.IsActive(iIndex))
                    EffectCollectionHandler.SetEffectActive(_Source, iIndex, bActivate, Braveren.TaltaNia.EffectUsage.PropertyOverride, _CommandSequence, bSubCommand);
            }
        }
        
        /// <summary>
        /// Inserts at the caller's iIndex with the given preset, and always passes false as the
        /// last handler argument.
        /// </summary>
        public void Add_PropertyOverrides(OperatorId effid, int iIndex, int iPresetID)
        {
            EffectCollectionHandler.AddEffect(_Source, effid, iPresetID, iIndex, EffectUsage.PropertyOverride, _CommandSequence, false);
        }

        public void Add_Correction(OperatorId effid, int iIndex, int iPresetID)
        {
            EffectCollectionHandler.AddEffect(_Source, effid, iPresetID, iIndex, EffectUsage.Correction, _CommandSequence, false);
        }

        /// <summary>
        /// Removes by position only; no range check is made here.
        /// </summary>
        public void Remove_Correction(int iIndex)
        {
            EffectCollectionHandler.RemoveEffect(_Source, iIndex, EffectUsage.Correction, _CommandSequence);
        }


        public void Activate_AnyEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate)
        {
            Activate_AnyEffect(EffectCategories, effect, bActivate, false);
        }

        /// <summary>
        /// Checks the lists in the order corrections, property overrides, source effects, track
        /// effects. It changes only the first list that contains the effect, even if the effect
        /// also appears in a later one. The IsActive test before each call means nothing is sent
        /// when the state already matches.
        /// </summary>
        public void Activate_AnyEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate, bool SubCommand)
        {
            if (GetIndex_Correction(EffectCategories, effect) >= 0)
            {
                if (bActivate != IsActive_Correction(EffectCategories, effect))
                    Activate_Correction(EffectCategories, effect, bActivate, SubCommand);
            }
            else if (GetIndex_PropertyOverrides(EffectCategories, effect) >= 0)
            {
                if (bActivate != IsActive_PropertyOverrides(EffectCategories, effect))
                    Activate_PropertyOverrides(EffectCategories, effect, bActivate, SubCommand);
            }
            else if (GetIndex_SourceEffect(EffectCategories, effect) >= 0)
            {
                if (bActivate != IsActive_SourceEffect(EffectCategories, effect))
                    Activate_SourceEffect(EffectCategories, effect, bActivate, SubCommand);
            }
            else if (GetIndex_Effect(EffectCategories, effect) >= 0)
            {
                if (bActivate != IsActive_Effect(EffectCategories, effect))
                    Activate_Effect(EffectCategories, effect, bActivate, SubCommand);
            }
        }

        public void Activate_SourceEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate)
        {
            Activate_SourceEffect(EffectCategories, effect, bActivate, false);
        }

        /// <summary>
        /// Same checks as the full Activate_Correction overload, applied to the source effect list.
        /// </summary>
        public void Activate_SourceEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate, bool SubCommand)
        {
            // we need an index >= 0
            if (effect != null)
            {
                int iIndex = -1;
                int iNewIndex = GetIndex_SourceEffect(EffectCategories, effect);
                iIndex = iNewIndex;

                if (iIndex >= 0 && bActivate != SourceEffects.IsActive(iIndex))
                    EffectCollectionHandler.SetEffectActive(_Source, iIndex, bActivate, Braveren.TaltaNia.EffectUsage.SourceEffect, _CommandSequence, SubCommand);
            }
        }

        public void Activate_Effect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate)
        {
            Activate_Effect(EffectCategories, effect, bActivate, false);
        }

        /// <summary>
        /// Finds the effect among the track effects. If it is found with a different state, it
        /// calls the track form of SetEffectActive with the parent sequence, track and clip.
        /// </summary>
        public void Activate_Effect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect, bool bActivate, bool SubCommand)
        {
            if (effect != null)
            {
                int iIndex = -1;
                int iNewIndex = GetIndex_Effect(EffectCategories, effect);
                iIndex = iNewIndex;

                if (iIndex >= 0 && bActivate != Effects.IsActive(iIndex))
                    EffectCollectionHandler.SetEffectActive(_ParentSequence, _ParentTrack, _iClip, iIndex, bActivate, _CommandSequence, SubCommand);
            }
        }


        /// <summary>
        /// Returns false both when the effect is inactive and when it cannot be found, so a caller
        /// cannot tell these cases apart from the result.
        /// </summary>
        public bool IsActive_PropertyOverrides(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
            if (PropertyOverrides != null && effect != null)
            {
                int iNewIndex = -1;
                if((iNewIndex = GetIndex_PropertyOverrides(EffectCategories, effect)) >= 0)
                {
                    return PropertyOverrides.IsActive(iNewIndex);
                }
            }
            return false;
        }

        /// <summary>
        /// Same false-when-missing rule, applied to corrections.
        /// </summary>
        public bool IsActive_Correction(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
            if (Corrections != null && effect != null)
            {
                int iNewIndex = -1;
				if ((iNewIndex = GetIndex_Correction(EffectCategories, effect)) >= 0)
                {
                    return Corrections.IsActive(iNewIndex);
                }
            }

            return false;
        }

        /// <summary>
        /// Same false-when-missing rule, applied to source effects.
        /// </summary>
        public bool IsActive_SourceEffect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
            if (SourceEffects != null && effect != null)
            {
                int iNewIndex = -1;
				if ((iNewIndex = GetIndex_SourceEffect(EffectCategories, effect)) >= 0)
                {
                    return SourceEffects.IsActive(iNewIndex);
                }
            }
            return false;
        }

        /// <summary>
        /// Same false-when-missing rule, applied to track effects.
        /// </summary>
        public bool IsActive_Effect(Braveren.TaltaNia.SourceCategories EffectCategories, IEffect effect)
        {
            if (Effects != null && effect != null)
            {
                int iNewIndex = -1;
                if ((iNewIndex = GetIndex_Effect(EffectCategories, effect)) >= 0)
                {
                    return Effects.IsActive(iNewIndex);
                }
            }
            return false;
        }


        /// <summary>
        /// The &gt;= 0 test short-circuits, so Corrections.IsActive is never reached when
        /// GetIndex_Correction returned -1, which includes the case of no correction list.
        /// </summary>
        public bool IsActive_CorrectionByID(Braveren.TaltaNia.SourceCategories EffectCategories, OperatorId effid)
        {
			int iNewIndex = GetIndex_Correction(EffectCategories, effid);
			return (iNewIndex >= 0 && Corrections.IsActive(iNewIndex));
        }
        /// <summary>
        /// When a list exists, pos equals its Count, so the new effect goes after the last one;
        /// with three effects it is placed at 3. The handler receives the negation of bCommit, and
        /// its result is returned.
        /// </summary>
        public bool Add_Effect(OperatorId effectId, int presetid, bool bCommit)
        {
            // Check if we have any effects already and insert at 0 if this is the first effect
            int pos = 0;
            if (Effects != null)
                pos = Effects.Count;

            return EffectCollectionHandler.AddEffect(_ParentSequence, _ParentTrack, _iClip, effectId, presetid, pos, _CommandSequence, !bCommit);
        }

        /// <summary>
        /// Same end-of-list placement as Add_Effect, for the effect list identified by
        /// dbEffectListGuid.
        /// </summary>
        public bool Add_EffectList(Guid dbEffectListGuid, bool bCommit)
        {
            // Check if we have any effects already and insert at 0 if this is the first effect
            int pos = 0;
            if (Effects != null)
                pos = Effects.Count;

            return EffectCollectionHandler.AddEffectList(_ParentSequence, _ParentTrack, _iClip, dbEffectListGuid, pos, _CommandSequence, !bCommit);
        }

        /// <summary>
        /// Same end-of-list placement as Add_Effect, applied to the source effect list of _Source.
        /// </summary>
        public bool Add_SourceEffect(OperatorId effectId, int presetid, bool bCommit)
        {
            // Check if we have any effects already and insert at 0 if this is the first effect
            int pos = 0;
            if (SourceEffects != null)
                pos = SourceEffects.Count;

            return EffectCollectionHandler.AddEffect(_Source, effectId, presetid, pos, EffectUsage.SourceEffect, _CommandSequence, !bCommit);
        }

        /// <summary>
        /// Maps each operator id, index and category triple to a position in the track effect list.
        /// It calls MoveEffect only if both positions lie within 0..Count-1, and the &amp;&amp;
        /// chain returns false before reaching MoveEffect otherwise. Example: with Count 4,
        /// positions 1 and 3 reach MoveEffect, while -1 or 4 returns false.
        /// </summary>
        public bool Move_Effect(OperatorId eff_id1, int eff_idx1, Braveren.TaltaNia.SourceCategories eff_cat1, OperatorId eff_id2, int eff_idx2, Braveren.TaltaNia.SourceCategories eff_cat2)
        {
            int index1 = EffectCollectionHandler.FindOperatorPos(_ParentTrack, _Source.As<IBaseClip> (), eff_id1, eff_idx1, eff_cat1);
            int index2 = EffectCollectionHandler.FindOperatorPos(_ParentTrack, _Source.As<IBaseClip>(), eff_id2, eff_idx2, eff_cat2);
            IEffectCollection effCol = Effects;
            return (index1 >= 0 && effCol.Count > index1 && 
                index2 >= 0 && effCol.Count > index2 &&
                EffectCollectionHandler.MoveEffect(_ParentSequence, _ParentTrack, _Source.As<IBaseClip>(), index1, index2, _CommandSequence));
        }
        /// <summary>
        /// Same bounds checks as Move_Effect, against the source effect list; MoveEffect is called
        /// with its last argument true.
        /// </summary>
        public bool Move_SourceEffect(OperatorId eff_id1, int eff_idx1, Braveren.TaltaNia.SourceCategories eff_cat1, OperatorId eff_id2, int eff_idx2, Braveren.TaltaNia.SourceCategories eff_cat2)
        {
            int index1 = EffectCollectionHandler.FindOperatorPos(_Source, eff_id1, eff_idx1, EffectUsage.SourceEffect, eff_cat1);
            int index2 = EffectCollectionHandler.FindOperatorPos(_Source, eff_id2, eff_idx2, EffectUsage.SourceEffect, eff_cat2);
            IEffectCollection effCol = SourceEffects;
            return (index1 >= 0 && effCol.Count > index1 &&
                index2 >= 0 && effCol.Count > index2 &&
                EffectCollectionHandler.MoveEffect(_Source, index1, index2, EffectUsage.SourceEffect, _CommandSequence, true));
        }
        /// <summary>
        /// Same as Move_SourceEffect, for the correction list.
        /// </summary>
        public bool Move_Correction(OperatorId eff_id1, int eff_idx1, Braveren.TaltaNia.SourceCategories eff_cat1, OperatorId eff_id2, int eff_idx2, Braveren.TaltaNia.SourceCategories eff_cat2)
        {
            int index1 = EffectCollectionHandler.FindOperatorPos(_Source, eff_id1, eff_idx1, EffectUsage.Correction, eff_cat1);
            int index2 = EffectCollectionHandler.FindOperatorPos(_Source, eff_id2, eff_idx2, EffectUsage.Correction, eff_cat2);
            IEffectCollection effCol = Corrections;
            return (index1 >= 0 && effCol.Count > index1 &&
                index2 >= 0 && effCol.Count > index2 &&
                EffectCollectionHandler.MoveEffect(_Source, index1, index2, EffectUsage.Correction, _CommandSequence, true)); 
        }
    }

}
