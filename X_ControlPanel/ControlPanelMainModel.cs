/*
 * Holds the control panel's registry. It keeps a list of categories sorted by priority and then by
 * name; each maps subcategory titles, sorted by key, to entries sorted by priority. AddCategory
 * and RemoveCategory find a category with a probe that has only its Name set, because Category
 * equality compares names alone. Each change raises PropertyChanged for "Category". ApplyChanges
 * and CancelChanges forward to each nested model that implements IApplyCancel and report failure
 * through Status.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Api = Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	public class ControlPanelMainModel : Model, IApplyCancel
	{
		//---------------------------------------------------------------------
		
		public enum Error
		{	Ok							= 0
		,	CantSaveSettings			= 1
		,	CantResetSettings			= 2
		}

		
		//---------------------------------------------------------------------

		/// Constructor
		public ControlPanelMainModel() 
										{ Categories = new List<Category>(); }

		//---------------------------------------------------------------------
		public List<Category> Categories {get; private set;}

		//---------------------------------------------------------------------
		private Error _status;
		public Error Status
		{
			get { return _status; }
			// Raising "Status" makes ControlPanelMainView call ShowError instead of refreshing.
			set { _status = value; OnPropertyChanged("Status"); }
		}

		//---------------------------------------------------------------------
		public void AddCategory(int priority, string category, string subCategory, int prioWithinSubcategory, IModel model, string header, Api.ILinkedToolTip linkedTooltipholder = null)
		{
			ControlPanelMainModel.Category newCategory = new Category();

			newCategory.Name = category;

			// Contains and IndexOf use Equals, so an existing category with the same name is
			// reused. Its first priority, header and tooltip are kept, and the values passed here
			// are ignored.
			if (Categories.Contains(newCategory))
			{
				int index = Categories.IndexOf(newCategory);
				newCategory = Categories[index];
			}
			else
			{
				newCategory = new Category()
				{
					Name		= category
				,	Priority	= priority
				,	Header		= header
				,	LinkedTooltipHolder = linkedTooltipholder
				};

				Categories.Add(newCategory);
				// Sort uses CompareTo. For example, (2,"B"), (1,"Z"), (1,"A") become (1,"A"),
				// (1,"Z"), (2,"B").
				Categories.Sort();
			}

			if (!newCategory.SubCategories.ContainsKey(subCategory))
				newCategory.SubCategories.Add(subCategory, new List<SubCategoryEntry>());

			newCategory.SubCategories[subCategory].Add ( new SubCategoryEntry( prioWithinSubcategory, model ) );
			// List.Sort is not stable, so entries with equal priority may end up in any order.
			newCategory.SubCategories[subCategory].Sort();

			OnPropertyChanged("Category");
		}

		public void RemoveCategory(int priority, string category, string subCategory, int prioWithinSubcategory, IModel model)
		{
			ControlPanelMainModel.Category removeCategory = new Category();

			removeCategory.Name = category;

			if (!Categories.Contains(removeCategory))
				return;

			int removeIndex = Categories.IndexOf(removeCategory);
			removeCategory = Categories[removeIndex];

			// Removes entries that match both the priority and the same model reference. An
			// unknown subcategory title throws KeyNotFoundException, which ControlPanel.Unregister
			// logs.
			for (int idx = 0; idx < removeCategory.SubCategories[subCategory].Count; idx++)
			{
				if ((removeCategory.SubCategories[subCategory][idx].Priority == prioWithinSubcategory) &&
					(removeCategory.SubCategories[subCategory][idx].Model == model))
					removeCategory.SubCategories[subCategory].Remove(removeCategory.SubCategories[subCategory][idx]);
			}

			// Empty subcategories, and then empty categories, are dropped, so no empty expander or
			// button remains.
			if (removeCategory.SubCategories[subCategory].Count == 0)
				removeCategory.SubCategories.Remove(subCategory);

			if (removeCategory.SubCategories.Count == 0)
				Categories.Remove(removeCategory);

			OnPropertyChanged("Category");
		}

		public class Category: IEquatable<Category>, IComparable<Category>
		{
			public Category()
			{
				SubCategories = new SortedList<string, List<SubCategoryEntry>>();
			}

			public int Priority { get; set; }
			public string Name { get; set; }
			public string Header { get; set; }
			public Api.ILinkedToolTip LinkedTooltipHolder { get; set; }
			public SortedList<string, List<SubCategoryEntry>> SubCategories { get; set; }
			
			/// <summary>
			/// Only Name counts, which is what lets the Name-only probes above find the stored
			/// category.
			/// </summary>
			public bool Equals(Category other)
			{
				return Name == other.Name;
			}
			
			/// <summary>
			/// Orders by priority first, then by name using culture-sensitive string comparison.
			/// </summary>
			public int CompareTo(Category other)
			{
				if (Priority != other.Priority)
					return Priority.CompareTo(other.Priority);
				
				return Name.CompareTo(other.Name);
			}
		}

		public class SubCategoryEntry : IComparable<SubCategoryEntry>
		{
			public SubCategoryEntry(int priority, IModel model)
			{
				this._priority	= priority;
				this._model		= model;
			}

			public int Priority
			{
				get { return _priority; }
				set { _priority = value; }
			}

			public IModel Model
			{
				get { return _model; }
				set { _model = value; }
			}
			
			public int CompareTo(SubCategoryEntry other)
			{
				return (Priority.CompareTo(other.Priority));
			}

			private int _priority;
			private IModel _model;
		}

		#region Apply & Cancel Hacks
		/// <summary>
		/// Stops at the first nested model that fails. It sets Status to CantSaveSettings and
		/// returns false, and the models after it are not applied.
		/// </summary>
		public bool ApplyChanges()
		{
			foreach (Model model in this.NestedModels)
			{
				IApplyCancel factory = model as IApplyCancel;
				
				if (factory != null)
				{
					if (!factory.ApplyChanges())
					{
						Status = Error.CantSaveSettings;
						return false;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Stops at the first failure and sets Status to CantResetSettings, but returns true in
		/// every case.
		/// </summary>
		public bool CancelChanges()
		{
			foreach (Model model in this.NestedModels)
			{
				IApplyCancel factory = model as IApplyCancel;

				if (factory != null)
				{
					if (!factory.CancelChanges())
					{
						Status = Error.CantResetSettings;
						break;
					}
				}
			}

			return true;
		}
		#endregion
	}
}
